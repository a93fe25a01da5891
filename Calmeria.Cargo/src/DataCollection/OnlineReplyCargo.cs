/*
 * Plain data holder for a reply tied to a registration type, with a reply type, a category ID and
 * a fixed text.
 */
using System;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
public class OnlineReplyCargo
{
    /// <summary>
    /// Leaves every property at its default, for use with object initializers.
    /// </summary>
    public OnlineReplyCargo()
    {
    }

    public OnlineReplyCargo(string registrationType, int registrationReplyType, int categoryID, string fixedText)
    {
        RegistrationType = registrationType;
        RegistrationReplyType = registrationReplyType;
        CategoryID = categoryID;
        FixedText = fixedText;
    }

    public string RegistrationType { get; set; }

    public int RegistrationReplyType { get; set; }

    public int CategoryID { get; set; }

    public string FixedText { get; set; }
}
