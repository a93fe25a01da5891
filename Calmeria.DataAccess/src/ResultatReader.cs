namespace Calmeria.DataAccess
{
    using SupportLibrary.Data;

    /// <summary>Wrapper class for the datareader in the timeregister system.</summary>
    public class ResultatReader : DataReaderWrapper
    {
        #region Enums

        /// <summary>All variables that is supposed to be read from the <see cref="System.Data.IDataReader"/></summary>
        private enum ResultatReaderEnum
        {
            /// <summary>
            /// Names must match result column names; values only index the ordinal array built by
            /// the base class.
            /// </summary>
            kategori_nr = 0,

            jobb_nr = 1,

            type_navn = 2,

            daglig_resultat_resultat = 3,

            daglig_resultat_dager = 4,

            daglig_resultat_korreksjon = 5,

            daglig_resultat_godkjent = 6,

            daglig_resultat_ut = 7,

            daglig_resultat_ut_dager = 8,

            kategori_type = 9,

            daglig_resultat_inn = 10,

            daglig_resultat_inn_dager = 11
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="ResultatReader"/> class.</summary>
        /// <param name="reader">the db reader object</param>
        public ResultatReader(System.Data.IDataReader reader)
            : base(reader, typeof(ResultatReaderEnum))
        {
        }

        #endregion

        #region Properties

        /// <summary>Gets the "daglig_resultat_resultat" column in the IDataReader.</summary>
        public double ResultatUtTimer
        {
            get
            {
                // ResultatUtTimer reads daglig_resultat_resultat, not daglig_resultat_ut;
                // DagligResultatUt holds that column.
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_resultat]]);
            }
        }
        
        /// <summary>Gets the "daglig_resultat_dager" column in the IDataReader.</summary>
        public double ResultatUtDager
        {
            get
            {
                // Every double here maps null to the minimum sentinel, so zero and missing stay
                // distinct.
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_dager]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_korreksjon" column in the IDataReader.</summary>
        public double Korreksjon
        {
            get
            {
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_korreksjon]]);
            }
        }

        /// <summary>Gets the "kategori_nr" column in the IDataReader.</summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_ut" column in the IDataReader.</summary>
        public double DagligResultatUt
        {
            get
            {
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_ut]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_inn" column in the IDataReader.</summary>
        public double DagligResultatInn
        {
            get
            {
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_inn]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_ut_dager" column in the IDataReader.</summary>
        public double DagligResultatUtDager
        {
            get
            {
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_ut_dager]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_inn_dager" column in the IDataReader.</summary>
        public double DagligResultatInnDager
        {
            get
            {
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_inn_dager]]);
            }
        }

        /// <summary>Gets the "daglig_resultat_godkjent" column in the IDataReader.</summary>
        public int Godkjent
        {
            get
            {
                // Godkjent is an int flag; a null becomes the minimum int sentinel, not 0.
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.daglig_resultat_godkjent]]);
            }
        }

        /// <summary>Gets the "kategori" type column in the IDataReader.</summary>
        public int KategoriType
        {
            get
            {
                // Read from the kategori_type column, so the query must select it under that name.
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.kategori_type]]);
            }
        }

        /// <summary>Henter ut kolonnen "jobb_nr" fra databasen</summary>
        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)ResultatReaderEnum.jobb_nr]]);
            }
        }

        /// <summary>Henter ut kolonnen "type_navn" fra databasen</summary>
        public string TypeName
        {
            get
            {
                // A null type name becomes an empty string.
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)ResultatReaderEnum.type_navn]]);
            }
        }

        #endregion
    }

}
