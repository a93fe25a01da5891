/*
 * Returns the result of an absence check to the caller: whether saving should be aborted, a user
 * message and whether to show it, and a second message and flag for saving anyway. Each setter
 * sets the change flag only when the value actually differs.
 */
using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Summary description for ReturCargoFravaerSjekk.
	/// </summary>
	[Serializable()]
	public class ReturCargoFravaerSjekk
	{
		private bool _avbrytLagring;
		private string _brukerMelding;
        private string _userMessageSaveAnyway;
		private bool _visMelding;
        private bool _continueAnyway;
		private bool _isChanged = false;

		public ReturCargoFravaerSjekk()
		{
		}

		/// <summary>
		/// Sets only three fields; UserMessageSaveAnyway stays null and ContinueAnyway stays false
		/// until set, and the change flag starts cleared.
		/// </summary>
		public ReturCargoFravaerSjekk(bool avbrytLagring, string brukermelding, bool visMelding)
		{
			this._avbrytLagring = avbrytLagring;
			this._brukerMelding = brukermelding;			
			this._visMelding = visMelding;
			this._isChanged = false;
		}
	
		public bool AvbrytLagring
		{
			get
			{
				return (this._avbrytLagring);
			}
			set
			{
				if(_avbrytLagring != value)
					_isChanged = true;
				
				_avbrytLagring = value;				
			}
		}

        public bool VisMelding
		{
			get
			{
				return (this._visMelding);
			}
			set
			{
				if(_visMelding != value)
					_isChanged = true;
				
				_visMelding = value;				
			}
		}

		public bool ContinueAnyway
		{
			get
			{
				return (this._continueAnyway);
			}
			set
			{
				if(_continueAnyway != value)
					_isChanged = true;

				_continueAnyway = value;				
			}
		}

		public string UserMessageSaveAnyway
		{
			get
			{
				return (this._userMessageSaveAnyway);
			}
			set
			{
				if(_userMessageSaveAnyway != value)
					_isChanged = true;
			
				_userMessageSaveAnyway = value;				
			}
		}

		public string Brukermelding
		{
			get
			{
				return (this._brukerMelding);
			}
			set
			{
				if(_brukerMelding != value)
					_isChanged = true;
				
				_brukerMelding = value;				
			}
		}

        public bool IsChanged
        {    
            get
            {
                // Returns the private flag as it is; callers can also clear it through the setter
                // below.
                if (_isChanged)
                    return (true);
                else
                    return (false);
            }    
            set
            {
                 _isChanged = value;
            }
        }

	}
}
