/*
 * Editable Pfelt record that tracks its own persistence state. IsNew is true after the
 * parameterless constructor and otherwise comes from the arguments. Each setter marks IsChanged
 * only when the new value differs from the stored one. Nr and Navn are cut to their maximum length
 * when read. AktivtPaaDato combines the Aktivt flag with an optional date range whose ends are
 * both inclusive.
 */
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System;

namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    public class PfeltCargo : IPersistable
    {
        /// <summary>
        /// The limits apply only when reading. Setters store longer text unchanged, so the stored
        /// value and the Nr or Navn getter can differ.
        /// </summary>
        public const int MaxNrLength = 20;
        public const int MaxNavnLength = 80;

        private PfeltTypeEnum _type;
        private string _nr;
        private string _navn;
        private int _avsluttet;
        private int _godkjent;
        private int _overfort;
        private bool _isNew;
        private bool _isChanged;
        /// <summary>
        /// A null bound leaves that end of the active range open. Aktivt starts true.
        /// </summary>
        private DateTime? _aktivtFraDato = null;
        private DateTime? _aktivtTilDato = null;
        private bool _aktivt = true;

        public PfeltCargo()
        {
            this._isNew = true;
        }
        /// <summary>
        /// Aktivt keeps its default true and both bounds stay null, so AktivtPaaDato returns true
        /// for any date.
        /// </summary>
        [Obsolete("This constructor ignores the Aktivt / AktivtFraDato / AktivtTilDato fields, and should be discontinued as soon as possible.")]
        public PfeltCargo(PfeltTypeEnum type, string nr, string navn, int avsluttet, int godkjent, int overfort)
        {
            _type = type;
            _nr = nr;
            _navn = navn;
            _avsluttet = avsluttet;
            _godkjent = godkjent;
            _overfort = overfort;
            _isChanged = false;
            _isNew = false;
        }

        /// <summary>
        /// IsChanged starts false even when isNew is true; the two flags are independent.
        /// </summary>
        public PfeltCargo(PfeltTypeEnum type, string nr, string navn, int avsluttet, int godkjent, int overfort, bool aktivt, DateTime? aktivtFraDato, DateTime? aktivtTilDato, bool isNew = false)
        {
            _type = type;
            _nr = nr;
            _navn = navn;
            _avsluttet = avsluttet;
            _godkjent = godkjent;
            _overfort = overfort;
            _isChanged = false;
            _aktivt = aktivt;
            _aktivtFraDato = aktivtFraDato;
            _aktivtTilDato = aktivtTilDato;
            _isNew = isNew;
        }

        public PfeltTypeEnum Type
        {
            get { return _type; }
            set
            {
                // Comparing first keeps IsChanged false when a property is set to the value it
                // already holds.
                if (value != _type)
                {
                    _type = value;
                    _isChanged = true;
                }
            }
        }

        public string Nr
        {
            // Reading throws NullReferenceException while _nr is null, as it is after the
            // parameterless constructor until Nr is set. A 25-character number reads as its first
            // 20 characters.
            get { return _nr.Length <= MaxNrLength ? _nr : _nr.Substring(0, MaxNrLength); }
            set
            {
                // The comparison uses the full stored text, not the shortened value the getter
                // returns.
                if (value != _nr)
                {
                    _nr = value;
                    _isChanged = true;
                }
            }
        }
        public string Navn
        {
            // Same rule as Nr with an 80-character limit, and the same null behavior after the
            // parameterless constructor.
            get { return _navn.Length <= MaxNavnLength ? _navn : _navn.Substring(0, MaxNavnLength); }
            set
            {
                if (value != _navn)
                {
                    _navn = value;
                    _isChanged = true;
                }
            }
        }
        public int Avsluttet
        {
            get { return _avsluttet; }
            set
            {
                if (value != _avsluttet)
                {
                    _avsluttet = value;
                    _isChanged = true;
                }
            }
        }
        public int Godkjent
        {
            get { return _godkjent; }
            set
            {
                if (value != _godkjent)
                {
                    _godkjent = value;
                    _isChanged = true;
                }
            }
        }
        public int Overfort
        {
            get { return _overfort; }
            set
            {
                if (value != _overfort)
                {
                    _overfort = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// These setters assign directly with no comparison, so IsChanged can be put back to false.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public bool Aktivt
        {
            get
            {
                return _aktivt;
            }

            set
            {
                if (value != _aktivt)
                {
                    _aktivt = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime? AktivtFraDato
        {
            get
            {
                return _aktivtFraDato;
            }

            set
            {
                // Nullable comparison: a change from null to a date, or back, counts as a change,
                // while two equal dates do not.
                if (value != _aktivtFraDato)
                {
                    _aktivtFraDato = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime? AktivtTilDato
        {
            get
            {
                return _aktivtTilDato;
            }

            set
            {
                if (value != _aktivtTilDato)
                {
                    _aktivtTilDato = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Time parts are dropped and a missing bound becomes DateTime.MinValue or MaxValue. A
        /// bound on day D at 18:00 still admits any time on day D. When Aktivt is false the result
        /// is false whatever the dates.
        /// </summary>
        public bool AktivtPaaDato(DateTime date)
        {
            if (!_aktivt) return false;

            date = date.Date;

            var fra = _aktivtFraDato.HasValue ? _aktivtFraDato.Value.Date : DateTime.MinValue;
            var til = _aktivtTilDato.HasValue ? _aktivtTilDato.Value.Date : DateTime.MaxValue;

            bool withinValidRange = date >= fra && date <= til;
            return withinValidRange;
        }

        public override string ToString()
        {
            // Uses the raw fields, so Nr and Navn appear here untruncated.
            return String.Format("{0}: {1} - {2}", _type.ToString(), _nr, _navn);
        }
    }
}
