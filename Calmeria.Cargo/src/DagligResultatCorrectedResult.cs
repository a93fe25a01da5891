/*
 * Holds an employee's corrected end-of-day result for one date, in hours and in days, and
 * implements IPersistable. Setters set the change flag only when the value actually differs, and
 * the two doubles are compared within a tolerance rather than exactly. IsNew starts true, and
 * nothing in this class changes it.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class DagligResultatCorrectedResult : IPersistable
    {
        //Table: DagligResultatKorrigert
        //Pk: AnsattNr, Dato
        //=================
        // Common Attributes -> From DagligResultatKortInfo and ResultatCargo
        //=================
        protected Int64 _ansattNr = -1;
        /// <summary>
        /// AnsattNr starts at -1 and Dato at the support library's WinTid minimum, so a fresh
        /// object has neither part of its AnsattNr, Dato key filled in.
        /// </summary>
        protected DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        //KorrigertResultat
        //Corrected result based on end of day
        protected Double _korrigertResultat = 0;

        //KorrigertResultatDager
        //Corrected result in days based on end of day
        protected Double _korrigertResultatDager = 0;

        //IsNew Property
        public bool IsNew { get; set; } = true;

        //IsChanged 
        protected bool _isChanged = false;

        #region Properties and Methods

        /// <summary>
        /// The fields are protected, so a derived class can write them directly without setting
        /// IsChanged.
        /// </summary>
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

        //Dato=Date of workday
        public DateTime Dato
        {
            get { return _dato; }
            set
            {
                if (value != _dato)
                {
                    _dato = value;
                    _isChanged = true;
                }
            }
        }
        public Double KorrigertResultat
        {
            get { return _korrigertResultat; }
            set
            {
                // IsEqualToWithinTolerance from SupportLibrary.Extensions decides equality here. A
                // recalculated value that differs from the stored one only within that tolerance
                // is not stored and does not set IsChanged.
                if (!_korrigertResultat.IsEqualToWithinTolerance(value))
                {
                    _korrigertResultat = value;
                    _isChanged = true;
                }
            }
        }

        public Double KorrigertResultatDager
        {
            get { return _korrigertResultatDager; }
            set
            {
                if (!_korrigertResultatDager.IsEqualToWithinTolerance(value))
                {
                    _korrigertResultatDager = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                    return true;
                else
                    return false;
            }
            set { _isChanged = value; }
        }
        #endregion
    }
}
