/*
 * Holds one recipient's email address and language code with an id that the constructor takes as
 * managerId and stores in BrukerId.
 */
namespace Calmeria.Cargo.Reminders
{
    public class BrukerEmailInfoCargo
    {
        public BrukerEmailInfoCargo(string managerId, string email, string languageCode)
    	{
            BrukerId = managerId;
            Email = email;
            LanguageCode = languageCode;
    	}

	    public string BrukerId { get; set; }

	    public string Email { get; set; }

	    public string LanguageCode { get; set; }
    }
}
