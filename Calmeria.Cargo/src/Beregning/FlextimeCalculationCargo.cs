using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// A means of modifying the flextime with a percentage, by a fixed value or
    /// applying a time table to look up fixed values (for adding to flextimes).
    /// </summary>
    [Serializable]
    public class FlextimeCalculationCargo : IPersistable, IDisplayItem
    {
        private readonly int _calculationFlextimeNr;
        private readonly string _calculationFlextimeName;
        private readonly int _flextimeUpdate;
        private readonly int _flexType;
   
        /// <summary>
        /// Default constructor marks the object as new.
        /// </summary>
        public FlextimeCalculationCargo()
        {
            // These objects are built with the default constructor. All the read-only fields stay
            // at zero or null, and they cannot be set afterwards.
            IsNew = true;
        }

        /// <summary>
        /// Constructor with parameters used by the data interface to create a fully defined 
        /// object from persistent data.
        /// </summary>
        /// <param name="calculationFlextimeNr"></param>
        /// <param name="calculationFlextimeName"></param>
        /// <param name="calculationFlextimeWourkHourLength"></param>
        /// <param name="flextimeBasedOn"></param>
        /// <param name="flextimeUpdate"></param>
        /// <param name="flexType"></param>
        public FlextimeCalculationCargo(int calculationFlextimeNr, string calculationFlextimeName,
                                   int calculationFlextimeWourkHourLength, DateTime flextimeBasedOn, int flextimeUpdate, 
                                   int flexType)
        {
            // calculationFlextimeWourkHourLength and flextimeBasedOn are accepted but never
            // stored, so no property exposes them.
            _calculationFlextimeNr = calculationFlextimeNr;
            _calculationFlextimeName = calculationFlextimeName;
            _flextimeUpdate = flextimeUpdate;
            _flexType = flexType;
            
            IsNew = false;
            IsChanged = false;
        }

                #region IPersistable Members

        /// <summary>
        /// Flag whether or not this item has unpersisted changes.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Flag whether or not this item has already been persisted.
        /// </summary>
        public bool IsNew { get; set; }


        #endregion

        #region Properties
        /// <summary>
        /// A unique reference number used to lookup the reference on balances.
        /// </summary>
        public int CalculationFlextimeNr
        {
            get { return _calculationFlextimeNr; }
        }

        /// <summary>
        /// The name of the flextime calculation reference, which will be used for displaying
        /// to the user.
        /// </summary>
        public string CalculationFlextimeName
        {
            get { return _calculationFlextimeName; }
        }

        /// <summary>
        /// Defines a percentage or a fixed value to add to the flextime, which can
        /// be based in calculation type 18, 19, 20. This behavior is maintained by the stored procedure.
        /// </summary>
        public int FlextimeUpdate
        {
            get { return _flextimeUpdate; }
        }

        /// <summary>
        /// Defines whether or not the value is a fixed value or a percent based update.
        /// </summary>
        public int FlexType
        {
            get { return _flexType; }
        }

        #endregion

        /// <summary>
        /// Simply an alias for a listbox value to be used when binding
        /// data. By delivering multiple options the class can be used
        /// with multiple different controls.
        /// </summary>
        public int Value
        {
            // Value and DisplayText return the same fields as CalculationFlextimeNr and
            // CalculationFlextimeName, so a list box binding shows the same data.
            get { return _calculationFlextimeNr; }
        }

        /// <summary>
        /// Simply an alias for a name property for display to the user.
        /// </summary>
        public string DisplayText
        {
            get { return _calculationFlextimeName; }
        }
    }
}
