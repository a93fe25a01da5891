/*
 * Holds one export header or footer field definition and tracks whether it has been edited. The
 * default constructor makes a new row. The full constructor loads an existing row without raising
 * the changed flag. Each contract setter raises _isChanged only when the incoming value differs,
 * and only the IsChanged setter can lower it again. IsNew and IsChanged have no ProtoMember tag,
 * so they are not part of the protobuf contract.
 */
using System;
using ProtoBuf;
using Microsoft.Practices.EnterpriseLibrary.Validation;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// Summary description for ExportSetupHeaderCargo.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ExportSetupHeaderCargo : IPersistable
    {
        #region Private fields ----------------------------------------

        /// <summary>
        /// One header or footer field, set apart by IsFooter. FieldLength int.MinValue and
        /// Adjustment -1 mean "not set".
        /// </summary>
        private int _setupId;
        private int _fieldId;
        private int _fieldOrder;
        private string _fieldFormat = string.Empty;
        private int _fieldLength = int.MinValue;
        private int _adjustment = -1;
        private string _fillCharacter = string.Empty;
        private bool _isFooter;
        private bool _isChanged;
        private bool _isNew;

        #endregion Private fields


        #region Constructors ------------------------------------------

        public ExportSetupHeaderCargo()
        {
            // The IsNew setter only stores the flag. The field initializers above still supply the
            // other defaults, such as an empty FieldFormat.
            IsNew = true;
        }

        /// <summary>
        /// Unlike the other row types, this constructor leaves _isNew false only by default
        /// initialisation.
        /// </summary>
        public ExportSetupHeaderCargo(int setupId, int fieldId, int fieldOrder, string fieldFormat, int fieldLength, int adjustment
            , string fillCharacter, bool isFooter)
        {
            _setupId = setupId;
            _fieldId = fieldId;
            _fieldOrder = fieldOrder;
            _fieldFormat = fieldFormat;
            _fieldLength = fieldLength;
            _adjustment = adjustment;
            _fillCharacter = fillCharacter;
            _isFooter = isFooter;
            // The fields are assigned directly, bypassing the setters, so a loaded row begins
            // unchanged. A null fieldFormat or fillCharacter replaces the empty-string default
            // with null.
            _isChanged = false;
        }
        #endregion Constructors

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// This setter is the only way to clear the flag. After any setter raises it, nothing else
        /// in the class resets it.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value;}
        }

        /// <summary>
        /// The header/footer flag; setting it to a different value marks the row changed.
        /// </summary>
        [ProtoMember(8)]
        public bool IsFooter
        {
            get { return _isFooter;}
            set
            {
                // The flag is raised, never lowered, by a setter. Setting IsFooter to true and
                // then back to false still leaves IsChanged true until a caller resets it.
                if (_isFooter != value)
                {
                    _isChanged = true;
                }
                _isFooter = value;
            }
        }

        /// <summary>
        /// The tags run from 1 to 8, with IsFooter holding 8. The tag numbers fix the protobuf wire
        /// layout, not the order of declaration, so changing a number breaks data serialized under
        /// the old one.
        /// </summary>
        [ProtoMember(1)]
        public int SetupId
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
        public int FieldOrder
        {
            get { return _fieldOrder;}
            set
            {
                if (_fieldOrder != value)
                {
                    _isChanged = true;
                }
                _fieldOrder = value;
            }
        }

        [ProtoMember(4)]
        public string FieldFormat
        {
            get { return _fieldFormat;}
            set
            {
                // This is ordinary string equality, so null and an empty string count as
                // different. Assigning "" to a null FieldFormat marks the row changed.
                if (_fieldFormat != value)
                {
                    _isChanged = true;
                }
                _fieldFormat = value;
            }
        }

        [ProtoMember(5)]
        public int FieldLength
        {
            get { return _fieldLength;}
            set
            {
                // There is no range check. Any int, including a negative value or int.MinValue, is
                // stored, and it marks the row changed if it differs.
                if (_fieldLength != value)
                {
                    _isChanged = true;
                }
                _fieldLength = value;
            }
        }

        [ProtoMember(6)]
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

        [ProtoMember(7)]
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
        
    }
}
