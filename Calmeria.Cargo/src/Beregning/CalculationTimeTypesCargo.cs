using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// The CalculationTimeTypesCargo explains the values for 
    /// calculation types described in the documentation.
    /// </summary>
    [Serializable]
    public class CalculationTimeTypesCargo : IPersistable
    {
        private int _berTidsTyperNr;
        private bool _paakrevetKategori;
        private int _defaultKategori;
        private string _berTidsTyperNavn = string.Empty;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CalculationTimeTypesCargo()
        {
        }

        /// <summary>
        /// Constructor with params used by the DataInterface/Database.get
        /// </summary>
        /// <param name="berTidsTyperNr">Calculation Type = int</param>
        /// <param name="berTidsTyperNavn">Calculation Name; typically the gettext label.</param>
        /// <param name="paakrevetKategori">Specifying whether or not a category is required for a given calculation.</param>
        /// <param name="defaultKategori">The id of a category to use by the user interface as the default.</param>
        public CalculationTimeTypesCargo(int berTidsTyperNr, string berTidsTyperNavn, bool paakrevetKategori, int defaultKategori)
        {
            // IsChanged is cleared after the fields are assigned, so constructing from stored data
            // starts the object clean.
            _berTidsTyperNr = berTidsTyperNr;
            _berTidsTyperNavn = berTidsTyperNavn;
            _paakrevetKategori = paakrevetKategori;
            _defaultKategori = defaultKategori;
            IsChanged = false;
        }

        /// <summary>
        /// The calculation type, referring to BerTidsTyper: 11, 12, 13, 14, 22 etc.
        /// </summary>
        public int BerTidsTyperNr
        {
            get { return _berTidsTyperNr; }
            set
            {
                // IsChanged is set only when the value really differs. BerTidsTyperNavn is
                // compared as a string value, so the same text does not mark a change.
                if (_berTidsTyperNr != value)
                    IsChanged = true;
                _berTidsTyperNr = value;
            }
        }

        /// <summary>
        /// Calculation type name. Can also be assigned a translated value
        /// by the client.
        /// </summary>
        public string BerTidsTyperNavn
        {
            get { return _berTidsTyperNavn; }
            set
            {
                if (_berTidsTyperNavn != value)
                    IsChanged = true;
                _berTidsTyperNavn = value;
            }
        }

        /// <summary>
        /// Indicates whether or not a category must also be present when work is registered
        /// for this calculation type.
        /// </summary>
        public bool PaakrevetKategori
        {
            get { return _paakrevetKategori; }
            set
            {
                if (_paakrevetKategori != value)
                    IsChanged = true;
                _paakrevetKategori = value;
            }
        }

        /// <summary>
        /// The default category to use for this calculation type.
        /// </summary>
        public int DefaultKategori
        {
            get { return _defaultKategori; }
            set
            {
                if (_defaultKategori != value)
                    IsChanged = true;
                _defaultKategori = value;
            }
        }

        /// <summary>
        /// Whether or not this is a new reference or just an update of an existing data.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Normally this is specified by -1, for an unknown time
        /// reference.
        /// </summary>
        public bool IsNew => _berTidsTyperNr == -1;

        private CalculationTimesTypes? _originalTypeId;
        private CalculationTimesTypes? _typeId;

        /// <summary>
        /// The form the user interface gets: number, name and the type as a CalculationTimesTypes
        /// value, without the category fields.
        /// </summary>
        public CalculationTimeTypesCargo(int id, string name, CalculationTimesTypes originalTypeId, CalculationTimesTypes typeId)
            : this(id, name, false, int.MinValue)
        {
            _originalTypeId = originalTypeId;
            _typeId = typeId;
        }

        public int Id => BerTidsTyperNr;

        public string Name => BerTidsTyperNavn;

        /// <summary>
        /// The time type as an enum value; unless the constructor gave one, the type the number
        /// stands for.
        /// </summary>
        public CalculationTimesTypes OriginalTypeId => _originalTypeId ?? (CalculationTimesTypes)_berTidsTyperNr;

        public CalculationTimesTypes TypeId => _typeId ?? (CalculationTimesTypes)_berTidsTyperNr;
    }
}
