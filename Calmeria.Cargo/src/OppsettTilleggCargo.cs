/*
 * Serializable holder for three id/text lists, three default flags and an AdditionalSetup integer.
 * Its IsChanged combines its own flag with the IsChanged of each of the three lists, so a change
 * inside any list shows through. DefaultKsted and DefaultJobb raise the own flag only on a real
 * change, while DefaultMonstring, AdditionalSetup and the list setters never raise it.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
	[Serializable]
    public class OppsettTilleggCargo
    {
        LongIdOgStrengListe _kstedListe;
		LongIdOgStrengListe _jobbListe;
        StringIdOgStringListe _variabeltTilleggListe;
        bool _defaultMonstring;
		bool _defaultKsted;
		bool _defaultJobb;
		bool _isChanged;

        public OppsettTilleggCargo()
        {
            // Creates empty lists so that IsChanged can read their flags without null checks.
            _kstedListe = new LongIdOgStrengListe();
            _jobbListe = new LongIdOgStrengListe();
            _variabeltTilleggListe = new StringIdOgStringListe();

            _isChanged = false;
        }

        /// <summary>
        /// The parameter order puts defaultJobb before defaultKsted, and the lists are stored as
        /// given, so a null list makes the IsChanged getter throw.
        /// </summary>
        public OppsettTilleggCargo(LongIdOgStrengListe kstedListe, LongIdOgStrengListe jobbListe, StringIdOgStringListe variabeltTilleggListe, bool defaultMonstring, bool defaultJobb, bool defaultKsted, int additionalSetup)
        {
            this._kstedListe = kstedListe; 
            this._jobbListe = jobbListe;
            this._variabeltTilleggListe = variabeltTilleggListe;
            
            this._defaultMonstring = defaultMonstring;
            this._defaultKsted = defaultKsted;
			this._defaultJobb = defaultJobb;

			this._isChanged = false;

            // Goes through the auto-property, which does not touch the change flag.
            this.AdditionalSetup = additionalSetup;
        }

        public bool DefaultMonstring
        {
            get { return _defaultMonstring; }
            set { _defaultMonstring = value; }
        }

        public bool DefaultKsted
        {
            get { return _defaultKsted; }
            set
            {
                if (value != _defaultKsted)
                {
                    _defaultKsted = value;
                    _isChanged = true;
                }
            }
        }

		public bool DefaultJobb
		{
			get { return _defaultJobb; }
			set
			{
				if(value != _defaultJobb)
				{
					_defaultJobb = value;
					_isChanged = true;
				}
			}
		}

        public LongIdOgStrengListe KstedListe
        {
            get { return _kstedListe; }
            set { _kstedListe = value; }
        }

		public LongIdOgStrengListe JobbListe
		{
			get { return _jobbListe; }
			set { _jobbListe = value; }
		}

        public StringIdOgStringListe VariabeltTilleggListe
        {
            get { return _variabeltTilleggListe; }
            set { _variabeltTilleggListe = value; }
        }

        public int AdditionalSetup { get; set; }

        public bool IsChanged
        {
            get
            {
                // Example: with _isChanged false and only _jobbListe.IsChanged true, the getter
                // returns true.
                if (_isChanged || _variabeltTilleggListe.IsChanged || _jobbListe.IsChanged || _kstedListe.IsChanged)
                {
                    return true;
                }
                return false;
            }
            // Setting false clears only the own flag, so if any list is still flagged the getter
            // keeps returning true.
            set { _isChanged = value; }
        }
    }
}
