/*
 * Carries one absence export row between components, serialized with protobuf-net through the
 * numbered ProtoMember properties. Most numeric and date fields start at MinValue sentinels rather
 * than zero, and IsRequired members are written even when they hold a default. The two
 * constructors fill it for either an hours/days result or a percentage result, and any field they
 * do not take keeps its initializer. Callers that want the exported hours to follow
 * ExportResultOption call SetResultInHoursBasedOnExportResultOption once, and it overwrites
 * ResultInHours in place. The read-only string and date properties, CopyDagligResultCargo and
 * RowSendingId are not part of the protobuf contract.
 */
namespace Calmeria.Cargo.Integration.Export
{
	using System;
	using System.Collections.Generic;
    using ProtoBuf;
    using SupportLibrary.Exceptions;
	using SupportLibrary.Data;
	using SupportLibrary.SupportLib;

    [ProtoContract]
    [Serializable]
    public class AbsenceExportCargo : IExportCargo
    {
        private long _positionId;
        private ExportResultIn _exportResultOption;
        private long _transactionId;
        private string _employeeWageNumber = string.Empty;
        private int _firmId = int.MinValue;
        private int _departmentId = int.MinValue;
        private string _departmentAlfaId = string.Empty;
        /// <summary>
        /// Both dates start at the value returned by PublicConstants.DATETIME_MINVALUE_FOR_WINTID,
        /// not at default(DateTime), until a constructor or setter replaces them.
        /// </summary>
        private DateTime _startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _lonnart = string.Empty;
        private int _categoryType = int.MinValue;
        private double _resultInHours = double.MinValue;
        private double _resultInDays = double.MinValue;
        private int _calendarDays = int.MinValue;
        private double _percentage = double.MinValue;
        private int _jobCategoryId = int.MinValue;
        private long _employeePersonNumber = long.MinValue;
        private int _fravaerskode = int.MinValue;
        /// <summary>
        /// Starts as an empty Dictionary so GetFritekst works on a fresh instance; neither
        /// CopyDagligResultCargo nor the ApiExportAbsenceRecord round trip carries its entries.
        /// </summary>
        private IDictionary<string, string> _fritekstListe = new Dictionary<string, string>();
        private long _externalEmployeeId = long.MinValue;
        /// <summary>
        /// Leaves every field at its initializer value, so properties are meant to be set one by
        /// one afterwards.
        /// </summary>
        public AbsenceExportCargo()
        {
        }

        /// <summary>
        /// Builds a cargo with an hours/days result; Percentage, CalendarDays, TransactionId and
        /// MSchema stay at their defaults, so callers that need them set the properties afterwards,
        /// as ApiExportAbsenceRecord.GetExportCargo does.
        /// </summary>
        public AbsenceExportCargo(
            string externalPositionId, 
            string correlationId,
            long positionId, 
            string employeeWageNumber, 
            int firmId, 
            int departmentId, 
            string departmentAlfaId, 
            DateTime startDate, 
            DateTime endDate, 
            string lonnart, 
            int categoryType, 
            double resultInHours, 
            double resultInDays, 
            int jobCategoryId, 
            long employeePersonNumber, 
            ExportResultIn exportResultOption, 
            long externalEmployeeId, 
            int fravaerskode, 
            DateTime? dateOfBirth)
        {
            this.ExternalPositionId = externalPositionId;
            this._positionId = positionId;
            this._employeeWageNumber = employeeWageNumber;
            this._firmId = firmId;
            this._departmentId = departmentId;
            this._departmentAlfaId = departmentAlfaId;
            this._startDate = startDate;
            this._endDate = endDate;
            this._lonnart = lonnart;
            this._categoryType = categoryType;
            this._resultInHours = resultInHours;
            this._resultInDays = resultInDays;
            this._jobCategoryId = jobCategoryId;
            this._employeePersonNumber = employeePersonNumber;
            this._exportResultOption = exportResultOption;
            this._externalEmployeeId = externalEmployeeId;
            this.Fravaerskode = fravaerskode;
            this.EmployeeDateOfBirth = dateOfBirth;
            this.CorrelationId = correlationId;
        }

        /// <summary>
        /// Builds a cargo with a percentage result instead; CategoryType, ResultInHours,
        /// ResultInDays, CalendarDays and Fravaerskode keep their MinValue sentinels, and with
        /// CategoryType at int.MinValue the default branch of
        /// ResultInHoursBasedOnExportResultOption stays on hours.
        /// </summary>
        public AbsenceExportCargo(
            string externalPositionId, 
            string correlationId,
            long positionId, 
            string employeeWageNumber, 
            int firmId, 
            int departmentId, 
            string departmentAlfaId, 
            DateTime startDate, 
            DateTime endDate, 
            string lonnart, 
            double percentage, 
            int jobCategoryId, 
            long employeePersonNumber, 
            ExportResultIn exportResultOption, 
            long externalEmployeeId, 
            DateTime? dateOfBirth)
        {
            this.ExternalPositionId = externalPositionId;
            this._positionId = positionId;
            this._employeeWageNumber = employeeWageNumber;
            this._firmId = firmId;
            this._departmentId = departmentId;
            this._departmentAlfaId = departmentAlfaId;
            this._startDate = startDate;
            this._endDate = endDate;
            this._lonnart = lonnart;
            this._percentage = percentage;
            this._jobCategoryId = jobCategoryId;
            this._employeePersonNumber = employeePersonNumber;
            this._externalEmployeeId = externalEmployeeId;
            this._exportResultOption = exportResultOption;
            this.EmployeeDateOfBirth = dateOfBirth;
            this.CorrelationId = correlationId;
        }

        [ProtoMember(1)]
        public long PositionId
        {
            get
            {
                return this._positionId;
            }

            set
            {
                this._positionId = value;
            }
        }

        /// <summary>
        /// Not serialized; derived from PositionId on each read, e.g. 42 gives "42".
        /// </summary>
        public string PositionIdString
        {
            get { return this._positionId.ToString(); }
        }

        [ProtoMember(2)]
        public string EmployeeWageNumber
        {
            get
            {
                return this._employeeWageNumber;
            }

            set
            {
                this._employeeWageNumber = value;
            }
        }

        /// <summary>
        /// IsRequired makes protobuf-net write the value even when it equals the type default, so
        /// int.MinValue sentinels and real zeros both reach the receiver.
        /// </summary>
        [ProtoMember(3, IsRequired = true)]
        public int FirmId
        {
            get
            {
                return this._firmId;
            }

            set
            {
                this._firmId = value;
            }
        }

        [ProtoMember(4, IsRequired = true)]
        public int DepartmentId
        {
            get
            {
                return this._departmentId;
            }

            set
            {
                this._departmentId = value;
            }
        }

        [ProtoMember(5)]
        public string DepartmentAlfaId
        {
            get
            {
                return this._departmentAlfaId;
            }

            set
            {
                this._departmentAlfaId = value;
            }
        }

        [ProtoMember(6)]
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }

            set
            {
                this._startDate = value;
            }
        }

        [ProtoMember(7)]
        public DateTime EndDate
        {
            get
            {
                return this._endDate;
            }

            set
            {
                this._endDate = value;
            }
        }

        [ProtoMember(8)]
        public string Lonnart
        {
            get
            {
                return this._lonnart;
            }

            set
            {
                this._lonnart = value;
            }
        }

        /// <summary>
        /// Read by the default branch of ResultInHoursBasedOnExportResultOption: any value other
        /// than 0 or int.MinValue makes it report days instead of hours.
        /// </summary>
        [ProtoMember(9, IsRequired = true)]
        public int CategoryType
        {
            get
            {
                return this._categoryType;
            }

            set
            {
                this._categoryType = value;
            }
        }

        [ProtoMember(10, IsRequired = true)]
        public double ResultInHours
        {
            get
            {
                return this._resultInHours;
            }

            set
            {
                this._resultInHours = value;
            }
        }

        [ProtoMember(11, IsRequired = true)]
        public double ResultInDays
        {
            get
            {
                return this._resultInDays;
            }

            set
            {
                this._resultInDays = value;
            }
        }

        [ProtoMember(12, IsRequired = true)]
        public int CalendarDays
        {
            get
            {
                return this._calendarDays;
            }

            set
            {
                this._calendarDays = value;
            }
        }

        [ProtoMember(13, IsRequired = true)] 
        public double Percentage
        {
            get
            {
                return this._percentage;
            }
            set
            {
                _percentage = value;
            }
        }

        /// <summary>
        /// These display helpers are not serialized, and ToString without a format uses the current
        /// culture, so the text depends on the machine's regional settings.
        /// </summary>
        public string StartDatestr
        {
            get { return this.StartDate.ToString(); }
        }

        /// <summary>
        /// Alias of StartDate, just as DateString is an alias of StartDatestr.
        /// </summary>
        public DateTime Date
        {
            get { return this.StartDate; }
        }

        public string DateString
        {
            get { return this.StartDatestr; }
        }

        public string EndDatestr
        {
            get { return this.EndDate.ToString(); }
        }

        [ProtoMember(16, IsRequired = true)]
        public int JobCategoryId
        {
            get
            {
                return this._jobCategoryId;
            }

            set
            {
                this._jobCategoryId = value;
            }
        }

        [ProtoMember(17, IsRequired = true)]
        public long EmployeePersonNumber
        {
            get
            {
                return this._employeePersonNumber;
            }

            set
            {
                this._employeePersonNumber = value;
            }
        }

        [ProtoMember(18)]
        public ExportResultIn ExportResultOption
        {
            get
            {
                return this._exportResultOption;
            }

            set
            {
                this._exportResultOption = value;
            }
        }

        [ProtoMember(19)]
        public IDictionary<string, string> FritekstListe
        {
            get
            {
                return this._fritekstListe;
            }

            set
            {
                this._fritekstListe = value;
            }
        }

        /// <summary>
        /// Returns a new instance on every read, built through the hours/days constructor;
        /// CalendarDays, Percentage, TransactionId, MSchema, RowSendingId and the FritekstListe
        /// entries are not copied and come back as field defaults.
        /// </summary>
        public AbsenceExportCargo CopyDagligResultCargo
        {
            get
            {
                return new AbsenceExportCargo(this.ExternalPositionId, this.CorrelationId, this._positionId, this._employeeWageNumber, this._firmId, this._departmentId, this._departmentAlfaId, this._startDate, this._endDate, this._lonnart, this._categoryType, this._resultInHours, this._resultInDays, this._jobCategoryId, this._employeePersonNumber, this._exportResultOption, this._externalEmployeeId, this.Fravaerskode, this.EmployeeDateOfBirth);
            }
        }

        /// <summary>
        /// Overwrites ResultInHours with the option-dependent value, so the original hours are lost
        /// once a Days or LeaveResultEmpty pass has run on this instance.
        /// </summary>
        public void SetResultInHoursBasedOnExportResultOption(bool allDayAbsence = false)
        {
            this._resultInHours = this.ResultInHoursBasedOnExportResultOption(allDayAbsence);
        }

        /// <summary>
        /// Chooses the exported figure from ExportResultOption. With hours 7.5 and days 1, Days
        /// gives 1, LeaveResultEmpty gives double.MinValue, Hours and
        /// ExportHoursEmptyIf100PercentAbsence keep 7.5, and any other option gives 1 when
        /// CategoryType is nonzero and 7.5 when it is 0 or int.MinValue.
        /// </summary>
        private double ResultInHoursBasedOnExportResultOption(bool allDayAbsence = false)
        {
            double fravaerstimerDennedag = this._resultInHours;
            switch (this._exportResultOption)
            {
                case ExportResultIn.Days:
                    fravaerstimerDennedag = this._resultInDays;
                    break;
                case ExportResultIn.LeaveResultEmpty:
                    // double.MinValue is the same sentinel the field starts with, so the result
                    // reads as empty rather than zero.
                    fravaerstimerDennedag = double.MinValue;
                    break;
                case ExportResultIn.Hours:
                    break;
                case ExportResultIn.ExportHoursEmptyIf100PercentAbsence:
                    break;
                /* The other option is ExportResultIn.DependingOnCategoryType 
                    *  and for that we have to check the categorytype instead to determine what to return 
                    * */
                default:
                    if (this.CategoryType != int.MinValue && this.CategoryType != 0)
                    {
                        fravaerstimerDennedag = this._resultInDays;
                    }
                    break;
            }

            return fravaerstimerDennedag;
        }

        /// <summary>
        /// Unlike most numeric fields here, TransactionId starts at 0 rather than a MinValue
        /// sentinel.
        /// </summary>
        [ProtoMember(20)]
        public long TransactionId
        {
            get
            {
                return this._transactionId;
            }

            set
            {
                this._transactionId = value;
            }
        }

        [ProtoMember(21, IsRequired = true)]
        public int Fravaerskode
        {
            get
            {
                return this._fravaerskode;
            }

            set
            {
                this._fravaerskode = value;
            }
        }

        [ProtoMember(22, IsRequired = true)]
        public long ExternalEmployeeId
        {
            get
            {
                return this._externalEmployeeId;
            }

            set
            {
                this._externalEmployeeId = value;
            }
        }

        /// <summary>
        /// Returns an empty string when the key is absent, so callers need no separate check; with
        /// the default Dictionary a null id throws ArgumentNullException.
        /// </summary>
        public string GetFritekst(string id)
        {
            string fritekst = string.Empty;
            if (FritekstListe.ContainsKey(id))
            {
                fritekst = FritekstListe[id];
            }
            return fritekst;
        }

        [ProtoMember(23)]
        public int MSchema { get; set; }

        [ProtoMember(24)]
        public DateTime? EmployeeDateOfBirth { get; set; }

        [ProtoMember(25)]
        public string ExternalPositionId { get; set; }

        [ProtoMember(26)]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Computed from CorrelationId by ExportCargoHelper on every read and not serialized.
        /// </summary>
        public string CorrelationIdDisplayValue => ExportCargoHelper.GetCorrelationIdDisplayValue(CorrelationId);

        /// <summary>
        /// Not a ProtoMember, so it is dropped in protobuf transfer;
        /// ApiExportAbsenceRecord.GetExportCargo fills it from the stored row.
        /// </summary>
        public int? RowSendingId { get; set; }
    }

}
