using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Inneholder en korreksjon av et resultat
    /// </summary>
    [Serializable]
    public class ResultatkorreksjonCargo
    {
        #region Datamembers

        private double _korreksjonsverdi;
        /// <summary>
        /// Both dates start at the shared minimum date that marks "not set".
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _korreksjonOpprettet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private long _jobbNr;
        private int _kategoriNr = int.MinValue;
        private long _ansattNr = -1;
        private string _aarsakstekst = "";
        private string _brukerId = "";
        /// <summary>
        /// Correction type defaults to 2 for objects made with the empty constructor.
        /// </summary>
        private int _korreksjonsType = 2;
        private bool _isChanged;

        #endregion

        /// <summary>
        /// Empty constructor needed by Properly.NET
        /// </summary>
        public ResultatkorreksjonCargo()
        {
        }

        /// <summary>
        /// 1 Parameterized constructor
        /// </summary>
        /// <param name="ansattNr"></param>
        /// <param name="dato"></param>
        /// <param name="jobbNr"></param>
        /// <param name="kategoriNr"></param>
        /// <param name="korreksjonsverdi"></param>
        /// <param name="aarsakstekst"></param>
        /// <param name="korreksjonsType"></param>
        /// <param name="brukerId"></param>
        /// <param name="korreksjonOpprettet"></param>
        public ResultatkorreksjonCargo(long ansattNr, DateTime dato, long jobbNr, int kategoriNr, double korreksjonsverdi,
                                       string aarsakstekst, int korreksjonsType, string brukerId, DateTime korreksjonOpprettet)
        {
            this._aarsakstekst = aarsakstekst;
            this._ansattNr = ansattNr;
            this._dato = dato;
            this._jobbNr = jobbNr;
            this._kategoriNr = kategoriNr;
            this._korreksjonsverdi = korreksjonsverdi;
            this._korreksjonsType = korreksjonsType;
            this._brukerId = brukerId;
            this._korreksjonOpprettet = korreksjonOpprettet;

            this._isChanged = false;
        }

        #region Properties

        /// <summary>
        /// Nummeret på korreksjonstypen som skal korrigeres
        /// </summary>
        public int KorreksjonsTypeNr
        {
            get => _korreksjonsType;
            set
            {
                if (value == _korreksjonsType)
                    return;
                _korreksjonsType = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Verdi som skal korrigeres
        /// </summary>
        public double Korreksjonsverdi
        {
            get => _korreksjonsverdi;
            set
            {
                if (value == _korreksjonsverdi)
                    return;
                _korreksjonsverdi = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Ansattes ansattnummer
        /// </summary>
        public long AnsattNr
        {
            get => _ansattNr;
            set
            {
                if (value == _ansattNr)
                    return;
                _ansattNr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Når korreksjonen ble tatt
        /// </summary>
        public DateTime korreksjonOpprettet
        {
            get => _korreksjonOpprettet;
            set
            {
                if (value == _korreksjonOpprettet)
                    return;
                _korreksjonOpprettet = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Dato for korreksjonen
        /// </summary>
        public DateTime Dato
        {
            get => _dato;
            set
            {
                if (value == _dato)
                    return;
                _dato = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Kategori nr som korreksjonen går på
        /// </summary>
        public int KategoriNr
        {
            get => _kategoriNr;
            set
            {
                if (value == _kategoriNr)
                    return;
                _kategoriNr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Jobb nr som korreksjonen går på
        /// </summary>
        public long JobbNr
        {
            get => _jobbNr;
            set
            {
                if (value == _jobbNr)
                    return;
                _jobbNr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// BrukerId på den som står for korreksjonen
        /// </summary>
        public string BrukerId
        {
            get => _brukerId;
            set
            {
                // Raises IsChanged only on a different value, then assigns regardless; the end
                // state equals the early-return pattern.
                if (_brukerId != value)
                {
                    _isChanged = true;
                }

                _brukerId = value;
            }
        }

        /// <summary>
        /// Korreksjonsårsaken
        /// </summary>
        public string Aarsaktekst
        {
            get => _aarsakstekst;
            set
            {
                if (_aarsakstekst != value)
                {
                    _isChanged = true;
                }

                _aarsakstekst = value;
            }
        }

        /// <summary>
        /// Returns a new instance with the same data as this object.
        /// </summary>
        /// <returns></returns>
        public ResultatkorreksjonCargo Copy()
        {
            // Builds the copy through the constructor, so the copy always starts with IsChanged
            // false even if this object was changed.
            return new ResultatkorreksjonCargo(
                _ansattNr,
                _dato,
                _jobbNr,
                _kategoriNr,
                _korreksjonsverdi,
                _aarsakstekst,
                _korreksjonsType,
                _brukerId,
                _korreksjonOpprettet);
        }

        /// <summary>
        /// Indikerer om resultatkorreksjonen er endret på server-siden.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged ? true : false;
            set => _isChanged = value;
        }

        #endregion
    }
}
