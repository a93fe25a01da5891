using System;
using System.Data;

namespace Calmeria.DataAccess
{
    /// <summary>
	/// Oppretter reader for resultsettene ved lagring fra Administrer ansatt
	/// </summary>
	public class FordelingsvalgJobbReader : SupportLibrary.Data.DataReaderWrapper
    {
        /// <summary>
        /// The type of this enum is passed to the base constructor, and each property reads through
        /// indexArray at a member's ordinal. Members and properties must stay in step: renaming,
        /// adding or reordering a member changes which slot a property uses.
        /// </summary>
        private enum FordelingsvalgJobbReaderEnum
        {
            ansatt_nr,
            jobb_nr,
            DefaultProject,
            display_order
        }

        /// <summary>
		/// Klasse-konstruktør for reader-klassen
		/// </summary>
		/// <param name="reader">IDataReader</param>
		public FordelingsvalgJobbReader(IDataReader reader) : base(reader, typeof(FordelingsvalgJobbReaderEnum))
        {
        }

        /// <summary>
        /// Henter ut verdien for kolonnen ansatt_nr
        /// </summary>
        /// <returns>ansatt_nr (long AnsattNr)</returns>
        public long AnsattNr
        {
            // A database null is not reported as absent here. Null2LongMin turns it into a default
            // long, so callers must test for that value rather than for null.
            get { return (SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[indexArray[(int)FordelingsvalgJobbReaderEnum.ansatt_nr]])); }
        }

        /// <summary>
        /// Henter ut verdien for kolonnen jobb_nr
        /// </summary>
        /// <returns>jobb_nr (long JobbNr)</returns>
        public long JobbNr
        {
            get { return (SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[indexArray[(int)FordelingsvalgJobbReaderEnum.jobb_nr]])); }
        }

        /// <summary>
        /// Henter ut verdien for kolonnen DefaultProject
        /// </summary>
        /// <returns>DefaultProject</returns>
        public bool DefaultProject
        {
            // The column holds an integer flag that Int2bool turns into a bool. No nullable result
            // is offered, so a missing flag cannot be told apart from one that is not set.
            get { return (SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)FordelingsvalgJobbReaderEnum.DefaultProject]])); }
        }

        public int? DisplayOrder
        {
            get {
              // The column is tested for DBNull first, so a missing display order gives null and
              // not a default number. Callers can then tell "no order set" apart from a real order
              // of 0.
              if(!this.dataReader.IsDBNull(indexArray[(int) FordelingsvalgJobbReaderEnum.display_order]))
              {
                // Convert.ToInt32 accepts any numeric column type, but it throws on a value
                // outside the int range or on a non-numeric value.
                return Convert.ToInt32(dataReader[indexArray[(int) FordelingsvalgJobbReaderEnum.display_order]]);
              }
              return null;
            }
        }
    }
}
