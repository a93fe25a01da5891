/*
 * Holds the connection settings for one API export setup, with simple change tracking for
 * persistence. The parameterless constructor marks a new record, and the full constructor marks a
 * loaded record as neither new nor changed. Every serialized setter raises IsChanged only when the
 * value differs, while the constructor writes fields directly and so never raises it.
 * GetRowsToSendInQuery turns the optional row limit into a batch size.
 */
namespace Calmeria.Cargo.Integration.Export
{
    using ProtoBuf;
    using System;
    using Calmeria.Cargo.Felles;

    [ProtoContract]
    [Serializable]
    public class ApiConfigurationCargo : IPersistable
    {
        private int _setupID;
        private ApiAuthType _authType;
        private bool _isChanged;
        private bool _isNew;
        private string _apiKey;
        private string _url = string.Empty;
        private string _userID = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// int.MinValue means no limit was given; GetRowsToSendInQuery treats it like 0 or any
        /// negative value.
        /// </summary>
        private int _maxNrOfRowsToSendInSingleQuery = int.MinValue;
        /// <summary>
        /// Fields keep their initializers here, so Url, UserId and Password are empty strings while
        /// ApiKey is null.
        /// </summary>
        public ApiConfigurationCargo()
        {
            IsNew = true;
        }

        public ApiConfigurationCargo(
            int setupID, 
            string url, 
            string userId, 
            string password, 
            ApiAuthType authType,
            string apiKey,
			int maxNrOfRowsToSendInSingleQuery
            )
        {
            this._setupID = setupID;
            this._url = url;
            this._userID = userId;
            this._password = password;
            this._authType = authType;
            this._apiKey = apiKey;
			this._maxNrOfRowsToSendInSingleQuery = maxNrOfRowsToSendInSingleQuery;

            IsNew = false;
            IsChanged = false;
        }

        /// <summary>
        /// IsNew and IsChanged carry no ProtoMember, so they are not part of the serialized form.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        [ProtoMember(1)]
        public int SetupID
        {
            get { return _setupID; }
            set
            {
                // Assigning the same value again leaves IsChanged as it was; the flag is only
                // cleared through the IsChanged setter or the full constructor.
                if (_setupID != value)
                    _isChanged = true;

                _setupID = value;
            }
        }

        [ProtoMember(2)]
        public string Url
        {
            get { return _url; }
            set 
            {
                if (_url != value)
                    _isChanged = true;

                _url = value;
            }
        }

        [ProtoMember(3)]
        public string ApiKey
        {
            get { return _apiKey; }
            set
            {
                if (_apiKey != value)
                    _isChanged = true;

                _apiKey = value;
            }
        }

        [ProtoMember(4)]
        public string UserId
        {
            get { return _userID; }
            set 
            {
                if (_userID != value)
                    _isChanged = true;

                _userID = value;
            }
        }

        [ProtoMember(5)]
        public string Password
        {
            get { return _password; }
            set 
            {
                if (_password != value)
                    _isChanged = true;

                _password = value;
            }
        }

        [ProtoMember(6)]
        public ApiAuthType AuthType
        {
            get { return _authType; }
            set
            {
                if (_authType != value)
                    _isChanged = true;

                _authType = value;
            }
        }
        [ProtoMember(7)]
        public int MaxNrOfRowsToSendInSingleQuery
        {
            get { return _maxNrOfRowsToSendInSingleQuery; }
            set
            {
                if (_maxNrOfRowsToSendInSingleQuery != value)
                    _isChanged = true;

                _maxNrOfRowsToSendInSingleQuery = value;
            }
        }

		/// <summary>
		/// A positive limit wins, otherwise the whole set goes in one query: with a limit of 500
		/// and 1200 records it returns 500, and with the int.MinValue default it returns 1200.
		/// </summary>
		public int GetRowsToSendInQuery(int recordCount)
		{
			if (MaxNrOfRowsToSendInSingleQuery > 0)
			{
				return MaxNrOfRowsToSendInSingleQuery;
			}
			else
			{
				return recordCount;
			}
		}

	}
}
