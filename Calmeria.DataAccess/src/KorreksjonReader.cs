/*
 * Exposes one row of a database result as typed properties, reading each column on demand from the
 * wrapped IDataReader. The constructor hands the reader and the nested enum's type to
 * DataReaderWrapper. Each property then casts one enum member to an int and uses it to pick a slot
 * in the inherited indexArray. It indexes the reader with what that slot holds and passes the raw
 * value through a Null2 conversion helper from SupportLibrary.Data. Nothing is cached, so each
 * property re-reads the row the reader currently sits on every time it is accessed.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Properties fall into a leading block, a Gm block, a parallel Ny block that mirrors the Gm
    /// one name for name and type for type, and a closing pair.
    /// </summary>
    public class KorreksjonReader : DataReaderWrapper
    {
        /// <summary>
        /// Only forwards to the base. The enum type passed here must be the same one whose member
        /// values the properties below cast into indexArray positions.
        /// </summary>
        public KorreksjonReader(IDataReader reader) : base(reader, typeof(KorreksjonReaderEnum))
        {
        }

        /// <summary>
        /// Every property follows this pattern: the enum member's integer value selects an
        /// indexArray entry, that entry indexes dataReader, and the result goes through the Null2
        /// helper that matches the property type (long, int, double, string or DateTime). Changing
        /// a property's type means changing its helper too, because the helper's return value is
        /// what the getter returns.
        /// </summary>
        public long Sekvensnummer => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.korr_sekvensnummer]].Null2LongMin();

        public string BrukerId => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.bruker_id]].Null2EmptyString();

        public long ForrigeSekvensnummer => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.forrige_korr_nr]].Null2LongMin();

        public int KorreksjonsType => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.korr_type]].Null2IntMin();

        public long AnsattNr => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.korr_ansatt_nr]].Null2LongMin();

        public DateTime KorreksjonsDato => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.korr_dato]].Null2EmptyDateTime();

        public DateTime GmTid => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_tid]].Null2EmptyDateTime();

        public string GmStemplingType => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stempling_type]].Null2EmptyString();

        public int GmStempKode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_kode]].Null2IntMin();

        public int GmStempFravaerskode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_fravaerskode]].Null2IntMin();

        public int GmStempOtKode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_ot_kode]].Null2IntMin();

        public long GmStempJobbNr => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_jobb_nr]].Null2LongMin();

        public string GmStempPfelt1 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_pfelt1]].Null2EmptyString();

        public string GmStempPfelt2 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_pfelt2]].Null2EmptyString();

        public string GmStempPfelt3 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_pfelt3]].Null2EmptyString();

        public string GmStempPfelt4 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_pfelt4]].Null2EmptyString();

        public string GmStempPfelt5 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_pfelt5]].Null2EmptyString();

        public double GmStempAntall => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_antall]].Null2doubleMin();

        public double GmStempVrak => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_vrak]].Null2doubleMin();

        public int GmStempSkiftNr => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_skift_nr]].Null2IntMin();

        public DateTime GmStempReturDato => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_retur_dato]].Null2EmptyDateTime();

        public DateTime GmStempReturTid => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_stemp_retur_tid]].Null2EmptyDateTime();

        /// <summary>
        /// GmVarTillegg sits among the Gm properties, but its enum member gm_var_tillegg is
        /// declared near the end of the enum with value 40. Only the enum value decides which slot
        /// is read; the order of properties here has no effect.
        /// </summary>
        public string GmVarTillegg => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_var_tillegg]].Null2EmptyString();

        public double GmVarTilleggAntall => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.gm_vt_antall]].Null2doubleMin();


        /// <summary>
        /// The Ny properties repeat the Gm set, each reading its ny_ enum member instead of the gm_
        /// one. A getter copied from the Gm block must have its enum member renamed, or it will
        /// still compile and quietly read the Gm column.
        /// </summary>
        public DateTime NyTid => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_tid]].Null2EmptyDateTime();

        public string NyStemplingType => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stempling_type]].Null2EmptyString();

        public int NyStempKode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_kode]].Null2IntMin();

        public int NyStempFravaerskode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_fravaerskode]].Null2IntMin();

        public int NyStempOtKode => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_ot_kode]].Null2IntMin();

        public long NyStempJobbNr => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_jobb_nr]].Null2LongMin();

        public string NyStempPfelt1 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_pfelt1]].Null2EmptyString();

        public string NyStempPfelt2 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_pfelt2]].Null2EmptyString();

        public string NyStempPfelt3 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_pfelt3]].Null2EmptyString();

        public string NyStempPfelt4 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_pfelt4]].Null2EmptyString();

        public string NyStempPfelt5 => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_pfelt5]].Null2EmptyString();

        public double NyStempAntall => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_antall]].Null2doubleMin();

        public double NyStempVrak => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_vrak]].Null2doubleMin();

        public int NyStempSkiftNr => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_skift_nr]].Null2IntMin();

        public DateTime NyStempReturDato => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_retur_dato]].Null2EmptyDateTime();

        public DateTime NyStempReturTid => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_stemp_retur_tid]].Null2EmptyDateTime();

        public string NyVarTillegg => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_var_tillegg]].Null2EmptyString();

        public double NyVarTilleggAntall => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.ny_vt_antall]].Null2doubleMin();

        /// <summary>
        /// KorreksjonOpprettet and Aarsak close the property list and read enum values 38 and 39.
        /// </summary>
        public DateTime KorreksjonOpprettet => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.korr_opprettet]].Null2EmptyDateTime();

        public string Aarsak => this.dataReader[this.indexArray[(int)KorreksjonReaderEnum.aarsak]].Null2EmptyString();

        /// <summary>
        /// No member is assigned a value, so members take 0 to 43 in declaration order, and each
        /// property casts its member to one of these ints to index indexArray. Inserting a member
        /// shifts every value after it; for example, adding one before korr_opprettet would move
        /// aarsak from 39 to 40.
        /// </summary>
        enum KorreksjonReaderEnum
        {
            korr_sekvensnummer,
            bruker_id,
            forrige_korr_nr,

            korr_type,
            korr_ansatt_nr,
            korr_dato,

            gm_tid,
            gm_stempling_type,
            gm_stemp_kode,
            gm_stemp_fravaerskode,
            gm_stemp_ot_kode,
            gm_stemp_jobb_nr,
            gm_stemp_pfelt1,
            gm_stemp_pfelt2,
            gm_stemp_pfelt3,
            gm_stemp_pfelt4,
            gm_stemp_pfelt5,
            gm_stemp_antall,
            gm_stemp_vrak,
            gm_stemp_skift_nr,
            gm_stemp_retur_dato,
            gm_stemp_retur_tid,

            ny_tid,
            ny_stempling_type,
            ny_stemp_kode,
            ny_stemp_fravaerskode,
            ny_stemp_ot_kode,
            ny_stemp_jobb_nr,
            ny_stemp_pfelt1,
            ny_stemp_pfelt2,
            ny_stemp_pfelt3,
            ny_stemp_pfelt4,
            ny_stemp_pfelt5,
            ny_stemp_antall,
            ny_stemp_vrak,
            ny_stemp_skift_nr,
            ny_stemp_retur_dato,
            ny_stemp_retur_tid,

            korr_opprettet,
            aarsak,
            
            /// <summary>
            /// These four come after aarsak, so they hold the highest values: gm_var_tillegg 40,
            /// ny_var_tillegg 41, gm_vt_antall 42 and ny_vt_antall 43. Members appended after them
            /// leave every existing value unchanged.
            /// </summary>
            gm_var_tillegg,
            ny_var_tillegg,
            gm_vt_antall,
            ny_vt_antall,
        }
    }
}
