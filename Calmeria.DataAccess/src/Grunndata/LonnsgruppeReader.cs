/*
 * Exposes the columns of the current row of an IDataReader as typed properties for one lonnsgruppe
 * record. The constructor hands the reader and the nested enum type to DataReaderWrapper. Each
 * getter takes its enum member's ordinal, looks up the entry at that position in indexArray and
 * uses it to index dataReader. It then passes the raw value through a DataHelper conversion.
 * Nothing is cached, so each getter reads whatever row the wrapped reader is on at the moment it
 * is called, and the caller moves between rows on the reader itself.
 */
using System.Data;
using Calmeria.DataAccess;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class LonnsgruppeReader : DataReaderWrapper
    {
        /// <summary>
        /// The enum type passed here is what ties the members below to indexArray; a getter that
        /// names a member missing from that enum will not compile.
        /// </summary>
        public LonnsgruppeReader(IDataReader reader)
            : base(reader, typeof(LonnsgruppeReaderEnum))
        {

        }

        public int LonnsgruppeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_nr]]); }
        }
        public int PeriodeTypeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.periode_type_nr]]); }
        }

        /// <summary>
        /// Unlike the other numeric getters, this one returns int? through Object2NullableInt, so
        /// its type can carry an absent value where a plain int cannot.
        /// </summary>
        public int? DeadlineSetupId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)LonnsgruppeReaderEnum.deadline_setup_id]]); }
        }

        public int FravaerskodeNrHelligdag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.fravaerskode_nr_helligdag]]); }
        }
        public int FravaerskodeNrSkoft
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.fravaerskode_nr_skoft]]); }
        }
        public string LonnsgruppeNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_navn]]); }
        }
        public int LonnsgruppeOtTastTillatt
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_ot_tast_tillatt]]); }
        }
        public int LonnsgruppeFravTastTillatt
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_frav_tast_tillatt]]); }
        }
        /// <summary>
        /// The two fravdag values are read as double through Null2doubleMin rather than as int, so
        /// the result can hold a fractional amount.
        /// </summary>
        public double LonnsgruppeHalvFravdag
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_halv_fravdag]]); }
        }
        public double LonnsgruppeHelFravdag
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_hel_fravdag]]); }
        }
        /// <summary>
        /// The five OT percentages, ot1 through ot5, are read as long with Null2LongMin, a wider
        /// type than the int getters use; each reads its own column.
        /// </summary>
        public long ProsentsatsForOt1
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.prosentsats_for_ot1]]); }
        }
        public long ProsentsatsForOt2
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.prosentsats_for_ot2]]); }
        }
        public long ProsentsatsForOt3
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.prosentsats_for_ot3]]); }
        }
        public long ProsentsatsForOt4
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.prosentsats_for_ot4]]); }
        }
        public long ProsentsatsForOt5
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.prosentsats_for_ot5]]); }
        }
        /// <summary>
        /// Four kategori saldo columns, numbered 1 to 4, each read through its own enum member.
        /// </summary>
        public int KategoriSaldo1
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.kategori_saldo_1]]); }
        }
        public int KategoriSaldo2
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.kategori_saldo_2]]); }
        }
        public int KategoriSaldo3
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.kategori_saldo_3]]); }
        }
        public int KategoriSaldo4
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.kategori_saldo_4]]); }
        }
        public int SaldoVisning
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.saldo_visning]]); }
        }
        public int LonnsgruppeFravUtvidet
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.lonnsgruppe_frav_utvidet]]); }
        }
        public int OvertidForEtter
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.overtid_for_etter]]); }
        }
        public int SykeavtaleNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.sykeavtale_nr]]); }
        }
        public int OtRegeloppsettNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.ot_regeloppsett_nr]]); }
        }
        public int GodkjennEgneDager
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsgruppeReaderEnum.godkjenn_egne_dager]]); }
        }

        #region Private enums
        /// <summary>
        /// Each member names one column this reader can read, and a getter uses its member's
        /// ordinal as the position in indexArray. The members are not in the same order as the
        /// properties; deadline_setup_id, for example, is listed last. This does not matter,
        /// because each getter looks up its own member rather than relying on where the property is
        /// declared.
        /// </summary>
        enum LonnsgruppeReaderEnum
        {
            lonnsgruppe_nr,
            periode_type_nr,
            fravaerskode_nr_helligdag,
            fravaerskode_nr_skoft,
            lonnsgruppe_navn,
            lonnsgruppe_ot_tast_tillatt,
            lonnsgruppe_frav_tast_tillatt,
            lonnsgruppe_halv_fravdag,
            lonnsgruppe_hel_fravdag,
            prosentsats_for_ot1,
            prosentsats_for_ot2,
            prosentsats_for_ot3,
            prosentsats_for_ot4,
            prosentsats_for_ot5,
            kategori_saldo_1,
            kategori_saldo_2,
            kategori_saldo_3,
            kategori_saldo_4,
            saldo_visning,
            lonnsgruppe_frav_utvidet,
            overtid_for_etter,
            sykeavtale_nr,
            ot_regeloppsett_nr,
            godkjenn_egne_dager,
            wage_group_id,
            deadline_setup_id,
        }
        #endregion
    }
}
