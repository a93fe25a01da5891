/*
 * Turns each row of a setup result set into typed values. These cover ids and names, four
 * Overskrift/Varighet pairs, four Aldersgruppe Fra/Til pairs, DagsverkAntallTimer and change
 * details. The constructor passes the reader and the private enum type to DataReaderWrapper. Each
 * getter casts an enum member to its ordinal, reads indexArray at that slot, then reads dataReader
 * at the resulting position on the current record. Every column is converted through DataHelper
 * except KanBrukesAvAndre, which uses Convert.ToBoolean directly.
 */
#region Using
using System;

using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    public class FravaerOppsettReader : DataReaderWrapper
    {
        #region Constructor
        public FravaerOppsettReader(IDataReader reader)
            : base(reader, typeof(FravaerOppsettReaderEnum))
        { }
        #endregion

        #region Public methods/properties
        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.OppsettId]]); }
        }
        public String Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Navn]]); }
        }
        public String BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.BrukerId]]); }
        }
        public bool KanBrukesAvAndre
        {
			// Convert.ToBoolean returns a bool value as is, treats any nonzero number as true and
			// parses "True"/"False" text. It throws InvalidCastException on a DBNull value, so a
			// NULL in this column makes the getter throw.
			get {return Convert.ToBoolean(dataReader[indexArray[(int)FravaerOppsettReaderEnum.KanBrukesAvAndre]]);}
		}
        public DateTime SistEndret
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)FravaerOppsettReaderEnum.SistEndret]]); }
        }
        public String RapportNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.RapportNavn]]); }
        }
        public String Overskrift1
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Overskrift1]]); }
        }
        /// <summary>
        /// Each Varighet value is read on its own as a plain int. The pairs alternate in the enum
        /// (Overskrift1 = 6, Varighet1 = 7, up to Varighet4 = 13), but nothing ties a Varighet to
        /// its Overskrift beyond the number in their names.
        /// </summary>
        public int Varighet1
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Varighet1]]); }
        }
        public String Overskrift2
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Overskrift2]]); }
        }
        public int Varighet2
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Varighet2]]); }
        }
        public String Overskrift3
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Overskrift3]]); }
        }
        public int Varighet3
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Varighet3]]); }
        }
        public String Overskrift4
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Overskrift4]]); }
        }
        public int Varighet4
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Varighet4]]); }
        }
        /// <summary>
        /// The Fra/Til bounds occupy ordinals 14 to 21 in pairs. Nothing here checks that Fra is at
        /// most Til or that groups do not overlap, so such ranges reach callers unchanged.
        /// </summary>
        public int Aldersgruppe1Fra
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe1Fra]]); }
        }
        public int Aldersgruppe1Til
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe1Til]]); }
        }
        public int Aldersgruppe2Fra
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe2Fra]]); }
        }
        public int Aldersgruppe2Til
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe2Til]]); }
        }
        public int Aldersgruppe3Fra
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe3Fra]]); }
        }
        public int Aldersgruppe3Til
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe3Til]]); }
        }
        public int Aldersgruppe4Fra
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe4Fra]]); }
        }
        public int Aldersgruppe4Til
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.Aldersgruppe4Til]]); }
        }
        /// <summary>
        /// This is the only fractional value in the reader, read with Null2doubleMin into a double
        /// from ordinal 22.
        /// </summary>
        public Double DagsverkAntallTimer
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)FravaerOppsettReaderEnum.DagsverkAntallTimer]]); }
        }
        public String SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaerOppsettReaderEnum.SistEndretAv]]); }
        }
        #endregion

        #region Enums
        /// <summary>
        /// Ordinals 0 to 23 follow declaration order, with SistEndretAv last at 23. Because the
        /// getters cast members to int, inserting a member before an existing one changes which
        /// indexArray slot every later getter reads.
        /// </summary>
        private enum FravaerOppsettReaderEnum
        {
            OppsettId,
            Navn,
            BrukerId,
            SistEndret,
            KanBrukesAvAndre,
            RapportNavn,
            Overskrift1,
            Varighet1,
            Overskrift2,
            Varighet2,
            Overskrift3,
            Varighet3,
            Overskrift4,
            Varighet4,
            Aldersgruppe1Fra,
            Aldersgruppe1Til,
            Aldersgruppe2Fra,
            Aldersgruppe2Til,
            Aldersgruppe3Fra,
            Aldersgruppe3Til,
            Aldersgruppe4Fra,
            Aldersgruppe4Til,
            DagsverkAntallTimer,
            SistEndretAv
		}
        #endregion
    }
}
