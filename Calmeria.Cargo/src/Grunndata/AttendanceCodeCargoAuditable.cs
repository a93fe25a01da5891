/*
 * Flattens an OvertidsKodeCargo into an auditable snapshot, with no property listed as excluded
 * from the audit. The static factory copies the id and name and formats Ot2AntallTimer as "HH:mm".
 * It turns zero update codes into null. It then derives the result and mustering categories from
 * SoneKat and Tilstedetid, leaving null any category that does not apply. Equality uses only the
 * id and name.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Grunndata
{
    public class AttendanceCodeCargoAuditable : IAuditable, IEquatable<AttendanceCodeCargoAuditable>
    {
        public int AttendanceCodeId { get; set; }

        public string AttendanceCodeName { get; set; }

        public string NumberOfHours { get; set; }

        public bool UpdateMustering { get; set; }

        public int? UpdateCostCentre { get; set; }

        public int? UpdateAttendanceProduction { get; set; }

        public int? UpdateAttendanceExtra { get; set; }
            
        public int? UpdateSumTime { get; set; }

        public int? UpdateSumTimeReal { get; set; }

        public int? UpdateSumOt { get; set; }

        public int? UpdateSumOtReal { get; set; }
            
        public int ResultCategoryTypeForAttendance { get; set; }
            
        public int ResultCategory { get; set; }

        public int? ResultCategoryBeyondAttendance { get; set; }
            
        public bool GiveResultForMusteringTime { get; set; } 
            
        public int? MusteringType { get; set; }
            
        public int? MusteringFixedCategory { get; set; }

        public bool Equals(AttendanceCodeCargoAuditable? other)
        {
            // With a null other, both sides compare against a null int? or string, so the first
            // test is false and the method returns false.
            return AttendanceCodeId == other?.AttendanceCodeId && AttendanceCodeName == other?.AttendanceCodeName;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit()
        {
            return Array.Empty<string>();
        }

        public static AttendanceCodeCargoAuditable GetAttendanceCodeCargoAuditable(OvertidsKodeCargo cargo)
        {
            var cargoData = new AttendanceCodeCargoAuditable()
            {
                AttendanceCodeId = cargo.OvertidskodeNr,
                AttendanceCodeName = cargo.OvertidskodeNavn,
                NumberOfHours = cargo.Ot2AntallTimer.ToString("HH:mm"),
                UpdateMustering = cargo.OppdatMonst == 1,
                UpdateCostCentre = GetValueForCargo(cargo.OppdatKsted),
                UpdateAttendanceProduction = GetValueForCargo(cargo.OppdatProd),
                UpdateAttendanceExtra = GetValueForCargo(cargo.OppdatTillegg),
                UpdateSumTime = GetValueForCargo(cargo.OppdatSumTid),
                UpdateSumTimeReal = GetValueForCargo(cargo.OppdatSumTidReell),
                UpdateSumOt = GetValueForCargo(cargo.OppdatSumOt),
                UpdateSumOtReal = GetValueForCargo(cargo.OppdatSumOtReell),
                ResultCategoryTypeForAttendance = cargo.SoneKat
            };

            // SoneKat 0 or 1 takes KatINorm; any other value takes FastKategori. For example,
            // SoneKat 2 takes FastKategori here and also fills ResultCategoryBeyondAttendance from
            // Overskytende. SoneKat 3 takes FastKategori but leaves that field null.
            cargoData.ResultCategory = (cargo.SoneKat == 0 || cargo.SoneKat == 1) ? cargo.KatINorm : cargo.FastKategori;

            cargoData.ResultCategoryBeyondAttendance = cargo.SoneKat == 2 ? cargo.Overskytende : new int?();
            cargoData.GiveResultForMusteringTime = cargo.Tilstedetid == 1;
            // Mustering values apply only when Tilstedetid is 1. The fixed category is kept only
            // when SoneKatTilstede is also 2; otherwise these fields stay null.
            cargoData.MusteringType = (cargo.Tilstedetid == 1) ? cargo.SoneKatTilstede : new int?();
            cargoData.MusteringFixedCategory = (cargo.Tilstedetid == 1 && cargo.SoneKatTilstede == 2) ? cargo.FastKatTilstede : new int?();
        
            return cargoData;
        }
        
        /// <summary>
        /// Treats 0 as not set. A 0 becomes null, and any other value, negatives included, is kept.
        /// </summary>
        private static int? GetValueForCargo(int value)
        {
            return value == 0 ? new int?() : value;
        }
    }
}
