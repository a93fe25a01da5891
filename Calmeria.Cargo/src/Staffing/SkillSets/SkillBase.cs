/*
 * Shared Id, Name and name check for skills and skill sets; Id -1 marks an unsaved item.
 */
using System;
using Calmeria.Resources;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Staffing.SkillSets
{
    [Serializable]
    public class SkillBase
    {
        public bool IsNew => Id == -1;

        public string Name { get; set; }

        public int Id { get; set; } = -1;

        public void ValidateName(string name)
        {
            // Length is measured after trimming, so surrounding spaces don't count. Null, empty or
            // blank names fail.
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > 80) throw new ValidationException(WinTid.SetupNameMustBeBetween1And80Chars);
        }
    }
}
