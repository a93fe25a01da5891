/*
 * Flattens an absence code, its optional category and its optional follow-on code for the next day
 * into one object whose properties feed the audit log. The static factory reads an
 * AssembleCodeCargo. It turns integer flags into booleans or a small code number and formats the
 * time limit as text. GetAuditData then draws on these properties, and none of them is listed as
 * excluded. Equality looks only at the code's id and name.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Grunndata
{
    public sealed class AbsenceCodeCargoAuditable : IAuditable, IEquatable<AbsenceCodeCargoAuditable>
    {
        public int AbsenceCodeId { get; set; }

        public string AbsenceCodeName { get; set; }
            
        public int TessCode { get; set; }

        public string AbsenceColor { get; set; }
            
        public string? CategoryShortName { get; set; }
        
        public int? CountsIn { get; set; }
        
        public bool AbsenceReasonMandatory { get; set; }

        public bool UpdateNormalHours { get; set; }

        public int UpdateFlexitimeType { get; set; }

        public bool UpdateExtra { get; set; }

        public bool UseSubstituteExtra { get; set; }

        public bool UpdateOvertime { get; set; }

        public bool UpdateProduction { get; set; }

        public string MaxAllowedTimeAbsence { get; set; }

        public bool OnlyAlldayAbsenceInPlannedAbsence { get; set; }

        public bool OnlyAllowAbsenceOnCurrentDay { get; set; }

        public double HalfDayAbsencePercent { get; set; }

        public double WholeDayAbsencePercent { get; set; }

        public int AbsenceType { get; set; }

        public bool VisibleInRegistration { get; set; }

        public bool VisibleInMaintenance { get; set; }

        public bool VisibleInAbsence { get; set; }

        public bool VisibleInSickLeave { get; set; }

        public bool VisibleInAbsenceOverlaps { get; set; }

        public bool PrivateAppointment { get; set; }

        public bool AbsenceReplaceHolidayPay { get; set; }

        public bool AbsenceBreak { get; set; }

        public int? TomorrowAbsenceCodeId { get; set; }

        public string? TomorrowAbsenceCodeName { get; set; }

        /// <summary>
        /// Builds the snapshot from cargo. cargo.AbsenceCode is read without a null check and must
        /// be present. Category and AbsenceTomorrowCode may be null, and then CategoryShortName,
        /// CountsIn, TomorrowAbsenceCodeId and TomorrowAbsenceCodeName stay null.
        /// </summary>
        public static AbsenceCodeCargoAuditable GetAbsenceCodeCargoAuditable(AssembleCodeCargo cargo)
        {
            // Integer flags become true only when they are exactly 1, so 0, 2 or -1 all read as
            // false. The color is upper-cased, and a null color stays null. The limit time is
            // formatted as 24-hour "HH:mm". UseSubstituteExtra needs both UpdateExtra and
            // ErstattTillegg == 1, so UpdateExtra false with ErstattTillegg 1 gives false.
            return new AbsenceCodeCargoAuditable
            {
                AbsenceCodeId = cargo.AbsenceCode.FravaerskodeNr,
                AbsenceCodeName = cargo.AbsenceCode.FravaerskodeNavn,
                TessCode = cargo.AbsenceCode.TessKode,
                AbsenceColor = cargo.AbsenceCode.AbsenceColor?.ToUpper(),
                CategoryShortName = cargo.Category?.KategoriKortNavn,
                CountsIn = cargo.Category?.KategoriDager,
                AbsenceReasonMandatory = cargo.AbsenceCode.ReasonTextMandatory,
                UpdateNormalHours = cargo.AbsenceCode.OppdaterNormaltid == 1,
                UpdateFlexitimeType = GetFlexitimeValue(cargo.AbsenceCode),
                UpdateExtra = cargo.AbsenceCode.UpdateExtra,
                UseSubstituteExtra = cargo.AbsenceCode.UpdateExtra && cargo.AbsenceCode.ErstattTillegg == 1,
                UpdateOvertime = cargo.AbsenceCode.OppdaterOvertid == 1,
                UpdateProduction = cargo.AbsenceCode.UpdateProduction,
                MaxAllowedTimeAbsence = cargo.AbsenceCode.BegrensetFravaer.ToString("HH:mm"),
                OnlyAlldayAbsenceInPlannedAbsence = cargo.AbsenceCode.OnlyAlldayAbsenceInPlannedAbsence,
                OnlyAllowAbsenceOnCurrentDay = cargo.AbsenceCode.BegrensTilDag == 1,
                HalfDayAbsencePercent = cargo.AbsenceCode.FravaerskodeHalvFravdag,
                WholeDayAbsencePercent = cargo.AbsenceCode.FravaerskodeHelFravdag,
                AbsenceType = cargo.AbsenceCode.TrekkKategoriNr,
                VisibleInRegistration = cargo.AbsenceCode.VisibleInRegistration == 1,
                VisibleInMaintenance = cargo.AbsenceCode.VisibleInMaintenance == 1,
                VisibleInAbsence = cargo.AbsenceCode.VisibleInAbsence == 1,
                VisibleInSickLeave = cargo.AbsenceCode.VisibleInSickLeave == 1,
                VisibleInAbsenceOverlaps = cargo.AbsenceCode.VisibleInAbsenceOverlaps == 1,
                PrivateAppointment = cargo.AbsenceCode.PrivateAppointment == 1,
                AbsenceReplaceHolidayPay = cargo.AbsenceCode.OverstyrHellig == 1,
                AbsenceBreak = cargo.AbsenceCode.UtenPause == 1,
                TomorrowAbsenceCodeId = cargo.AbsenceTomorrowCode?.FravaerskodeNr,
                TomorrowAbsenceCodeName = cargo.AbsenceTomorrowCode?.FravaerskodeNavn
            };
        }
        
        /// <summary>
        /// Collapses two flags into one number. OppdaterFleks == 1 gives 0; otherwise
        /// OppdaterFleksUtenGrense == 1 gives 1; otherwise the result is 2. The first flag wins, so
        /// both flags set to 1 still return 0.
        /// </summary>
        private static int GetFlexitimeValue(FravaerskodeCargo absenceCode)
        {
            if (absenceCode.OppdaterFleks == 1)
            {
                return 0;
            }
            if (absenceCode.OppdaterFleksUtenGrense == 1)
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Compares only AbsenceCodeId and AbsenceCodeName. When other is null, the int compared
        /// with a null int? is false, and &amp;&amp; stops before other.AbsenceCodeName is read, so
        /// null returns false.
        /// </summary>
        public bool Equals(AbsenceCodeCargoAuditable? other)
        {
            return AbsenceCodeId == other?.AbsenceCodeId && AbsenceCodeName == other.AbsenceCodeName;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        /// <summary>
        /// Returns an empty array, so no property of the snapshot is named as excluded from the
        /// audit.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            return Array.Empty<string>();
        }
    }
}
