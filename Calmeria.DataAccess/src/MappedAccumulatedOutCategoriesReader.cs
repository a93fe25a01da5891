namespace Calmeria.DataAccess
{
    using System.Data;

    using SupportLibrary.Data;

    /// <summary>
    /// Typed reader for accumulated out-category rows; column positions are resolved through the
    /// enum names.
    /// </summary>
    public class MappedAccumulatedOutCategoriesReader : DataReaderWrapper
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="MappedAccumulatedOutCategoriesReader"/> class.</summary>
        /// <param name="reader">the db reader object</param>
        public MappedAccumulatedOutCategoriesReader(IDataReader reader)
            : base(reader, typeof(MappedAccumulatedOutCategoriesReaderEnum))
        {
        }

        #endregion

        #region Properties

        /// <summary>Gets the "resultat_dager" column in the IDataReader.</summary>
        public double ResultatDager
        {
            get
            {
                // A null day count reads as 0, unlike the hour count, which reads as the minimum
                // sentinel.
                return DataHelper.Null2doubleZero(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.resultat_dager]]);
            }
        }

        /// <summary>Gets the "resultat_timer" column in the IDataReader.</summary>
        public double ResultatTimer
        {
            get
            {
                // Null maps to the minimum double sentinel, so callers must test for it before
                // summing.
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.resultat_timer]]);
            }
        }

        /// <summary>Gets the "kategori_nr" column in the IDataReader.</summary>
        public int KategoriNr
        {
            get
            {
                // Null maps to the minimum int sentinel rather than 0.
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>Gets the "kategori_navn" column in the IDataReader.</summary>
        public string KategoriNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.kategori_navn]]);
            }
        }

        /// <summary>Gets the "position_id" column in the IDataReader.</summary>
        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.position_id]]);
            }
        }

        /// <summary>Gets the "jobb_nr" column in the IDataReader.</summary>
        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)MappedAccumulatedOutCategoriesReaderEnum.jobb_nr]]);
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Member names must match the result column names; the base class maps each name to its
        /// ordinal, so renaming one breaks lookup.
        /// </summary>
        private enum MappedAccumulatedOutCategoriesReaderEnum
        {
            resultat_dager = 0,
            resultat_timer = 1,
            kategori_nr = 2,
            kategori_navn = 3,
            position_id = 4,
            jobb_nr = 5
        }

        #endregion
    }
}
