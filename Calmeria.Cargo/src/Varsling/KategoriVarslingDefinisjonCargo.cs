/*
 * Defines the alert limits for one category within a setup and tracks edits. Each setter marks the
 * object changed only when the new value differs, so assigning the same value leaves IsChanged
 * false. The full constructor ends unchanged, and callers reset the flag through IsChanged's
 * setter.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class KategoriVarslingDefinisjonCargo
    {
        /// <summary>
        /// Integer fields keep Int32.MinValue, Navn stays null and IsChanged is false.
        /// </summary>
        public KategoriVarslingDefinisjonCargo()
        {
			
        }
		
        public KategoriVarslingDefinisjonCargo(Int32 oppsettId, Int32 kategoriNr, string navn, SjekkVerdiTypeEnum sjekkVerdiType, Int32 verdiStorreEnn, Int32 verdiMindreEnn, bool sendEmailNotification)
        {
            _oppsettId = oppsettId;
            _kategoriNr = kategoriNr;
            _navn = navn;
            _sjekkVerdiType = sjekkVerdiType;
            _verdiStorreEnn = verdiStorreEnn;
            _verdiMindreEnn = verdiMindreEnn;
            _sendEmailNotification = sendEmailNotification;
			// The fields are set directly, bypassing the setters, so a freshly built object is not
			// marked changed.
			_isChanged = false;
        }

        #region Public Properties

		public Int32 OppsettId
		{
			get { return _oppsettId; }
			set
			{
				if (value != _oppsettId)
				{
					_oppsettId = value;
					_isChanged = true;
				}
			}
		}

		public Int32 KategoriNr
		{
			get { return _kategoriNr; }
			set
			{
				if (value != _kategoriNr)
				{
					_kategoriNr = value;
					_isChanged = true;
				}
			}
		}
		
		public string Navn
		{
			get { return _navn; }
			set
			{
				// String != compares text, so an equal string held in a different instance does
				// not mark a change.
				if (value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}

		public SjekkVerdiTypeEnum SjekkVerdiType
		{
			get { return _sjekkVerdiType; }
			set
			{
				if (value != _sjekkVerdiType)
				{
					_sjekkVerdiType = value;
					_isChanged = true;
				}
			}
		}

		public Int32 VerdiStorreEnn
		{
			get { return _verdiStorreEnn; }
			set
			{
				if (value != _verdiStorreEnn)
				{
					_verdiStorreEnn = value;
					_isChanged = true;
				}
			}
		}

		public Int32 VerdiMindreEnn
		{
			get { return _verdiMindreEnn; }
			set
			{
				if (value != _verdiMindreEnn)
				{
					_verdiMindreEnn = value;
					_isChanged = true;
				}
			}
		}

		public bool SendEmailNotification
		{
			get { return _sendEmailNotification; }
			set
			{
				if (value != _sendEmailNotification)
				{
					_sendEmailNotification = value;
					_isChanged = true;
				}
			}
		}

        /// <summary>
        /// Writable so callers can reset the flag, for example to false; the getter only reports
        /// the stored value.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        #endregion

        #region Private Fields

        private string _navn;
        private SjekkVerdiTypeEnum _sjekkVerdiType;
        private bool _sendEmailNotification;
        private bool _isChanged;
        /// <summary>
        /// Int32.MinValue is what the integer fields hold until a constructor or setter assigns
        /// them.
        /// </summary>
        private Int32 _oppsettId = Int32.MinValue;
        private Int32 _kategoriNr = Int32.MinValue;
        private Int32 _verdiStorreEnn = Int32.MinValue;
        private Int32 _verdiMindreEnn = Int32.MinValue;

        #endregion
    }
}
