/*
 * Record of one fritekst definition that tracks changes: four strings, three integers and a
 * ShowInMyPage flag. Each setter sets IsChanged when the new value differs. IsNew tells whether
 * the empty or the full constructor built the object. FritekstId and FritekstNavn have Enterprise
 * Library length rules, with messages taken from the WinTid resources.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

// ReSharper disable CheckNamespace
namespace Calmeria.Cargo {
// ReSharper restore CheckNamespace

    [Serializable]
    public class AuxiliaryInfoEmployeeCargo : IPersistable {
        private bool _showInMyPage;
        /// <summary>
        /// Strings start empty and integers start at Int32.MinValue to mark them as unset. An empty
        /// id or name fails its length rule until it is assigned.
        /// </summary>
        private string _fritekstId = String.Empty;
        private string _fritekstNavn = String.Empty;
        private string _fritekstEditeringsmaske = String.Empty;
        private string _fritekstJustering = String.Empty;
        private int _fritekstSideNr = Int32.MinValue;
        private int _fritekstLinjeNr = Int32.MinValue;
        private int _fritekstSortering = Int32.MinValue;

        public AuxiliaryInfoEmployeeCargo() {
            IsNew = true;
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters, then clears both flags so the object
        /// starts unmodified and not new.
        /// </summary>
        public AuxiliaryInfoEmployeeCargo(string fritekstId, string fritekstNavn, string fritekstEditeringsmaske,
                                   string fritekstJustering, int fritekstSideNr, int fritekstLinjeNr, int fritekstSortering, bool showInMyPage) {

            _fritekstId = fritekstId;
            _fritekstNavn = fritekstNavn;
            _fritekstEditeringsmaske = fritekstEditeringsmaske;
            _fritekstJustering = fritekstJustering;
            _fritekstSideNr = fritekstSideNr;
            _fritekstLinjeNr = fritekstLinjeNr;
            _fritekstSortering = fritekstSortering;
            _showInMyPage = showInMyPage;
            IsChanged = false;
            IsNew = false;
        }

        /// <summary>
        /// The length must be 1 to 10 characters. Ruleset "" puts the rule in the default rule set,
        /// and the message comes from the Validation_FieldMustBeBetween resource.
        /// </summary>
        [StringLengthValidator(1, 10, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string FritekstId {
            get { return _fritekstId; }
            set {
                // String != compares contents, so assigning an equal string does not flag a
                // change, but going from null to empty does.
                if (value != _fritekstId) IsChanged = true;
                _fritekstId = value;
            }
        }

        /// <summary>
        /// Same rule as FritekstId, but allowing 1 to 80 characters.
        /// </summary>
        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof (WinTid))]
        public string FritekstNavn {
            get { return _fritekstNavn; }
            set {
                if (value != _fritekstNavn) IsChanged = true;
                _fritekstNavn = value;
            }
        }

        /// <summary>
        /// No validator applies here, so any string, including null, is accepted.
        /// </summary>
        public string FritekstEditeringsmaske {
            get { return _fritekstEditeringsmaske; }
            set {
                if (value != _fritekstEditeringsmaske) IsChanged = true;
                _fritekstEditeringsmaske = value;
            }
        }

        public string FritekstJustering {
            get { return _fritekstJustering; }
            set {
                if (value != _fritekstJustering) IsChanged = true;
                _fritekstJustering = value;
            }
        }

        public int FritekstSideNr {
            get { return _fritekstSideNr; }
            set {
                if (_fritekstSideNr != value) IsChanged = true;
                _fritekstSideNr = value;
            }
        }

        public int FritekstLinjeNr {
            get { return _fritekstLinjeNr; }
            set {
                if (_fritekstLinjeNr != value) IsChanged = true;
                _fritekstLinjeNr = value;
            }
        }


        public int FritekstSortering {
            get { return _fritekstSortering; }
            set {
                if (_fritekstSortering != value) IsChanged = true;
                _fritekstSortering = value;
            }
        }

        public bool ShowInMyPage
        {
            get { return _showInMyPage; }
            set
            {
                if (_showInMyPage != value) IsChanged = true;
                _showInMyPage = value;
            }
        }

        #region IPersistable Members

        /// <summary>
        /// Setters only ever set this to true, so putting a value back does not clear it. Inside
        /// this class, only the full constructor sets it to false.
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// True only for objects built by the empty constructor, unless it is changed from outside.
        /// </summary>
        public bool IsNew { get; set; }

        #endregion
    }
}
