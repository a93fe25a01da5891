/*
 * Holds one notification setting of an application setup: a notification type, an on/off flag and
 * the setup it belongs to. Every property setter sets the change flag only when the new value
 * differs from the stored one. Neither constructor touches the flag, so a freshly built object
 * reports IsChanged as false until a property actually changes.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Cargoklasse som holder tabellen APPLIKASJONOPPSETT_NOT sitt innhold.
	/// </summary>
    [Serializable]
    public class ApplikasjonOppsettNotifCargo
    {

        #region Private Variabler

        /// <summary>
        /// Starts at -1 when the parameterless constructor is used; the other constructor
        /// overwrites it.
        /// </summary>
        private int _id = -1;
        private int _setupId;
        private short _notificationType;
        private bool _enabled;
        private bool _isChanged;

        #endregion


        #region Konstruktører

        public ApplikasjonOppsettNotifCargo()
        {
        }

        /// <summary>
        /// Assigns the fields directly instead of going through the setters, so loading values here
        /// leaves IsChanged false.
        /// </summary>
        public ApplikasjonOppsettNotifCargo(int id, int setupId, short notificationType, bool enabled)
        {
            _id = id;
            _setupId = setupId;
            _notificationType = notificationType;
            _enabled = enabled;
        }

        #endregion


        #region Public
        public int Id
        {
            get { return _id; }
            set
            {
                // Assigning the value already stored leaves IsChanged as it was.
                if (value != _id)
                {
                    _id = value;
                    _isChanged = true;
                }
            }
        }

        public int SetupId
        {
            get { return _setupId; }
            set
            {
                if (value != _setupId)
                {
                    _setupId = value;
                    _isChanged = true;
                }
            }
        }

        public short NotificationType
        {
            get { return _notificationType; }
            set
            {
                if (value != _notificationType)
                {
                    _notificationType = value;
                    _isChanged = true;
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            get { return _isChanged; }

            // Unlike the other setters, this one assigns without comparing, so callers can set the
            // flag back to false.
            set
            {
                _isChanged = value;
            }
        }

        #endregion


    }
}
