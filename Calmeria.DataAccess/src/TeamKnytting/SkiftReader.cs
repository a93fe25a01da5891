using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.TeamKnytting
{
    /// <summary>
    /// Wrappres DataRecord for table <code>Skift</code>.
    /// </summary>
    public class SkiftReader : DataReaderWrapper
    {
        /// <summary>
        /// Passes the private enum type to the base wrapper so each enum member's position selects
        /// a slot in indexArray.
        /// </summary>
        public SkiftReader(IDataReader reader) : base(reader, typeof(ShiftReader)) { }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>SkiftId</code>.
        /// </summary>
        public int SkiftId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftReader.SkiftId]]); }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>Beskrivelse</code>.
        /// </summary>
        public string Beskrivelse
        {
            // A direct cast, so a DBNull value in this column throws instead of becoming null.
            get { return (string)dataReader[indexArray[(int)ShiftReader.Beskrivelse]]; }
        }
 
        /// <summary>
        /// Returnerer værdien i kolonnen <code>FraKl</code>.
        /// </summary>
        public DateTime FraKl
        {
            get { return (DateTime)dataReader[indexArray[(int)ShiftReader.FraKl]]; }
        }

        /// <summary>
        /// Returnerer værdien i kolonnen <code>TilKl</code>.
        /// </summary>
        public DateTime TilKl
        {
            get { return (DateTime)dataReader[indexArray[(int)ShiftReader.TilKl]]; }
        }


        /// <summary>
        /// The enum names must match the result column names; adding a column here adds a readable
        /// slot.
        /// </summary>
        private enum ShiftReader
        {
            SkiftId,
            FraKl,
            TilKl,
            Beskrivelse
        };
    }
}
