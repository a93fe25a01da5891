/*
 * Base for the report selection cargos. It holds what every report shares: date interval, sorting,
 * detail switch, language code, report name, selected departments and employees. Each subclass
 * constructor writes the protected _rapportType, and RapportType only exposes it for reading.
 * Subclasses may also replace _employeeList.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Sikkerhet;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    [Serializable()]
    public abstract class RapportCargoBase
    {
        private DateTimeInterval _dateTimeInterval;
        private SorteringTypeEnum _sortering;
        private bool _visDetaljer;
        /// <summary>
        /// Protected and without a public setter, so only subclasses can set the report type, which
        /// the constructors shown do.
        /// </summary>
        protected RapportTypeEnum _rapportType;
        private string _rapportNavn;
        private bool _personNoChecked;
        /// <summary>
        /// Starts as an empty string instead of null.
        /// </summary>
        private string _spraakkode = "";
        /// <summary>
        /// Each instance starts with its own empty employee list, unless a subclass constructor
        /// assigns another.
        /// </summary>
        protected EmployeeAssignmentCargoDictionaryList _employeeList = new EmployeeAssignmentCargoDictionaryList();
        
        public string Spraakkode { get => _spraakkode; set => _spraakkode = value; }
        public bool VisDetaljer { get => _visDetaljer; set => _visDetaljer = value; }
        public SorteringTypeEnum Sortering { get => _sortering; set => _sortering = value; }
        public DateTimeInterval DateTimeInterval { get => _dateTimeInterval; set => _dateTimeInterval = value; }
        public RapportTypeEnum RapportType { get => _rapportType; }
        public string RapportNavn { get => _rapportNavn; set => _rapportNavn = value; }
        public bool PersonNoChecked { get => _personNoChecked; set => _personNoChecked = value; }
        /// <summary>
        /// SelectedDepartments, both dictionaries and DateTimeInterval have no initializer and are
        /// null until set.
        /// </summary>
        public List<int> SelectedDepartments { get; set; }
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get => _employeeList; set => _employeeList = value; }
        public Dictionary<long, EmployeeAssignmentCargo> EmployeePositionIdDictionary { get; set; }
        public Dictionary<long, EmployeeAssignmentCargo> EmployeeExternalIdDictionary { get; set; }

        public bool TakeAllPfields { get; set; }

    }
}
