/*
 * Exposes each column of a timestamp-registration result set as a typed, read-only property over a
 * wrapped IDataReader. The constructor hands the reader and the RegistreringReaderEnum type to
 * DataReaderWrapper, which supplies the dataReader and indexArray members that every getter uses.
 * Each getter casts its enum member to int to pick a slot in indexArray. It reads the raw value at
 * that column of the wrapped reader and passes it to a DataHelper conversion chosen by the
 * property's type: long, int, double, string or DateTime. Nothing is cached, so every read
 * reflects the row the wrapped reader is currently on.
 */
namespace Calmeria.DataAccess
{
    using System;
    using System.Data;

    using SupportLibrary.Data;

    /// <summary>
    /// Summary description for RegistreringReader. 
    /// </summary>
    public class RegistreringReader : DataReaderWrapper
    {
        #region Private types

        /// <summary>
        /// Enum for datareader array
        /// </summary>
        private enum RegistreringReaderEnum 
        {
            /// <summary>
            /// Member order fixes the integer values used as indexArray slots, from sekvensnummer
            /// at 0 through stempling_begrunnelse at 37, 38 members in all. The same enum type is
            /// passed to the base constructor, so the getters and the base agree on these numbers
            /// only while they share this one definition. Adding, removing or reordering a member
            /// changes the slot of every member after it.
            /// </summary>
            sekvensnummer,
            ansatt_nr,
            /// <summary>
            /// The date (dato) and the time (tid) are separate columns, and both are read as
            /// DateTime by their getters.
            /// </summary>
            dato ,
            tid ,
            stemp_versjon ,
            flagg ,
            stempling_error_kode ,
            bpa_mode ,
            stempling_type ,
            bpa_ci ,
            bruker_id ,
            opprettet ,
            /// <summary>
            /// The stemp_ columns from here on are read through the same slot lookup as the earlier
            /// columns; only their conversion helpers differ.
            /// </summary>
            stemp_kode ,
            stemp_pfelt1 ,
            stemp_pfelt2 ,
            stemp_pfelt3 ,
            stemp_pfelt4 ,
            stemp_pfelt5 ,
            stemp_skift_nr ,
            stemp_del_nr ,
            stemp_del_antall ,
            stemp_antall ,
            stemp_vrak ,
            terminal ,
            stemp_fravaerskode ,
            stemp_ot_kode ,
            stemp_retur_dato ,
            stemp_retur_tid ,
            stemp_kjaernetid ,
            /// <summary>
            /// Several date-like columns follow (stemplet_dato, stemp_dato_regnes_som,
            /// stemp_dato_tid, dato_regnes_som), each with its own slot and its own property.
            /// </summary>
            stemplet_dato ,
            stemp_tid_regnes_som ,
            stemp_jobb_nr ,
            alarm_identifikasjon ,
            stemp_dato_regnes_som ,
            stemp_ksted_nr ,
            stemp_dato_tid ,
            dato_regnes_som ,
            /// <summary>
            /// Last member, value 37; a new column added after it gets 38 and leaves existing slots
            /// unchanged.
            /// </summary>
            stempling_begrunnelse ,
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor  
        /// </summary>
        /// <param name="reader">The reader</param>
        public RegistreringReader(IDataReader reader) : base(reader, typeof(RegistreringReaderEnum))
        {
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Sekvensnummer
        /// </summary>
        public Int64 Sekvensnummer
        {
            // Worked path: sekvensnummer is 0, so indexArray[0] gives the column position in the
            // reader. dataReader at that position yields the raw object, which
            // DataHelper.Null2LongMin turns into the Int64 returned here.
            get {return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistreringReaderEnum.sekvensnummer]]);}
        }
        /// <summary>
        /// AnsattNr
        /// </summary>
        public Int64 AnsattNr
        {
            get	{return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistreringReaderEnum.ansatt_nr]]);}
        }
        /// <summary>
        /// Dato
        /// </summary>
        public DateTime Dato
        {
            // DateTime columns go through Null2EmptyDateTime; what a database null becomes is
            // decided by DataHelper, so check it before comparing the result against a sentinel
            // date.
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.dato]]);}
        }
        /// <summary>
        /// Tid
        /// </summary>
        public DateTime Tid
        {
            // Reads the separate time column through the same DateTime conversion as Dato;
            // combining the two is left to the caller.
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.tid]]);}
        }
        /// <summary>
        /// StempVersjon
        /// </summary>
        public Int64 StempVersjon
        {
            get	{return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_versjon]]);}
        }
        /// <summary>
        /// Flagg
        /// </summary>
        public int Flagg
        {
            // Int columns such as this one go through Null2IntMin, so the property type must match
            // what that helper returns rather than the column's declared database type.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.flagg]]);}
        }
        /// <summary>
        /// StemplingErrorKode
        /// </summary>
        public int StemplingErrorKode
        {
            // Uses the same int conversion as Flagg; slot 6 of indexArray.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stempling_error_kode]]);}
        }
        /// <summary>
        /// BpaMode
        /// </summary>
        public string BpaMode
        {
            // String columns go through Null2EmptyString, so callers receive whatever that helper
            // yields for a null column.
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.bpa_mode]]);}
        }
        /// <summary>
        /// StemplingType
        /// </summary>
        public string StemplingType
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stempling_type]]);}
        }
        /// <summary>
        /// BpaCi
        /// </summary>
        public string BpaCi
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.bpa_ci]]);}
        }
        /// <summary>
        /// BrukerId
        /// </summary>
        public string BrukerId
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.bruker_id]]);}
        }
        /// <summary>
        /// Opprettet
        /// </summary>
        public DateTime Opprettet
        {
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.opprettet]]);}
        }
        /// <summary>
        /// StempKode
        /// </summary>
        public Int32 StempKode
        {
            // Declared Int32 but converted through the same Null2IntMin helper as the int
            // properties.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_kode]]);}
        }
        /// <summary>
        /// StempPfelt1
        /// </summary>
        public string StempPfelt1
        {
            // The five stemp_pfelt columns occupy consecutive slots 13 to 17 and share the string
            // conversion.
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_pfelt1]]);}
        }
        /// <summary>
        /// StempPfelt2
        /// </summary>
        public string StempPfelt2
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_pfelt2]]);}
        }
        /// <summary>
        /// StempPfelt3
        /// </summary>
        public string StempPfelt3
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_pfelt3]]);}
        }
        /// <summary>
        /// StempPfelt4
        /// </summary>
        public string StempPfelt4
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_pfelt4]]);}
        }
        /// <summary>
        /// StempPfelt5
        /// </summary>
        public string StempPfelt5
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_pfelt5]]);}
        }
        /// <summary>
        /// StempSkiftNr
        /// </summary>
        public Int32 StempSkiftNr
        {
            // Slot 18; read through the int conversion.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_skift_nr]]);}
        }
        /// <summary>
        /// StempDelNr
        /// </summary>
        public string StempDelNr
        {
            // Read as a string, unlike the numeric number-style properties such as StempSkiftNr
            // and StempJobbNr, so callers get text.
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_del_nr]]);}
        }
        /// <summary>
        /// StempDelAntall
        /// </summary>
        public double StempDelAntall
        {
            // Double columns (slots 20 to 22) go through Null2doubleMin; changing a property type
            // here also means choosing the matching helper.
            get	{return DataHelper.Null2doubleMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_del_antall]]);}
        }
        /// <summary>
        /// StempAntall
        /// </summary>
        public double StempAntall
        {
            get	{return DataHelper.Null2doubleMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_antall]]);}
        }
        /// <summary>
        /// StempVrak
        /// </summary>
        public double StempVrak
        {
            get	{return DataHelper.Null2doubleMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_vrak]]);}
        }
        /// <summary>
        /// Terminal
        /// </summary>
        public string Terminal
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.terminal]]);}
        }
        /// <summary>
        /// StemplingFravaerskode
        /// </summary>
        public int StempFravaerskode
        {
            // The property is named StempFravaerskode while its summary says
            // StemplingFravaerskode; callers bind to the property name.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_fravaerskode]]);}
        }
        /// <summary>
        /// StemplingOTKode
        /// </summary>
        public int StempOtKode
        {
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_ot_kode]]);}
        }
        /// <summary>
        /// Returdato
        /// </summary>
        public DateTime StempReturDato
        {
            // Return date and return time are separate columns (slots 26 and 27), read with the
            // same DateTime conversion.
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_retur_dato]]);}
        }
        /// <summary>
        /// Returtid
        /// </summary>
        public DateTime StempReturTid
        {
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_retur_tid]]);}
        }
        /// <summary>
        /// KjaerneTid
        /// </summary>
        public int KjaerneTid
        {
            // Exposed as an int through Null2IntMin, not as a DateTime like the other time
            // columns.
            get	{return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_kjaernetid]]);}
        }
        /// <summary>
        /// StempletDato
        /// </summary>
        public DateTime StempletDato
        {
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemplet_dato]]);}
        }
        /// <summary>
        /// StempTidRegnesSom
        /// </summary>
        public DateTime StempTidRegnesSom
        {
            // Slot 30, DateTime conversion; StempDatoRegnesSom at slot 33 is read the same way
            // from its own column.
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_tid_regnes_som]]);}
        }
        /// <summary>
        /// StempJobbNr
        /// </summary>
        public Int64 StempJobbNr
        {
            get	{return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_jobb_nr]]);}
        }
        /// <summary>
        /// AlarmIdentifikasjon
        /// </summary>
        public string AlarmIdentifikasjon
        {
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.alarm_identifikasjon]]);}
        }
        /// <summary>
        /// StempDatoRegnesSom
        /// </summary>
        public DateTime StempDatoRegnesSom
        {
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_dato_regnes_som]]);}
        }
        /// <summary>
        /// StempKstedNr
        /// </summary>
        public Int64 StempKstedNr
        {
            // Slot 34, read as a 64-bit value like Sekvensnummer and StempJobbNr.
            get	{return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_ksted_nr]]);}
        }
        /// <summary>
        /// StempDatoTid
        /// </summary>
        public DateTime StempDatoTid
        {
            // Slot 35; this combined date-time column is read independently of the separate date
            // and time columns above.
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.stemp_dato_tid]]);}
        }
        /// <summary>
        /// DatoRegnesSom
        /// </summary>
        public DateTime DatoRegnesSom
        {
            get	{return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistreringReaderEnum.dato_regnes_som]]);}
        }
        /// <summary>
        /// StemplingBegrunnelse
        /// </summary>
        public string StemplingBegrunnelse
        {
            // Uses the final enum slot, 37; any property added after this needs a matching new
            // enum member so its slot exists in indexArray.
            get	{return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringReaderEnum.stempling_begrunnelse]]);}
        }
        #endregion
    }
}
