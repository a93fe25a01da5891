/*
 * Reads rows of employee, job, category, date and daily-result data from an IDataReader through
 * DataReaderWrapper, which is given the private enum's type. Unlike the other readers, each getter
 * gets its indexArray position by calling GetHashCode on the enum member rather than casting it to
 * int. It then converts the current row's value with a DataHelper method chosen by the property's
 * type.
 */
using SupportLibrary.Data;
using System;
using System.Data;
namespace Calmeria.DataAccess.Rapportering
{
    public class EmployeeAbsenceNormalWorkHourReader : DataReaderWrapper
    {
        #region Public Properties
        public long AnsattNr
        {
            // For an enum with the default int underlying type, GetHashCode returns the underlying
            // value, so AnsattNr reads indexArray[0], the same as an (int) cast would give.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.AnsattNr.GetHashCode()]]); }
        }
        public long JobbNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.JobbNr.GetHashCode()]]); }
        }
        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.KategoriNr.GetHashCode()]]); }
        }
        public int OppdaterNormaltId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.OppdaterNormaltId.GetHashCode()]]); }
        }
        public double DagligresultatResultat
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.DagligresultatResultat.GetHashCode()]]); }
        }
        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.Dato.GetHashCode()]]); }
        }
        public int Trekk
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[EmployeeAbsenceNormalWorkHourEnum.Trekk.GetHashCode()]]); }
        }
        #endregion Public Properties
        #region Constructors
        public EmployeeAbsenceNormalWorkHourReader(IDataReader reader)
            : base(reader, typeof(EmployeeAbsenceNormalWorkHourEnum))
        {
        }
        #endregion Constructors
        /// <summary>
        /// Numbered from 0 in declaration order, so Dato is 5 and Trekk is 6. Any reordering shifts
        /// every GetHashCode-based lookup above.
        /// </summary>
        private enum EmployeeAbsenceNormalWorkHourEnum
        {
            AnsattNr,
            JobbNr,
            KategoriNr,
            OppdaterNormaltId,
            DagligresultatResultat,
            Dato,
            Trekk
        }
    }
}
