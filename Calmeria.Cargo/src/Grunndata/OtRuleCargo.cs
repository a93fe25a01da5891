/*
 * Holds an overtime rule number and name, with the same compare-then-flag change tracking as the
 * other cargo classes. Newness here is a flag fixed at construction, not derived from the number.
 */
namespace Calmeria.Cargo.Grunndata
{
    using System;

    using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

    using Calmeria.Cargo.Felles;
    using Calmeria.Resources;

    /// <summary>
    /// Cargo wrapper for the OT_Regel table.
    /// </summary>
    [Serializable()]
    public class OtRuleCargo : IPersistable
    {
        private bool _isChanged;
        /// <summary>
        /// Readonly, and only the default constructor sets it true, so objects from the
        /// two-argument constructor report IsNew false whatever number they hold.
        /// </summary>
        private readonly bool _isNew;
        private int _ot_regel_nr = -1;
        private string _ot_regel_navn = string.Empty;
        
        public OtRuleCargo()
        {
            _isNew = true;
        }

        /// <summary>
        /// Leaves the change flag false, so the values passed in do not count as edits.
        /// </summary>
        public OtRuleCargo(int ot_regel_nr, string ot_regel_navn)
        {
            _ot_regel_nr = ot_regel_nr;
            _ot_regel_navn = ot_regel_navn;
        }

        public int OtRegelNr
        {
            get { return (_ot_regel_nr); }
            set
            {
                if (_ot_regel_nr != value)
                {
                    _isChanged = true;
                }

                _ot_regel_nr = value;
            }
        }

        /// <summary>
        /// The validator checks a length of 1 to 80 only when validation is run; the setter
        /// enforces nothing, so an empty string can be stored and flagged as a change.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string OtRegelNavn
        {
            get { return (_ot_regel_navn); }
            set
            {
                // String != compares contents, so assigning an equal string from another instance
                // does not raise the flag.
                if (_ot_regel_navn != value)
                {
                    _isChanged = true;
                }

                _ot_regel_navn = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set { _isChanged = value; }
        }

        public bool IsNew 
        { 
            get { return (_isNew); } 
        }
    }

}
