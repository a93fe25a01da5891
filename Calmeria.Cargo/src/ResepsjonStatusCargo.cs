// ResepsjonStatusCargo.cs
// Konvertert fra Delphi schemas/registrering/ResepsjonStatusCargo.pas

using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for ansattstatus i resepsjon.
    /// </summary>
    [Serializable]
    public class ResepsjonStatusCargo : AnsattStatusCargo {
        /// <summary>
        /// -1 marks the employee id, absence-code id and deviation number as unset, while
        /// AvdelingNr starts at 0. The four period dates below start at the shared unset date from
        /// PublicConstants.
        /// </summary>
        public Int32 EmployeeId { get; set; } = -1;
        public Int32 FravaerskodeID { get; set; } = -1;
        public String PositionDescription { get; set; }
        public String Fornavn { get; set; }
        public String EtterNavn { get; set; }
        public String TerminalAdresse { get; set; }
        public String TerminalPlassering { get; set; }
        public Int32 AvdelingNr { get; set; }
        /// <summary>
        /// PlanlagtFraDato/PlanlagtTilDato hold the planned period and AvvikFraDato/AvvikTilDato
        /// the deviation period. None of the properties declared in this class track changes.
        /// </summary>
        public DateTime PlanlagtFraDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime PlanlagtTilDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime AvvikFraDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime AvvikTilDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public Int32 AvvikNr { get; set; } = -1;
        public string Email { get; set; }

        /// <summary>
        /// Leaves every property at its initializer, so the ids read -1, the dates read the unset
        /// date and the strings are null until assigned.
        /// </summary>
        public ResepsjonStatusCargo() { }

        /// <summary>
        /// Fills members inherited from AnsattStatusCargo (AnsattNr, StempType, StempKode,
        /// ReturDato, DatoTid, ExternalEmployeeId) together with Email. The second block then sets
        /// the properties declared in this class.
        /// </summary>
        public ResepsjonStatusCargo(Int32 employeeId, Int64 ansattNr, String positionDescription, String stempType, Int32 stempKode, DateTime returDato,
                                    DateTime datoTid, Int32 fravaerskodeId, DateTime planlagtFomDato, DateTime planlagtTomDato, Int32 avvikNr,
                                    DateTime avvikFraDato, DateTime avvikTilDato, String fornavn, String etternavn, String terminalAdresse, String terminalPlassering,
                                    Int32 avdelingNr, long externalEmployeeId, string email) {
            this.AnsattNr = ansattNr;
            this.StempType = stempType;
            this.StempKode = stempKode;
            this.ReturDato = returDato;
            this.DatoTid = datoTid;
            this.ExternalEmployeeId = externalEmployeeId;
            this.Email = email;

            this.EmployeeId = employeeId;
            this.PositionDescription = positionDescription;
            this.FravaerskodeID = fravaerskodeId;
            // The Fom/Tom parameter pair maps onto the Fra/Til properties; the argument order in
            // the signature differs from the property order here.
            this.PlanlagtFraDato = planlagtFomDato;
            this.PlanlagtTilDato = planlagtTomDato;
            this.AvvikNr = avvikNr;
            this.AvvikFraDato = avvikFraDato;
            this.AvvikTilDato = avvikTilDato;
            this.EtterNavn = etternavn;
            this.Fornavn = fornavn;
            this.TerminalAdresse = terminalAdresse;
            this.TerminalPlassering = terminalPlassering;
            this.AvdelingNr = avdelingNr;
        }
    }
}
