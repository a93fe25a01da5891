/*
 * Exposes the columns of the current row of a daily-result query as typed properties over an open
 * IDataReader. The enum type is handed to the base constructor. Each property reads dataReader at
 * indexArray[(int)member] and converts the raw value with a SupportLibrary extension that handles
 * database null. The caller's Read loop must position the reader on a row before any property is
 * read.
 */
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Resultat
{
    public class DayResultsReader : DataReaderWrapper
    {
        /// <summary>
        /// Member names spell the column names, and each property reaches its column through the
        /// member's ordinal in indexArray.
        /// </summary>
        private enum ResultatReaderEnum
        {
            ansatt_nr,
            kategori_nr,
            jobb_nr,
            type_navn,
            daglig_resultat_resultat,
            daglig_resultat_dager,
            daglig_resultat_korreksjon,
            daglig_resultat_godkjent,
            daglig_resultat_ut,
            daglig_resultat_ut_dager,
            kategori_type,
            daglig_resultat_inn,
            daglig_resultat_inn_dager,
            kategori_dager,
            kategori_navn,
            kategori_vis,
        }

        /// <summary>
        /// Takes the reader the caller executed; the base wrapper holds it as dataReader.
        /// </summary>
        public DayResultsReader(System.Data.IDataReader reader) : base(reader, typeof(ResultatReaderEnum))
        {
        }

        public string KategoriNavn
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.kategori_navn]].Null2EmptyString(); }
        }

        public bool KategoriVis
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.kategori_vis]].Int2bool(); }
        }

        /// <summary>
        /// Reads the kategori_dager column, not a column named after the property.
        /// </summary>
        public int VisningsModus
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.kategori_dager]].Null2IntMin(); }
        }
        
        /// <summary>
        /// Reads daglig_resultat_resultat, and ResultatUtDager below reads daglig_resultat_dager;
        /// the DagligResultatUt* properties read the separate _ut columns.
        /// </summary>
        public double ResultatUtTimer
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_resultat]].Null2doubleMin(); }
        }

        public double ResultatUtDager
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_dager]].Null2doubleMin(); }
        }

        public double Korreksjon
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_korreksjon]].Null2doubleMin(); }
        }

        public int KategoriNr
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.kategori_nr]].Null2IntMin(); }
        }

        public double DagligResultatUt
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_ut]].Null2doubleMin(); }
        }

        public double DagligResultatInn
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_inn]].Null2doubleMin(); }
        }

        public double DagligResultatUtDager
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_ut_dager]].Null2doubleMin(); }
        }

        public double DagligResultatInnDager
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_inn_dager]].Null2doubleMin(); }
        }

        public int Godkjent
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.daglig_resultat_godkjent]].Null2IntMin(); }
        }

        public int KategoriType
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.kategori_type]].Null2IntMin(); }
        }

        public long JobbNr
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.jobb_nr]].Null2LongMin(); }
        }

        /// <summary>
        /// Reads the ansatt_nr column as a long.
        /// </summary>
        public long PositionId
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.ansatt_nr]].Null2LongMin(); }
        }

        public string TypeName
        {
            get { return dataReader[indexArray[(int)ResultatReaderEnum.type_navn]].Null2EmptyString(); }
        }
    }
}
