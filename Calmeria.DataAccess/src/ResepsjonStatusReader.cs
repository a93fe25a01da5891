/*
 * Exposes one row of the employee status queries in ResepsjonSqlDB as twenty typed properties over
 * an IDataReader. Each property looks up its column through indexArray at its enum member's value.
 * Database nulls are converted with DataHelper: Min variants for numbers, empty variants for
 * strings and dates. ResepsjonSqlDB makes one wrapper per row and copies every property into a
 * ResepsjonStatusCargo.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class ResepsjonStatusReader : DataReaderWrapper
    {
        public ResepsjonStatusReader(IDataReader reader) : base(reader, typeof(ResepsjonStatusReaderEnum))
        {
        }

        public int EmployeeId => DataHelper.Null2IntMin(dataReader[indexArray[(int)ResepsjonStatusReaderEnum.employee_id]]);

        /// <summary>
        /// AnsattNr and ExternalEmployeeId are read as long, while EmployeeId is an int.
        /// </summary>
        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.ansatt_nr]]);

        public long ExternalEmployeeId => DataHelper.Null2LongMin(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.external_employee_id]]);

        public string Description => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.description]]);

        public string StempType => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.status_stemp_type]]);

        public int StempKode => DataHelper.Null2IntMin(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.status_stemp_kode]]);

        /// <summary>
        /// Both status dates and the four absence and deviation dates use Null2EmptyDateTime, which
        /// covers the rows where the left joins found nothing.
        /// </summary>
        public DateTime ReturDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.status_stemp_retur_dato]]);

        public DateTime DatoTid => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.status_stemp_datotid]]);

        public int FravaerskodeID => DataHelper.Null2IntMin(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.fravaerskode_nr]]);

        public DateTime PlanlagtFraDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.planlagt_fravaer_fra_dato]]);

        public DateTime PlanlagtTilDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.planlagt_fravaer_til_dato]]);

        public DateTime AvvikFraDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.avvik_fradato]]);

        public DateTime AvvikTilDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.avvik_tildato]]);

        public int AvvikNr => DataHelper.Null2IntMin(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.avviks_nr]]);

        public string Fornavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.ansatt_fornavn]]);

        public string EtterNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.ansatt_etternavn]]);

        /// <summary>
        /// ListAnsattStatus selects the terminal columns as NULL literals, so in its rows these two
        /// always pass a null to Null2EmptyString.
        /// </summary>
        public string TerminalAdresse => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.terminal]]);

        public string TerminalPlassering => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.terminal_plassering]]);

        public int AvdelingNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ResepsjonStatusReaderEnum.avdeling_nr]]);

        public string Email => DataHelper.Null2EmptyString(dataReader[indexArray[(int) ResepsjonStatusReaderEnum.epostadresse]]);

        /// <summary>
        /// Member names and order match the column list of each SELECT in ResepsjonSqlDB. Member
        /// values pick the indexArray slot, so a new column needs a member here, a property above
        /// and an entry in every query read by this class.
        /// </summary>
        private enum ResepsjonStatusReaderEnum
        {
            external_employee_id,
            employee_id,
            ansatt_nr,
            description,
            status_stemp_type,
            status_stemp_kode,
            status_stemp_retur_dato,
            status_stemp_datotid,
            fravaerskode_nr,
            planlagt_fravaer_fra_dato,
            planlagt_fravaer_til_dato,
            avviks_nr,
            avvik_fradato,
            avvik_tildato,
            ansatt_fornavn,
            ansatt_etternavn,
            terminal,
            terminal_plassering,
            avdeling_nr,
            epostadresse
        }
    }
}
