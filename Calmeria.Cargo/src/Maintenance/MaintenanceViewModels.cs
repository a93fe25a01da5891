/*
 * View models and helpers for maintaining a day: the day's registrations by kind, extra
 * registrations, job progress and result corrections, plus a validation exception.
 * ExtraRegistration converts between the screen form and TilleggCargo, where the single JobbNr
 * field carries three meanings. It is 0 when MusterChecked, a positive job number, or a cost
 * center number with its sign flipped. GetExtraCargosFromRegistration splits one screen entry into
 * one cargo per chosen target, and ExtraRegistrationFromCargo maps one cargo back. The
 * registration view models share base fields and classify themselves from Regtype.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Language;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;

namespace Calmeria.Cargo.Maintenance
{
    public class AllDayAbsence
    {
        public int Code { get; set; }

        public string Name { get; set; }

        public AllDayAbsence() { }

        public AllDayAbsence(int code, string name)
        {
            Code = code;
            Name = name;
        }
    }

    public class ChangeDayViewModel
    {
        public DateTime Date { get; set; }

        public AllDayAbsence AllDayAbsence { get; set; }

        /// <summary>
        /// Items may be any of the BaseRegistrationViewModel subclasses defined below.
        /// </summary>
        public List<BaseRegistrationViewModel> VisDag { get; set; }

        public List<ExtraRegistration> ExtraRegistrations { get; set; }

        public bool OriginallyHadExtraRegistrations { get; set; }

        public bool DivideOvertimeAllowed { get; set; }

        public string BeregningSchemaWarning { get; set; }

        public SchemeData Schemes { get; set; }

        // Used for displaying specific time for Attendance first - last registration
        public DateTime NormalWorkHoursStart { get; set; }


        public DateTime NormalWorkHoursEnd { get; set; }
    }

    /// <summary>
    /// Screen form of one extra registration; JobNr and CostCenterNr are kept as strings and parsed
    /// on demand by JobNrValue and CostCenterValue.
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class ExtraRegistration
    {
        public double Amount { get; set; }

        public string AmountOfTime { get; set; }

        public DateTime Date { get; set; }

        public string Name { get; set; }

        public string ExtraTypeId { get; set; }

        public bool MusterChecked { get; set; }

        public string JobName { get; set; }

        public string JobNr { get; set; }

        public long? JobNrValue
        {
            get
            {
                // An empty, zero or negative job number means no job and gives null, and a
                // non-numeric JobNr makes long.Parse throw a FormatException; for example "42"
                // gives 42 and "0" gives null.
                if (string.IsNullOrEmpty(JobNr) || long.Parse(JobNr) <= 0) return null;

                return long.Parse(JobNr);
            }
        }

        public string CostCenterName { get; set; }

        public string CostCenterNr { get; set; }

        public long? CostCenterValue
        {
            get
            {
                // The cost center number is returned negated so it fits the same JobbNr field as
                // jobs; for example "25" gives -25, while "" or "0" give null.
                if (string.IsNullOrEmpty(CostCenterNr) || long.Parse(CostCenterNr) == 0) return null;

                return (long.Parse(CostCenterNr))*-1;
            }
        }

        public DateTime? FromTime { get; set; }

        public DateTime? ToTime { get; set; }

        public string Comment { get; set; }

        public int? ChangingIndex { get; set; }

        public int CategoryNr { get; set; }

        public bool IsTravel { get; set; }

        public VisningsModusEnum ViewMode { get; set; }

        public int? CountryCodeId { get; set; }

        /// <summary>
        /// Builds one TilleggCargo per selected target: JobbNr 0 when MusterChecked, the job
        /// number, and the negated cost center number. With MusterChecked true, JobNr "42" and
        /// CostCenterNr "7", the result has JobbNr 0, 42 and -7; with nothing selected the list is
        /// empty.
        /// </summary>
        public List<TilleggCargo> GetExtraCargosFromRegistration(long positionId, string userId)
        {
            // FromTime and ToTime must both have values, because reading Value on an empty
            // nullable throws InvalidOperationException.
            var tilleggCargos = new List<TilleggCargo>();

            // Make extra registration. If filled in
            var tilleggCargo = new TilleggCargo
            {
                AnsattNr = positionId,
                BrukerId = userId,
                Antall = Amount,
                DelNr = ExtraTypeId,
                Dato = Date,
                FraDato = FromTime.Value,
                TilDato = ToTime.Value,
                RegistrertDato = DateTime.Now,
                CountryCodeId = CountryCodeId,
                Generelt = Comment,
                Merk = 1
            };

            // The base cargo itself is only returned in the MusterChecked case; otherwise it
            // serves only as the template for the entries below.
            if (MusterChecked)
            {
                tilleggCargo.JobbNr = 0;

                tilleggCargos.Add(tilleggCargo);
            }

            if (JobNrValue.HasValue)
            {
                // Each further entry starts from DeepCopy of the base cargo and then receives its
                // own JobbNr, so it shares every other field value with the base.
                var tilleggCargoJob = tilleggCargo.DeepCopy();
                tilleggCargoJob.JobbNr = JobNrValue.Value;

                tilleggCargos.Add(tilleggCargoJob);
            }

            if (CostCenterValue.HasValue)
            {
                var tilleggCargoCostCenter = tilleggCargo.DeepCopy();
                tilleggCargoCostCenter.JobbNr = CostCenterValue.Value;

                tilleggCargos.Add(tilleggCargoCostCenter);
            }

            return tilleggCargos;
        }

        /// <summary>
        /// Maps one TilleggCargo back to the screen form by decoding JobbNr: 0 sets MusterChecked,
        /// a positive value becomes JobNr, and a negative value becomes CostCenterNr. For example
        /// JobbNr -7 gives CostCenterNr "7", JobNr null and MusterChecked false.
        /// </summary>
        public static ExtraRegistration ExtraRegistrationFromCargo(TilleggCargo extraReg, DelerCargo extra, string amountOfTime, string costCenterName, string jobName)
        {
            var costCenterNr = CostCenterNrFromCargo(extraReg);
            // A from date whose date part equals PublicConstants.DATETIME_MINVALUE_FOR_WINTID() is
            // read as unset and becomes null; the same test applies to TilDato below.
            var dFromTime = extraReg.FraDato.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? (DateTime?)extraReg.FraDato : null;
            // Invariant culture gives a plain digit string that JobNrValue can parse back.
            var dJobNr = extraReg.JobbNr > 0 ? extraReg.JobbNr.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
            var dToTime = extraReg.TilDato.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? (DateTime?)extraReg.TilDato : null;

            var item = new ExtraRegistration
            {
                Amount = extraReg.Antall,
                AmountOfTime = amountOfTime,
                CategoryNr = extra.DelTildeltKategori,
                Comment = extraReg.Generelt,
                CostCenterName = costCenterName,
                CostCenterNr = costCenterNr,
                CountryCodeId = extraReg.CountryCodeId,
                Date = extraReg.Dato,
                ExtraTypeId = extraReg.DelNr,
                FromTime = dFromTime,
                IsTravel = extra.TypeReisetid,
                MusterChecked = extraReg.JobbNr == 0,
                JobNr = dJobNr,
                JobName = jobName,
                Name = extra.DelNavn,
                ToTime = dToTime,
                ViewMode = (VisningsModusEnum)extra.Category.KategoriDager
            };

            return item;
        }

        public static string CostCenterNrFromCargo(TilleggCargo extraReg)
        {
            // Zero or positive JobbNr values are the MusterChecked or job cases and give null; a
            // negative value is negated, so -7 becomes "7".
            if (extraReg.JobbNr >= 0) return null;

            return ((-1L) * extraReg.JobbNr).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Serializable ValidationException subtype. Runtime serialization rebuilds it through the
    /// protected constructor taking SerializationInfo and StreamingContext. The other constructors
    /// forward to the matching base constructors.
    /// </summary>
    [Serializable]
    public class NoActivePositionException : ValidationException
    {
        protected NoActivePositionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public NoActivePositionException()
        {
        }

        public NoActivePositionException(Exception inner) : base(inner)
        {
        }

        public NoActivePositionException(string message) : base(message)
        {
        }

        public NoActivePositionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    // ReSharper disable once InconsistentNaming
    public class RegistrationJob
    {
        public string JobNr { get; set; }

        public double ItemsSucceeded { get; set; }

        public double ItemsFailed { get; set; }

        public string Pfield1 { get; set; }

        public string Pfield2 { get; set; }

        public string Pfield3 { get; set; }

        public string Pfield4 { get; set; }

        public string Pfield5 { get; set; }

        public string JobName { get; set; }

        public double Planned { get; set; }

        public JobbStatusEnum JobStatus { get; set; }

        public string RegistrationType { get; set; }

        public RegistrationJob() { }

        /// <summary>
        /// Copies only the job number, name, counts, plan and registration type; Pfield1 to Pfield5
        /// and JobStatus keep their defaults. JobNr is converted with ToString() in the current
        /// culture.
        /// </summary>
        public RegistrationJob(JobRegistrationJobCargo jobRegCargo)
        {
            JobNr = jobRegCargo.JobNr.ToString();
            JobName = jobRegCargo.JobName;
            ItemsSucceeded = jobRegCargo.ItemsSucceeded;
            ItemsFailed = jobRegCargo.ItemsFailed;
            Planned = jobRegCargo.Planned;
            RegistrationType = jobRegCargo.RegistrationType;
        }
    }

    /// <summary>
    /// Shared fields of every registration row; the three Is...Registration properties are
    /// recomputed from Regtype on each read through the RegistreringCargo checks, so changing
    /// Regtype changes them at once.
    /// </summary>
    public abstract class BaseRegistrationViewModel
    {
        public bool Corrected { get; set; }

        public long SequenceNr { get; set; }

        public int Flag { get; set; }

        public DateTime DateTime { get; set; }

        public string Regtype { get; set; }

        public string Description { get; set; }

        public bool IsInTypeOfRegistration => RegistreringCargo.CheckIsInTypeOfRegistration(Regtype);

        public bool IsOutTypeOfRegistration => RegistreringCargo.CheckIsOutTypeOfRegistration(Regtype);

        public bool IsOvertimeRegistration => RegistreringCargo.CheckIsOvertimeRegistration(Regtype);
    }

    public class InOutRegistrationViewModel : BaseRegistrationViewModel
    {
        public bool ForgottenOut { get; set; }

        public bool IsAttendanceOvertime { get; set; }

        public InOutRegistrationViewModel() { }

        public InOutRegistrationViewModel(long sequencenr, int flag, DateTime dateTime, string regtype,
            string description)
        {
            SequenceNr = sequencenr;
            Flag = flag;
            DateTime = dateTime;
            Regtype = regtype;
            Description = description;
            // A row built by this constructor starts with both IsAttendanceOvertime and
            // ForgottenOut false until they are set.
            IsAttendanceOvertime = false;
        }
    }

    public class AbsenceRegistrationViewModel : BaseRegistrationViewModel
    {
        public int Nr { get; set; }

        public string Comment { get; set; }

        public AbsenceRegistrationViewModel() { }

        /// <summary>
        /// Nr and Comment are not set by this constructor and stay 0 and null.
        /// </summary>
        public AbsenceRegistrationViewModel(long sequencenr, int flag, DateTime dateTime, string regtype,
            string description)
        {
            SequenceNr = sequencenr;
            Flag = flag;
            DateTime = dateTime;
            Regtype = regtype;
            Description = description;
        }
    }

    public class OvertimeRegistrationViewModel : BaseRegistrationViewModel
    {
        public int Nr { get; set; }

        public string Comment { get; set; }

        public bool IsAttendanceOvertime { get; set; }

        public OvertimeRegistrationViewModel() { }

        /// <summary>
        /// IsAttendanceOvertime is not a constructor parameter here and stays false.
        /// </summary>
        public OvertimeRegistrationViewModel(long sequencenr, int flag, DateTime dateTime, string regtype,
            string description, int nr, string comment)
        {
            SequenceNr = sequencenr;
            Flag = flag;
            DateTime = dateTime;
            Regtype = regtype;
            Description = description;
            Nr = nr;
            Comment = comment;
        }
    }

    public class JobRegistrationViewModel : BaseRegistrationViewModel
    {
        public string Nr { get; set; }

        public double? Wrecked { get; set; }

        public double? Quantity { get; set; }

        public int? JobStatus { get; set; }

        /// <summary>
        /// True only when Nr converts to long.MinValue, that is the string "-9223372036854775808".
        /// A null Nr converts to 0 and gives false, and a non-numeric Nr makes Convert.ToInt64
        /// throw a FormatException.
        /// </summary>
        public bool HasMultipleJobsSupport => Convert.ToInt64(Nr) == long.MinValue;

        public List<RegistrationJob> RegistrationJobs { get; set; }

        public JobRegistrationViewModel() { }

        /// <summary>
        /// Wrecked, Quantity, JobStatus and RegistrationJobs are left null by this constructor.
        /// </summary>
        public JobRegistrationViewModel(long sequencenr, int flag, DateTime dateTime, string regtype, string description)
        {
            SequenceNr = sequencenr;
            Flag = flag;
            DateTime = dateTime;
            Regtype = regtype;
            Description = description;
        }
    }

    public class CostCenterRegistrationViewModel : BaseRegistrationViewModel
    {
        public string Nr { get; set; }

        public CostCenterRegistrationViewModel() { }

        public CostCenterRegistrationViewModel(long sequencenr, int flag, DateTime dateTime, string regtype,
            string description)
        {
            SequenceNr = sequencenr;
            Flag = flag;
            DateTime = dateTime;
            Regtype = regtype;
            Description = description;
        }
    }

    public class ResultCorrectionsInitialDataModel
    {
        public List<ResultCorrectionsCategoryModel> Categories { get; set; }

        public bool CanSelectJob { get; set; }

        public bool CanSelectCostCentre { get; set; }

        public List<KeyValuePair<string, string>> CostCentres { get; set; }

        public string EmployeeName { get; set; }

        public bool HasProductionLicence { get; set; }
    }

    public class ResultCorrectionsCategoryModel
    {
        public int Nr { get; set; }

        public string Name { get; set; }

        public VisningsModusEnum DisplayMode { get; set; }

        public bool CanUpdateTotalHours { get; set; }

        public bool CanUpdateTotalOvertime { get; set; }
    }

    /// <summary>
    /// Correction rows and preview rows both carry Type, ResultType, CategoryId, Category and
    /// DisplayMode.
    /// </summary>
    public class ResultCorrectionsDataModel
    {
        public List<ResultCorrectionsCorrectionData> CorrectionData { get; set; }

        public List<ResultCorrectionsPreviewData> PreviewData { get; set; }
    }

    public class ResultCorrectionsCorrectionData
    {
        public string Type { get; set; }

        public MaintenanceAdvancedDayResultType ResultType { get; set; }

        public int CategoryId { get; set; }

        public string Category { get; set; }

        public string JobNr { get; set; }

        public string CostCentreId { get; set; }

        public string EditReason { get; set; }

        public string Value { get; set; }

        public VisningsModusEnum DisplayMode { get; set; }

        public Resultat.ResultsCorrection.CorrectionTypeNrEnum CorrectionTypeNr { get; set; }
    }

    /// <summary>
    /// Hour amounts are carried as strings, while day amounts are doubles.
    /// </summary>
    public class ResultCorrectionsPreviewData
    {
        public string Type { get; set; }

        public MaintenanceAdvancedDayResultType ResultType { get; set; }

        public int CategoryId { get; set; }

        public string Category { get; set; }

        public string IncomingHours { get; set; }

        public double IncomingDays { get; set; }

        public string TodaysTotal { get; set; }

        public string Correction { get; set; }

        public string OutgoingHours { get; set; }

        public double OutgoingDays { get; set; }

        public VisningsModusEnum DisplayMode { get; set; }
    }

    /// <summary>
    /// Input for saving one correction; CategoryId can differ from InitialCategoryId, and Hours and
    /// Days arrive as strings.
    /// </summary>
    public class ResultCorrectionsSaveModel
    {
        public int CategoryId { get; set; }

        public int InitialCategoryId { get; set; }

        public string Hours { get; set; }

        public string Days { get; set; }

        public bool UpdateTotalHours { get; set; }

        public bool UpdateTotalOvertime { get; set; }

        public bool AttachToAttendance { get; set; }

        public bool AttachToJob { get; set; }
        
        public string JobNr { get; set; }

        public bool AttachToCostCentre { get; set; }

        public string CostCentreId { get; set; }

        public string EditReason { get; set; }

        public bool IsDeleted { get; set; }

        public VisningsModusEnum DisplayMode { get; set; }

        public Resultat.ResultsCorrection.CorrectionTypeNrEnum CorrectionTypeNr { get; set; }
    }

    /// <summary>
    /// Either scheme number may be null, and each scheme has its own Corrected flag.
    /// </summary>
    public class SchemeData
    {
        public int? ProductionSchemeNr { get; set; }

        public int? AttendanceSchemeNr { get; set; }

        public bool MSchemeCorrected { get; set; }

        public bool PSchemeCorrected { get; set; }
    }
}
