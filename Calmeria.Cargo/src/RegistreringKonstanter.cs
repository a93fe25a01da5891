// RegistreringKonstanter.cs
// Konvertert fra Delphi schemas/terminal/RegistreringKostanter.pas

using System;

namespace Calmeria.Cargo {
    /// <summary>
    /// Registreringskonstanter for registreringssystemet.
    /// </summary>
    [Serializable]
    public class RegistreringKonstanter {
        #region Konstanter

        /// <summary>
        /// Out and in are the only two direction codes; every other code below reuses the value 1
        /// and is told apart by context, not by value.
        /// </summary>
        public const Int32 REG_CODE_OUT = 0;
        public const Int32 REG_CODE_IN = 1;

        /// <summary>
        /// These four share the value 1, so comparing a stored code against one of them cannot tell
        /// which of them was meant.
        /// </summary>
        public const Int32 REG_CODE_OVERTIME = 1;
        public const Int32 REG_CODE_ABSENCE_IN = 1;
        public const Int32 REG_CODE_CHANGEJOB = 1;
        public const Int32 REG_CODE_CHANGE_COSTCENTER = 1;

        /// <summary>
        /// Two-letter tags written with a registration to record which kind of terminal produced
        /// it.
        /// </summary>
        public const String WEB_TERMINAL_STRENG = "XW"; // brukes til tracing av hvilken terminal en registrering er gjort på (web, ws, etc)
        public const String WINDOWS_TERMINAL_STRENG = "XS";
        public const String EKSTERNTSYSTEM_TERMINAL_STRENG = "XI";
        public const String MOBIL_TERMINAL_STRENG = "XM";

        // Bruker fra web settes til:
        public const String WEB_USER = "wtweb";

        // Bruker fra smartklient settes til:
        public const String SMART_USER = "wtsmart";

        // Hvis den settes av innlese delphi, settes brukerid til:
        public const String INNLES_USER = "innles";

        // Brukes av windows terminal
        public const String TERMINAL_USER = "wtTerminal";

        /// <summary>
        /// Note the inverted mapping: the negative extension is 1 and the positive one is 0.
        /// </summary>
        public const Int32 NEGATIVE_DAYEXTENSION = 1; // fra norm & aktivitetsdata
        public const Int32 POSITIVE_DAYEXTENSION = 0;

        #endregion
    }
}
