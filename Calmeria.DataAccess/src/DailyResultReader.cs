namespace Calmeria.DataAccess
{
    using System.Data;

    using Calmeria.Cargo;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for DailyResult
    /// </summary>
    public class DailyResultReader : DataReaderWrapper
    {
        /// <summary>
        /// The enum order is the index into indexArray, not the order the properties are declared
        /// in. Keep the values contiguous when adding columns.
        /// </summary>
        private enum DailyResultReaderEnum
        {
            /// <summary>kategori_nr</summary>
            kategori_nr = 0,
            /// <summary>jobb_nr</summary>
            jobb_nr = 1,
            /// <summary>type_navn</summary>
            type_navn = 2,
            /// <summary>daglig_resultat_resultat</summary>
            daglig_resultat_resultat = 3,
            /// <summary>daglig_resultat_dager</summary>
            daglig_resultat_dager = 4,
            /// <summary>daglig_resultat_korreksjon</summary>
            daglig_resultat_korreksjon = 5,
            /// <summary>daglig_resultat_godkjent</summary>
            daglig_resultat_godkjent = 6,
            /// <summary>daglig_resultat_ut</summary>
            daglig_resultat_ut = 7,
            /// <summary>daglig_resultat_ut_dager</summary>
            daglig_resultat_ut_dager = 8,
            /// <summary>kategori_type</summary>
            kategori_type = 9,
            /// <summary>kategori_navn</summary>
            kategori_navn = 10,
            /// <summary>kategori_dager</summary>
            kategori_dager = 11,
            /// <summary>kategori_vis</summary>
            kategori_vis = 12,
            /// <summary>daglig_resultat_inn</summary>
            daglig_resultat_inn = 13,
            /// <summary>daglig_resultat_inn_dager</summary>
            daglig_resultat_inn_dager = 14
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public DailyResultReader(IDataReader reader) : base(reader, typeof(DailyResultReaderEnum))
        {
        }

        /// <summary>
        /// CategoryDisplayMode - Result
        /// </summary>
        public double Result
        {
            get
            {
                // Result, Amount and Correction are chosen between by the category display mode.
                // All three map null to the Min value, so an absent figure cannot be told apart
                // from a real one unless that value is checked.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_resultat]]);
            }
        }

        /// <summary>
        /// CategoryDisplayMode - Amount
        /// </summary>
        public double Amount
        {
            get
            {
                // Amount reads daglig_resultat_dager, which is the day-count form of the result.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_dager]]);
            }
        }

        /// <summary>
        /// CategoryDisplayMode - Correction
        /// </summary>
        public double Correction
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_korreksjon]]);
            }
        }
        
        /// <summary>
        /// See: AdjustedResult table result
        /// </summary>
        public int CategoryNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DailyResultReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>
        /// OutReg - ResultAfter
        /// </summary>
        public double TotalResultAfterOutReg
        {
            get
            {
                // "Ut" and "inn" have hour and day variants. TotalResultAfterOutReg and
                // TotalResultAfterOutRegInDays must come from matching columns, or the two units
                // will disagree.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_ut]]);
            }
        }

        /// <summary>
        /// InReg - ResultBefore
        /// </summary>
        public double TotalResultBeforeInReg
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_inn]]);
            }
        }
        
        /// <summary>
        /// OutReg - Hours in days
        /// </summary>
        public double TotalResultAfterOutRegInDays
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_ut_dager]]);
            }
        }
        
        /// <summary>
        /// InReg - Hours in days
        /// </summary>
        public double TotalResultBeforeInRegInDays
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_inn_dager]]);
            }
        }
        
        /// <summary>
        /// See: 'enum ApprovalStatusEnum' in Calmeria.Cargo
        /// </summary>
        public ApprovalStatusEnum Approval
        {
            get
            {
                // The int is cast straight to the enum with no range check. A null column gives
                // the Min value, which is not necessarily a defined ApprovalStatusEnum member.
                return (ApprovalStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)DailyResultReaderEnum.daglig_resultat_godkjent]]);
            }
        }

        /// <summary>
        /// See: KategoryType table (1 = in/out reg,3 = holiday (Timelonn / Timelønnede))
        /// </summary>
        public int CategoryType
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DailyResultReaderEnum.kategori_type]]);
            }
        }

        /// <summary>
        /// Display mode of category
        /// </summary>
        public int CategoryDisplayMode
        {
            get
            {
                // The display mode comes from kategori_dager, the same column the Kategorier
                // readers expose as VisningsModus.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DailyResultReaderEnum.kategori_dager]]);
            }
        }

        /// <summary>
        /// The name of category
        /// </summary>
        public string CategoryName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DailyResultReaderEnum.kategori_navn]]);
            }
        }
        
        /// <summary>
        /// Should category show in UI
        /// </summary>
        public bool ShowCategory
        {
            get
            {
                // Int2bool turns the numeric kategori_vis into true or false for the UI.
                return DataHelper.Int2bool(dataReader[indexArray[(int)DailyResultReaderEnum.kategori_vis]]);
            }
        }

        /// <summary>
        /// See: Jobb table
        /// </summary>
        public long JobNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)DailyResultReaderEnum.jobb_nr]]);
            }
        }
        
        /// <summary>
        /// Name of category (See: KategoryType table)
        /// </summary>
        public string TypeName
        {
            get
            {
                // TypeName (type_navn) and CategoryName (kategori_navn) are separate columns. Do
                // not swap them when binding.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DailyResultReaderEnum.type_navn]]);
            }
        }
    }
}
