/*
 * Reads a user's settings from an IDataReader row: start page, language code, colour scheme, and
 * whether the start page is used. Integer columns are cast to the settings enums or turned into
 * bool. Each column is found through indexArray by enum ordinal.
 */
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {

    public class UserSettingsReader: SupportLibrary.Data.DataReaderWrapper {
        public UserSettingsReader(IDataReader reader)
            : base(reader, typeof(UserSettingsReaderEnum)) {
        }

        enum UserSettingsReaderEnum {
            start_page,
            language_code,
            color_scheme,
            use_start_page,
        }

        public WebHovedMenyEnum StartPage {
            // The cast to WebHovedMenyEnum does no range check, so any stored integer becomes a
            // value of that enum.
            get { return (WebHovedMenyEnum)SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)UserSettingsReaderEnum.start_page]]); }
        }

        public string LanguageCode {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)UserSettingsReaderEnum.language_code]]); }
        }

        public UserColorScheme ColorScheme {
            // The colour scheme is cast the same unchecked way to UserColorScheme.
            get { return (UserColorScheme)SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)UserSettingsReaderEnum.color_scheme]]); }
        }

        public bool UseStartPage {
            // use_start_page is an integer flag that Int2bool turns into a bool.
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)UserSettingsReaderEnum.use_start_page]]); }
        }
    }
}
