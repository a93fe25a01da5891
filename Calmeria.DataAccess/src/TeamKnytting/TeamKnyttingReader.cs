using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.TeamKnytting
{
    /// <summary>
    /// Typed reader for team-to-shift assignment rows, one property per column in
    /// TeamKnyttingReaderType.
    /// </summary>
    public class TeamKnyttingReader : DataReaderWrapper
    {
        /// <summary>
        /// The base wrapper is given the private enum type, whose member positions index into
        /// indexArray.
        /// </summary>
        public TeamKnyttingReader(IDataReader reader) : base(reader, typeof(TeamKnyttingReaderType)) { }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>TeamKnyttingId</code>.
        /// </summary>
        public int TeamKnyttingId
        {
            // A NULL id comes back through Null2IntMin rather than throwing, so callers must check
            // for that result.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)TeamKnyttingReaderType.TeamKnyttingId]]); }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftId</code>.
        /// </summary>
        public int SkiftId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)TeamKnyttingReaderType.SkiftId]]); }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftTilDag</code>.
        /// </summary>
        public int SkiftTilDag
        {
            // SkiftTilDag is read the same way as the ids, so a NULL day offset also comes back
            // through Null2IntMin.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)TeamKnyttingReaderType.SkiftTilDag]]); }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftBeskrivelse</code>.
        /// </summary>
        public string SkiftBeskrivelse
        {
            // String columns are cast directly, so a DBNull in any of them throws
            // InvalidCastException rather than yielding null.
            get { return (string)dataReader[indexArray[(int)TeamKnyttingReaderType.SkiftBeskrivelse]]; }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>Dato</code>.
        /// </summary>
        public DateTime Dato
        {
            // DateTime casts also throw on DBNull; only the numeric columns are read through
            // DataHelper.
            get { return (DateTime)dataReader[indexArray[(int)TeamKnyttingReaderType.Dato]]; }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftFraKl</code>.
        /// </summary>
        public DateTime SkiftFraKl
        {
            get { return (DateTime)dataReader[indexArray[(int)TeamKnyttingReaderType.SkiftFraKl]]; }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftTilKl</code>.
        /// </summary>
        public DateTime SkiftTilKl
        {
            get { return (DateTime)dataReader[indexArray[(int)TeamKnyttingReaderType.SkiftTilKl]]; }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>TeamNr</code>.
        /// </summary>
        public string TeamNr
        {
            get { return (string)dataReader[indexArray[(int)TeamKnyttingReaderType.TeamNr]]; }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>TeamNavn</code>.
        /// </summary>
        public string TeamNavn
        {
            get { return (string)dataReader[indexArray[(int)TeamKnyttingReaderType.TeamNavn]]; }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>ProssesNr</code>.
        /// </summary>
        public string ProssesNr
        {
            get { return (string)dataReader[indexArray[(int)TeamKnyttingReaderType.ProssesNr]]; }
        }
        /// <summary>
        /// Returnerer værdien i kolonnen <code>ProssesNavn</code>.
        /// </summary>
        public string ProssesNavn
        {
            get { return (string)dataReader[indexArray[(int)TeamKnyttingReaderType.ProssesNavn]]; }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>TeamLeaderAnsattNr</code>.
        /// </summary>
        public long TeamLeaderAnsattNr
        {
            // The team leader employee number is a long, and a missing leader comes back through
            // Null2LongMin.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)TeamKnyttingReaderType.TeamLeaderAnsattNr]]); }
        }
 
        /// <summary>
        /// Each member name must match a column in the result set, and each property reads its
        /// column through the member's position; declaration order need not match the property
        /// order.
        /// </summary>
        private enum TeamKnyttingReaderType
        {
            TeamKnyttingId,
            Dato,
            SkiftId,
            ProssesNr,
            TeamNr,    
            SkiftBeskrivelse,
            ProssesNavn,
            TeamNavn,
            SkiftFraKl,
            SkiftTilKl,
            SkiftTilDag,
            TeamLeaderAnsattNr
        };
    }
}
