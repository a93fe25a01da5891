namespace Calmeria.DataAccess
{
    using System;
    using System.Data;

    using SupportLibrary.Data;

    /// <summary>
    /// Typed reader for result correction rows; missing values come back as sentinels, not nulls.
    /// </summary>
    public class ResultatKorreksjonReader : DataReaderWrapper
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="ResultatKorreksjonReader"/> class.</summary>
        /// <param name="reader">the db reader object</param>
        public ResultatKorreksjonReader(IDataReader reader)
            : base(reader, typeof(ResultatKorreksjonReaderEnum))
        {
        }

        #endregion

        #region Properties

        /// <summary>Gets the "ansatt_nr" column in the IDataReader.</summary>
        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.ansatt_nr]]);
            }
        }

        /// <summary>Gets the "dato" column in the IDataReader.</summary>
        public DateTime Dato
        {
            get
            {
                // A null date becomes the empty DateTime from Null2EmptyDateTime, so callers
                // cannot tell null from that value.
                return DataHelper.Null2EmptyDateTime(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.dato]]);
            }
        }

        /// <summary>Gets the "resultat_korreksjon_opprettet" column in the IDataReader.</summary>
        public DateTime KorreksjonOpprettet
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(
                    this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.resultat_korreksjon_opprettet]]);
            }
        }

        /// <summary>Gets the "kategori_nr" column in the IDataReader.</summary>
        public int KategoriNr
        {
            get
            {
                // Null maps to the minimum int sentinel; check it before using as a key.
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>Gets the "jobb_nr" column in the IDataReader.</summary>
        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.jobb_nr]]);
            }
        }

        /// <summary>Gets the "bruker_id" column in the IDataReader.</summary>
        public string BrukerId
        {
            get
            {
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.bruker_id]]);
            }
        }

        /// <summary>Gets the "resultat_korreksjon_grunn" column in the IDataReader.</summary>
        public string Aarsak
        {
            get
            {
                // Aarsak reads resultat_korreksjon_grunn; a null reason becomes an empty string.
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.resultat_korreksjon_grunn]]);
            }
        }

        /// <summary>Gets the "korreksjon_type_nr" column in the IDataReader.</summary>
        public int KorreksjonTypeNr
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.korreksjon_type_nr]]);
            }
        }

        /// <summary>Gets the "resultat_korreksjon_verdi" column in the IDataReader.</summary>
        public double Korreksjonverdi
        {
            get
            {
                // A null value becomes the minimum double sentinel, which must not be added into
                // totals.
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[(int)ResultatKorreksjonReaderEnum.resultat_korreksjon_verdi]]);
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Names must match the selected column names; the numbers index the mapping array, not the
        /// column order in the query.
        /// </summary>
        private enum ResultatKorreksjonReaderEnum
        {
            ansatt_nr = 0,
            dato = 1,
            jobb_nr = 2,
            kategori_nr = 3,
            bruker_id = 4,
            resultat_korreksjon_verdi = 5,
            resultat_korreksjon_opprettet = 6,
            korreksjon_type_nr = 7,
            resultat_korreksjon_grunn = 8
        }

        #endregion
    }
}
