/*
 * Holds one category selection for a numbered column of a setup and tracks whether any of its
 * three values has changed. Each property setter compares the new value with the stored one and
 * raises the change flag only on a real difference. The flag then stays true until IsChanged is
 * set directly.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    [Serializable]
    public class SetupCategorySelectionCargo
    {
        /// <summary>
        /// -1 means not set for ids and column number.
        /// </summary>
        private int _setupId = -1;
        private int _columnNo = -1;
        private int _categoryId = -1;
        private bool _isChanged = false;

        public SetupCategorySelectionCargo() { }

        public SetupCategorySelectionCargo(int setupId, int columnNo, int categoryId)
        {
            // Assigning the fields rather than the properties keeps construction from counting as
            // a change, so a new instance reports IsChanged false.
            _setupId = setupId;
            _columnNo = columnNo;
            _categoryId = categoryId;
            _isChanged = false;
        }

        public int SetupId
        {
            get
            {
                return _setupId;
            }
            set
            {
                // The flag is raised only on a real change, but the value is always assigned.
                if (_setupId != value)
                {
                    _isChanged = true;
                }
                _setupId = value;
            }
        }

        public int CategoryId
        {
            get
            {
                return _categoryId;
            }
            set
            {
                // Setting CategoryId from 3 to 3 leaves the flag as it was, while 3 to 5 raises
                // it.
                if (_categoryId != value)
                {
                    _isChanged = true;
                }
                _categoryId = value;
            }
        }

        public int ColumnNo
        {
            get
            {
                return _columnNo;
            }
            set
            {
                if (_columnNo != value)
                {
                    _isChanged = true;
                }
                _columnNo = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            // This setter is the only way to clear the flag, because the other setters never lower
            // it.
            set
            {
                _isChanged = value;
            }
        }
    }
}
