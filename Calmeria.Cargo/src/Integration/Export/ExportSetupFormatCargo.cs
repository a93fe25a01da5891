/*
 * Describes how one field is written by an export setup: which field, its place by order id, fixed
 * length, adjustment, fill character, format string and display filter. Each setter raises the
 * row's own dirty flag on a real change. ExportSetupCargo holds these rows in a relation list and
 * searches their FieldID values. New rows come from the parameterless constructor, while the full
 * constructor marks a row as already stored and unchanged.
 */
using System;

using ProtoBuf;

using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    [ProtoContract]
    public class ExportSetupFormatCargo : IPersistable
    {
        #region Private fields ----------------------------------------
        private int _setupId;
        private int _fieldId;
        private string _fieldFormat = string.Empty;
        /// <summary>
        /// int.MinValue and -1 are the defaults only for rows built with the parameterless
        /// constructor; the full constructor overwrites both.
        /// </summary>
        private int _fixedLength = int.MinValue;
        private int _adjustment = -1;
        private string _fillCharacter = string.Empty;
        private bool _isChanged;
        private bool _isNew;
        private int _fieldOrderId;
        private string _displayFilter;
        #endregion Private fields

        /// <summary>
        /// Marks the row as new; the fields keep their initializers, so format and fill character
        /// start empty and the display filter starts null.
        /// </summary>
        public ExportSetupFormatCargo()
        {
            IsNew = true;
        }
        #region Constructors ------------------------------------------

        /// <summary>
        /// Used for rows loaded from storage: IsNew and IsChanged both start false, and
        /// displayFilter is null when it is omitted.
        /// </summary>
        public ExportSetupFormatCargo(int setupID, int fieldID, string fieldFormat, int fixedLength, int adjustment,
                                      string fillCharacter, int fieldOrderID, string displayFilter = null)
        {
            _setupId = setupID;
            _fieldId = fieldID;
            _fieldFormat = fieldFormat;
            _fixedLength = fixedLength;
            _adjustment = adjustment;
            _fillCharacter = fillCharacter;
            _isNew = false;
            _isChanged = false;
            _fieldOrderId = fieldOrderID;
            _displayFilter = displayFilter;
        }

        #endregion Constructors
        #region Public properties -------------------------------------

        /// <summary>
        /// IsNew and IsChanged have no ProtoMember, so protobuf-net does not carry them; only the
        /// IsChanged setter ever clears the flag.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew;}
            set { _isNew = value;}
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        [ProtoMember(1)]
        public int SetupID
        {
            get { return _setupId;}
            set
            {
                if (_setupId != value)
                {
                    _isChanged = true;
                }
                _setupId = value;
            }
        }

        [ProtoMember(2)]
        public int FieldID
        {
            get { return _fieldId;}
            set
            {
                if (_fieldId != value)
                {
                    _isChanged = true;
                }
                _fieldId = value;
            }
        }

        [ProtoMember(3)]
        public string FieldFormat
        {
            get { return _fieldFormat;}
            set
            {
                if (_fieldFormat != value)
                {
                    _isChanged = true;
                }
                _fieldFormat = value;
            }
        }

        [ProtoMember(4)]
        public int FixedLength
        {
            get { return _fixedLength;}
            set
            {
                if (_fixedLength != value)
                {
                    _isChanged = true;
                }
                _fixedLength = value;
            }
        }

        [ProtoMember(5)]
        public int Adjustment
        {
            get { return _adjustment;}
            set
            {
                if (_adjustment != value)
                {
                    _isChanged = true;
                }
                _adjustment = value;
            }
        }

        [ProtoMember(6)]
        public string FillCharacter
        {
            get { return _fillCharacter;}
            set
            {
                if (_fillCharacter != value)
                {
                    _isChanged = true;
                }
                _fillCharacter = value;
            }
        }

        [ProtoMember(7)]
        public int FieldOrderID
        {
            get { return _fieldOrderId;}
            set
            {
                if (_fieldOrderId != value)
                {
                    _isChanged = true;
                }
                _fieldOrderId = value;
            }
        }

        [ProtoMember(8)]
        public string DisplayFilter
        {
            get { return _displayFilter; }
            set
            {
                if (_displayFilter != value)
                {
                    _isChanged = true;
                }
                _displayFilter = value;
            }
        }

        #endregion Public properties

        public ExportSetupFormatCargo Copy()
        {
            // A shallow copy is enough here because every field is a value type or an immutable
            // string, so the copy can be edited independently.
            return (ExportSetupFormatCargo)MemberwiseClone();
        }

        public override string ToString()
        {
            // A null or whitespace-only format is left out; for example, setup 3, field 11, format
            // "0.00" and order 2 give "Setup id 3, FieldId 11:[0.00]. Order: 2".
            var formattxt = string.IsNullOrWhiteSpace(_fieldFormat) ? string.Empty : string.Format(":[{0}]", _fieldFormat);
            return string.Format("Setup id {0}, FieldId {1}{2}. Order: {3}", _setupId, _fieldId, formattxt, _fieldOrderId);

        }
    }
}
