/*
 * Gathers one employee's alert data: category definitions, alerts, absence alerts, three
 * id-and-date lists and a count of corrections. Each setter marks the object changed only when the
 * new value differs by the != operator, so edits made inside a list never pass through a setter.
 * IsChanged covers that gap for the category definition list and the absence alert list only: its
 * getter copies their flags into this object's flag, and setting it false clears all three.
 * Changes inside the other lists are not reflected.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class VarslingSummaryCargo
    {
        /// <summary>
        /// Every list field starts as a new empty list, and AnsattNr is 0.
        /// </summary>
        public VarslingSummaryCargo()
        {
        }

        /// <summary>
        /// The VarslingListe is not a parameter and stays the empty list from its initializer. The
        /// category list and the absence list must not be null, since IsChanged reads their flags.
        /// </summary>
        public VarslingSummaryCargo(long ansattNr, 
                                    KategoriVarslingDefinisjonListe kategoriVarslingDefinisjonListe, 
                                    FravaerVarslingListe fvl,
                                    LongIdOgDatoCargoListe glemtUt,
                                    LongIdOgDatoCargoListe glemtUtInn,
                                    LongIdOgDatoCargoListe ikkeGodkjente,
                                    Int32 antallKorreksjoner)
        {
            _ansattNr = ansattNr;
            _kategoriVarslingDefinisjonListe = kategoriVarslingDefinisjonListe;
            _fvl = fvl;
            _glemtUt = glemtUt;
            _glemtUtInn = glemtUtInn;
            _ikkeGodkjente = ikkeGodkjente;

            _antallKorreksjoner = antallKorreksjoner;
			// Only this object's own flag is cleared; if a passed category or absence list is
			// already marked changed, the IsChanged getter still reports true.
			_isChanged = false;
        }

        #region Public Properties

        public Int64 AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (value != _ansattNr)
                {
                    _ansattNr = value;
                    _isChanged = true;
                }
            }
        }

        public KategoriVarslingDefinisjonListe KategoriVarslingDefinisjonListe
        {
            get { return _kategoriVarslingDefinisjonListe;  }
            set 
            {
                // Assigning the list that is already held leaves the flag untouched.
                if (value != _kategoriVarslingDefinisjonListe)
                {
                    _kategoriVarslingDefinisjonListe = value;
                	_isChanged = true;
                }
            }
        }

        public VarslingListe VarslingListe
        {
            get { return _varslingListe; }
            set 
            {
                if (value != _varslingListe)
                {
                    _varslingListe = value;
                	_isChanged = true;
                }
            }
        }

        public FravaerVarslingListe FravaerVarslingListe
        {
            get { return _fvl; }
            set
            {
                if (value != _fvl)
                {
                    _fvl = value;
                	_isChanged = true;
                }
            }
        }

        public LongIdOgDatoCargoListe GlemtUt
        {
            get { return _glemtUt; }
            set 
            {
                if (value != _glemtUt)
                {
                    _glemtUt = value;
                    _isChanged = true;
                }
            }
        }

        public LongIdOgDatoCargoListe GlemtUtInn
        {
            get { return _glemtUtInn; }
            set  
            {
                if (value != _glemtUtInn)
                {
                    _glemtUtInn = value;
                    _isChanged = true;
                }
            }
        }

        public LongIdOgDatoCargoListe IkkeGodkjente
        {
            get { return _ikkeGodkjente; }
            set 
            {
                if (value != _ikkeGodkjente)
                {
                    _ikkeGodkjente = value;
                    _isChanged = true;
                }
            }
        }

        public Int32 AntallKorreksjoner
        {
            get { return _antallKorreksjoner; }
            set
            {
                if (value != _antallKorreksjoner)
                {
                    _antallKorreksjoner = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            get 
            {
				// Spesialhåndtering for å se om oppsett eller fraværsvarsling er endret siden disse objektene
				// er "koblet" til denne cargoen. Ville flatt ikke overført endringer i disse objektene dersom 
				// kun oppsett eller fraværsvarsling er endret, slik objektene "normalt skal".

				// Jeg kan ikke "prate med oppsett" herifra pga manglende referanse til en datalag-dll (hvem skulle/ville sluppet en slik 
				// dll inn i sitt prosjekt??), er derfor nødt til å sjekke om oppsett og fraværsvarsling er endret her 
				// og deretter flagge at hele denne cargoen er endret om dette er tilfelle.
				if (_kategoriVarslingDefinisjonListe.IsChanged || _fvl.IsChanged)
					_isChanged = true;

                // Once a child list has been seen as changed, the flag stays true here even if
                // that list is reset later, until the setter clears it.
                return _isChanged; 
            }
            set 
            {
				// Clearing also resets both child lists, so a later get does not turn the flag
				// back on; setting true leaves the children as they are.
				if (!value)
				{
					_kategoriVarslingDefinisjonListe.IsChanged = false;
					_fvl.IsChanged = false;
				}

                _isChanged = value; 
            }
        }

        #endregion

        #region Private Fields

        private long _ansattNr;
        private Int32 _antallKorreksjoner;
        private bool _isChanged;
        /// <summary>
        /// Because every list starts initialized, the IsChanged getter does not hit a null
        /// reference after the parameterless constructor.
        /// </summary>
        private KategoriVarslingDefinisjonListe _kategoriVarslingDefinisjonListe = new KategoriVarslingDefinisjonListe();
        private VarslingListe _varslingListe = new VarslingListe();
        private FravaerVarslingListe _fvl = new FravaerVarslingListe();
        private LongIdOgDatoCargoListe _glemtUt = new LongIdOgDatoCargoListe();
        private LongIdOgDatoCargoListe _glemtUtInn = new LongIdOgDatoCargoListe();
        private LongIdOgDatoCargoListe _ikkeGodkjente = new LongIdOgDatoCargoListe();

        #endregion
    }
}
