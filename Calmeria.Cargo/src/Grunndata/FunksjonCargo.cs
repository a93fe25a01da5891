/*
 * Holds one function record: number, name, display name, Kunles, application number and type, with
 * change tracking. Setters raise IsChanged only when the value differs. IsNew is derived from
 * FunksjonNr rather than stored, so assigning a number other than -1 or int.MinValue turns a new
 * instance into an existing one.
 */
using System;

using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class FunksjonCargo : IPersistable
    {
        // Private fields
        private int _funksjon_nr = int.MinValue;
        private string _navn = string.Empty;
        private string _displayName = string.Empty;
        private int _kunles = int.MinValue;
        private int _applikasjon_nr = int.MinValue;
        private int _funksjonType;
        private bool _isChanged;

        public FunksjonCargo()
        {
        }

        /// <summary>
        /// Sets every field except the display name, which stays empty until DisplayNavn is
        /// assigned. IsChanged ends false.
        /// </summary>
        public FunksjonCargo(int funksjon_nr, string navn, int kunles, int applikasjon_nr, int funksjon_type)
        {
            _navn = navn;
            _kunles = kunles;
            _applikasjon_nr = applikasjon_nr;
            _funksjon_nr = funksjon_nr;
            _funksjonType = funksjon_type;
            _isChanged = false;
        }

        /// <summary>
        /// Function Nr.
        /// </summary>
        public int FunksjonNr
        {
            get { return _funksjon_nr; }
            set
            {
                // Re-assigning the current number leaves IsChanged alone. Assigning -1 or
                // int.MinValue makes IsNew true again.
                if (_funksjon_nr != value)
                {
                    _isChanged = true;
                }
                _funksjon_nr = value;
            }
        }

        /// <summary>
        /// Function Name.
        /// </summary>
        public string Navn
        {
            get { return _navn; }
            set
            {
                if (_navn != value)
                {
                    _isChanged = true;
                }
                _navn = value;
            }
        }

        /// <summary>
        /// Function name in display form.
        /// </summary>
        public string DisplayNavn {
            get { return _displayName; }
            set {
                if (_displayName != value) {
                    _isChanged = true;
                }
                _displayName = value;
            }
        }

        public int Kunles
        {
            get { return _kunles; }
            set
            {
                if (_kunles != value)
                {
                    _isChanged = true;
                }
                _kunles = value;
            }
        }

        public int ApplikasjonNr
        {
            get { return _applikasjon_nr; }
            set
            {
                if (_applikasjon_nr != value)
                {
                    _isChanged = true;
                }
                _applikasjon_nr = value;
            }
        }

        public int FunksjonType
        {
            get { return _funksjonType; }
            set
            {
                if (_funksjonType != value)
                {
                    _isChanged = true;
                }
                _funksjonType = value;
            }
        }

        // IPersistable Members
        public bool IsChanged
        {
            // Only this flag backs IsChanged; it becomes false only through the constructor or
            // this setter.
            get
            {
                if (_isChanged)
                {
                    return true;
                }
                return false;
            }
            set { _isChanged = value; }
        }

        /// <summary>
        /// Tests for -1 or the field default int.MinValue, so a default-built instance
        /// reports true here.
        /// </summary>
        public bool IsNew
        {
            get { return _funksjon_nr == -1 || _funksjon_nr == int.MinValue; }
        }
    }
}
