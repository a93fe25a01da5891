/*
 * Maps one row of accumulated daily results onto read-only typed properties. The row has nine
 * columns covering date, job, approval, category and corrected result values. The constructor
 * passes the private enum type to DataReaderWrapper. Every getter reads dataReader at the
 * indexArray entry for its enum member and converts the value with a DataHelper null-conversion
 * helper. Nothing is cached, so each property reflects the row the wrapped reader points at now.
 */
namespace Calmeria.DataAccess
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for DagligResultatAkkumulert
    /// </summary>
    public class DagligResultatAkkumulertReader : DataReaderWrapper
    {
        /// <summary>
        /// Column lookup goes by these members, and several property names do not match them.
        /// Follow the member used in each getter, not the property name, when tracing a value to
        /// its column.
        /// </summary>
        private enum DagligResultatAkkumulertReaderEnum
        {
            dato = 0,
            jobb_nr = 1,
            daglig_resultat_godkjent = 2,
            kategori_nr = 3,
            korrigert_resultat = 4,
            korrigert_resultat_dager = 5,
            kategori_type = 6,
            kategori_dager = 7,
            kategori_vis = 8
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public DagligResultatAkkumulertReader(IDataReader reader) : base(reader, typeof(DagligResultatAkkumulertReaderEnum))
        {
        }

        /// <summary>
        /// Dato
        /// </summary>
        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.dato]]);
            }
        }

        /// <summary>
        /// JobbNr
        /// </summary>
        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.jobb_nr]]);
            }
        }

        /// <summary>
        /// DagligResultatGodkjent
        /// </summary>
        public int DagligResultatGodkjent
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.daglig_resultat_godkjent]]);
            }
        }

        /// <summary>
        /// KategoriNr
        /// </summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>
        /// KategoriType
        /// </summary>
        public int KategoriType
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.kategori_type]]);
            }
        }

        /// <summary>
        /// KategoriResultat
        /// </summary>
        public double KategoriResultat
        {
            get
            {
                // KategoriResultat is taken from the korrigert_resultat column.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.korrigert_resultat]]);
            }
        }

        /// <summary>
        /// KategoriResultatDager
        /// </summary>
        public double KategoriResultatDager
        {
            get
            {
                // KategoriResultatDager is taken from korrigert_resultat_dager, converted with the
                // same helper as the hours value.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.korrigert_resultat_dager]]);
            }
        }

        /// <summary>
        /// VisningsModus
        /// </summary>
        public int VisningsModus
        {
            get
            {
                // VisningsModus has no column of its own name; it reads the kategori_dager column.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.kategori_dager]]);
            }
        }

        /// <summary>
        /// KategoriVis
        /// </summary>
        public int KategoriVis
        {
            get
            {
                // This returns the raw int, while KategorierReader turns the same kategori_vis
                // column into a bool through Int2bool.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatAkkumulertReaderEnum.kategori_vis]]);
            }
        }
    }
}
