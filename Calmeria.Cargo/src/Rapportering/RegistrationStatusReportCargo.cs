/*
 * Serializable parameter set for the registration status report: which departments to include,
 * whether to show in and out registrations, and the display format. The constructor stamps the
 * inherited report type as RegistrationStatusReport. Each property is a plain pass-through to its
 * private field, with no validation.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// Cargo for parameterne til en rapport med oversikt av registreringsstatus.
    /// </summary>
    [Serializable]
    public class RegistrationStatusReportCargo : RapportCargoBase
    {
        #region private variables
        private RelationCargoList<AvdelingCargo> _departmentList;
        /// <summary>
        /// Backs ShowIn. It is false by default, so a new cargo shows neither in nor out
        /// registrations until a caller sets them.
        /// </summary>
        private bool _in;
        private bool _out;
        /// <summary>
        /// Backs ReportFormat. Until set it holds the enum's zero value.
        /// </summary>
        private RapportVisningEnum _reportFormat;
        #endregion

        #region constructors
        /// <summary>
        /// RegistrationsStatusCargo constructor.
        /// </summary>
        public RegistrationStatusReportCargo() {
            // Sets the inherited report type so code working through the base class can tell this
            // cargo is a registration status report.
            _rapportType = RapportTypeEnum.RegistrationStatusReport;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Avdelingliste.
        /// </summary>
        public RelationCargoList<AvdelingCargo> DepartmentList
        {
            get
            {
                return this._departmentList;
            }
            set
            {
                this._departmentList = value;
            }
        }

        /// <summary>
        /// Vis "Inn".
        /// </summary>
        public bool ShowIn
        {
            get
            {
                return this._in;
            }
            set
            {
                this._in = value;
            }
        }

        /// <summary>
        /// Vis "Ut".
        /// </summary>
        public bool ShowOut
        {
            get
            {
                return this._out;
            }
            set
            {
                this._out = value;
            }
        }

        /// <summary>
        /// Rapportvisning.
        /// </summary>
        public RapportVisningEnum ReportFormat
        {
            get
            {
                return this._reportFormat;
            }
            set
            {
                this._reportFormat = value;
            }
        }
               
        #endregion
    }
}
