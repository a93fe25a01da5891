/*
 * Holds one record identified by DelNr: a name, help text, two category numbers, a KategoriCargo
 * object and four flags, with per-field change tracking. Setters raise IsChanged only on a
 * different value. IsNew is a stored flag set by whichever constructor ran. The default
 * constructor supplies an empty KategoriCargo, but the full constructor leaves Category null, so
 * it must be assigned before its members are read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class DelerCargo : IPersistable
    {
        private string _del_nr = string.Empty;
        private string _del_navn = string.Empty;
        private string _helpText = string.Empty;
        /// <summary>
        /// Both category numbers start at int.MinValue on a default-built instance.
        /// </summary>
        private int _del_tildelt_kategori = int.MinValue;
        private int _oppdater_kategori = int.MinValue;
        private bool _isChanged;
        /// <summary>
        /// Initialized true here and again in the default constructor; the full constructor sets it
        /// false.
        /// </summary>
        private bool _isNew = true;
        private bool _typeReisetid;
        private KategoriCargo _kategori;
        private bool _reasonTextMandatory;
        private bool _useCountryCode;
        private bool _countryCodeMandatory;

        public DelerCargo()
        {
            _isNew = true;
            _kategori = new KategoriCargo();
        }

        /// <summary>
        /// Takes helpText last, although it follows DelNavn in field order. Category is not a
        /// parameter and stays null.
        /// </summary>
        public DelerCargo(string delNr, string delNavn, int delTildeltKategori, int oppdaterKategori, bool typeReisetid, bool reasonTextMandatory, bool useCountryCode, bool countryCodeMandatory, string helpText)
        {
            _del_nr = delNr;
            _del_navn = delNavn;
            _del_tildelt_kategori = delTildeltKategori;
            _oppdater_kategori = oppdaterKategori;
            _typeReisetid = typeReisetid;
            _reasonTextMandatory = reasonTextMandatory;
            _useCountryCode = useCountryCode;
            _countryCodeMandatory = countryCodeMandatory;
            _helpText = helpText;
            _isChanged = false;
            _isNew = false;
        }

        /// <summary>
        /// DelNr must be 1 to 30 characters, DelNavn 1 to 80 and HelpText 0 to 500, so only
        /// HelpText may stay empty.
        /// </summary>
        [StringLengthValidator(1, 30, MessageTemplateResourceType=typeof(WinTid), MessageTemplateResourceName="Validation_FieldMustBeBetween")]
        public string DelNr
        {
            get { return _del_nr; }
            set
            {
                if (_del_nr != value)
                {
                    _isChanged = true;
                }
                _del_nr = value;
            }
        }

        [StringLengthValidator(1, 80, MessageTemplateResourceType=typeof(WinTid), MessageTemplateResourceName="Validation_FieldMustBeBetween")]
        public string DelNavn
        {
            get { return _del_navn; }
            set
            {
                if (_del_navn != value)
                {
                    _isChanged = true;
                }
                _del_navn = value;
            }
        }

        [StringLengthValidator(0, 500, MessageTemplateResourceType=typeof(WinTid), MessageTemplateResourceName="Validation_FieldMustBeBetween")]
        public string HelpText {
            get { return _helpText; }
            set {
                if (_helpText != value) {
                    _isChanged = true;
                }
                _helpText = value;
            }
        }

        public int DelTildeltKategori {
            get { return _del_tildelt_kategori; }
            set {
                if (_del_tildelt_kategori != value) {
                    _isChanged = true;
                }
                _del_tildelt_kategori = value;
            }
        }

        public int OppdaterKategori {
            get { return _oppdater_kategori; }
            set {
                if (_oppdater_kategori != value) {
                    _isChanged = true;
                }
                _oppdater_kategori = value;
            }
        }

        /// <summary>
        /// Assigns only inside the change test, unlike the string and int setters, but the stored
        /// value ends up the same either way. ReasonTextMandatory, UseCountryCode and
        /// CountryCodeMandatory use the same form.
        /// </summary>
        public bool TypeReisetid {
            get { return _typeReisetid; }
            set {
                if (_typeReisetid != value)
                {
                    _isChanged = true;
                    _typeReisetid = value;
                }
            }
        }

        /// <summary>
        /// Compared with !=, which is reference equality unless KategoriCargo overloads the
        /// operator, so assigning an equal but separate object can still raise IsChanged. Edits
        /// made through the object itself never reach this flag.
        /// </summary>
        public KategoriCargo Category
        {
            get { return _kategori; }
            set {
                if (_kategori != value) {
                    _isChanged = true;
                }
                _kategori = value;
            }
        }

        public bool ReasonTextMandatory
        {
            get { return _reasonTextMandatory; }
            set
            {
                if (_reasonTextMandatory != value)
                {
                    _isChanged = true;
                    _reasonTextMandatory = value;
                }
            }
        }

        public bool UseCountryCode
        {
            get { return _useCountryCode; }
            set
            {
                if (_useCountryCode != value)
                {
                    _isChanged = true;
                    _useCountryCode = value;
                }
            }
        }

        public bool CountryCodeMandatory
        {
            get { return _countryCodeMandatory; }
            set
            {
                if (_countryCodeMandatory != value)
                {
                    _isChanged = true;
                    _countryCodeMandatory = value;
                }
            }
        }

        /// <summary>
        /// Reports only this object's own flag, not any change inside Category.
        /// </summary>
        public bool IsChanged
        {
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

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }
    }
}
