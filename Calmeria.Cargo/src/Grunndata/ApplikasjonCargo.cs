/*
 * Serializable holder for an application number and name. It tracks whether either value has
 * changed since construction or since IsChanged was last set. The setters raise the flag only when
 * the new value differs. Value and DisplayText expose the number and the name for display lists.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    /// <summary>
    /// Cargo for Applikasjon
    /// </summary>
    [Serializable]
    public class ApplikasjonCargo : IPersistable, IDisplayItem
    {
        private Boolean _isChanged = false;
        private int _applikasjon_nr = int.MinValue;
        private string _navn = string.Empty;

        public ApplikasjonCargo(){ }

        /// <summary>
        /// Assigns through the fields rather than the setters, so a freshly built object starts
        /// with IsChanged false.
        /// </summary>
        public ApplikasjonCargo(int applikasjon_nr, string navn)
        {
            _navn = navn;
            _applikasjon_nr = applikasjon_nr;
            _isChanged = false;
        }

        // PROPERTIES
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

        public bool IsChanged
        {
            get { if (_isChanged) { return true; } return false; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get
            {
                // Only -1 counts as new. The field default is int.MinValue, so an object from the
                // parameterless constructor is not new until ApplikasjonNr is set to -1.
                return (_applikasjon_nr == -1);
            }
        }
        public int Value
        {
            get { return ApplikasjonNr; }
        }

        public string DisplayText
        {
            get { return Navn; }
        }
    }
}
