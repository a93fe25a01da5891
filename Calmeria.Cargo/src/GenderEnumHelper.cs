/*
 * Turns strings and ints into GenderEnum values. FromString checks "M" and "K" first and then
 * tries a case-insensitive parse of an enum name or number, throwing ArgumentException when
 * neither works. FromInt never throws and falls back to NotSpecified instead.
 */
using System;

namespace Calmeria.Cargo
{
    public static class GenderEnumHelper
    {
        public static GenderEnum FromString(String s)
        {
            switch (s)
            {
                case "M":
                    return GenderEnum.Male;
                case "K":
                    return GenderEnum.Female;
                default:
                    GenderEnum genderEnum;
                    // Enum.TryParse also accepts numeric text here, so a string such as "1" is
                    // parsed as well as a member name.
                    if (Enum.TryParse<GenderEnum>(s, true, out genderEnum)) 
                    {
                        return genderEnum;
                    }
                    break;
            }
            // A null input reaches this line because TryParse fails on null, and the message then
            // shows NULL.
            throw new ArgumentException(String.Format("'{0}' is an invalid value for GenderEnum.", s ?? "NULL"));
        }

        public static GenderEnum FromInt(int gender)
        {
            GenderEnum retVal;
            if ( Enum.TryParse( gender.ToString(), out retVal) )
            {
                return retVal;
            }
            return GenderEnum.NotSpecified;
        }
    }
}
