using System;
using Calmeria.Cargo.Beregning;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class CalculationExtraReducedCargo : Calmeria.Cargo.Felles.IPersistable
    {
        readonly int _CalculationExtraReducedID;
        /// <summary>
        /// Int32.MinValue marks a value that was never set.
        /// </summary>
        int _CalculationExtrasID = Int32.MinValue;
        int _CategoryNr = Int32.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationExtraReducedCargo"/> class.
        /// </summary>
        public CalculationExtraReducedCargo()
        {
            IsChanged = false;
            // An ID of -1 is what makes IsNew true. The ID is readonly, so the object stays new
            // for its whole lifetime.
            _CalculationExtraReducedID = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationExtraReducedCargo"/> class.
        /// </summary>
        /// <param name="CalculationExtraReducedID">The calculation extra reduced ID.</param>
        /// <param name="CalculationExtrasID">The calculation extra ID.</param>
        /// <param name="CategoryNr">The category number.</param>
        public CalculationExtraReducedCargo(int CalculationExtraReducedID, int CalculationExtrasID, int CategoryNr)
        {
            // private fields        
            _CalculationExtraReducedID = CalculationExtraReducedID;
            _CalculationExtrasID = CalculationExtrasID;
            _CategoryNr = CategoryNr;
            IsChanged = false;
        }

        /// <summary>
        /// Gets the ID of this CalculationExtraReducedCargo.
        /// </summary>
        /// <value>The ID of this CalculationExtraReducedCargo.</value>
        public int CalculationExtraReducedID { get { return _CalculationExtraReducedID; } }

        /// <summary>
        /// Gets or sets the CalculationExtrasID.
        /// </summary>
        /// <value>The CalculationExtrasID.</value>
        public int CalculationExtrasID
        {
            get { return _CalculationExtrasID; }
            set
            {
                // Setting the same value again does not mark the object as changed.
                if (_CalculationExtrasID != value) { IsChanged = true; }
                _CalculationExtrasID = value;
            }
        }

        /// <summary>
        /// Gets or sets the CategoryNr.
        /// </summary>
        /// <value>The CategoryNr.</value>
        public int CategoryNr
        {
            get { return _CategoryNr; }
            set
            {
                if (_CategoryNr != value) { IsChanged = true; }
                _CategoryNr = value;
            }
        }

        #region Felles.IPersistable Members

        public bool IsChanged { get; set; }

        public bool IsNew { get { return (_CalculationExtraReducedID == -1); } }

        #endregion
    }
}
