/*
 * Persistable range of schema numbers, FromNr to ToNr, with a description and an id. Each setter
 * sets the change flag only when the new value differs, and IsNew holds while the id is -1.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;
    using Felles;

    [Serializable]
    public class SchemaSeriesCargo : IPersistable
    {
        private int _fromNr;
        private bool _isChanged;
        /// <summary>
        /// -1 means not yet stored. Both the field initializer and the parameterless constructor
        /// set it, so IsNew is true until a real id is assigned.
        /// </summary>
        private long _schemarSeriesID = -1;
        private string _description = string.Empty;
        private int _toNr;

        public SchemaSeriesCargo()
        {
            _schemarSeriesID = -1;
        }

        public SchemaSeriesCargo(long schemarSeriesID, string description, int fromNr, int toNr)
        {
            _schemarSeriesID = schemarSeriesID;
            _description = description;
            _fromNr = fromNr;
            _toNr = toNr;
            // Set explicitly so that an object built from stored values starts out unchanged.
            _isChanged = false;
        }

        public bool IsNew => _schemarSeriesID == -1;

        public bool IsChanged
        {
            get => _isChanged;
            set => _isChanged = value;
        }

        public long SchemarSeriesID
        {
            get => _schemarSeriesID;
            set
            {
                // Assigning a real id in place of -1 both marks the object changed and turns IsNew
                // false.
                if(_schemarSeriesID != value) _isChanged = true;
                _schemarSeriesID = value;
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if(_description != value) _isChanged = true;
                _description = value;
            }
        }

        public int FromNr
        {
            get => _fromNr;
            set
            {
                // No ordering between FromNr and ToNr is enforced here; each end can be set on its
                // own.
                if(_fromNr != value) _isChanged = true;

                _fromNr = value;
            }
        }

        public int ToNr
        {
            get => _toNr;
            set
            {
                if(_toNr != value) _isChanged = true;

                _toNr = value;
            }
        }
    }
}
