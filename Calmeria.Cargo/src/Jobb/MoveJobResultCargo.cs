/*
 * Serializable record of a job move: a from-job number with five Pfelt values and a to-job number
 * with five Pfelt values. The fields are set one by one through properties, or all at once by the
 * twelve-argument constructor.
 */
using SupportLibrary.SupportLib;
using System;

namespace Calmeria.Cargo.Jobb
{
    /// <summary>
    /// Klassen brukes på klient for å nullstille cargoen mellom kall mot server, sånn at servercargoen vil leveres med "tomme" elementer dersom de ikke fylles ut av serveren.
    /// </summary>
    [Serializable]
    public class MoveJobResultCargo
    {
        /// <summary>
        /// Keeps the field defaults: long.MinValue for both job numbers and empty strings for all
        /// ten Pfelt values.
        /// </summary>
        public MoveJobResultCargo()
        {
        }

        /// <summary>
        /// Stores every argument as passed. Null strings replace the empty defaults.
        /// </summary>
        public MoveJobResultCargo(long fromJobNr, string fromPfelt1, string fromPfelt2, string fromPfelt3, string fromPfelt4, string fromPfelt5, long toJobNr, string toPfelt1, string toPfelt2, string toPfelt3, string toPfelt4, string toPfelt5)
        {
            _fromJobNr = fromJobNr;
            _fromPfelt1 = fromPfelt1;
            _fromPfelt2 = fromPfelt2;
            _fromPfelt3 = fromPfelt3;
            _fromPfelt4 = fromPfelt4;
            _fromPfelt5 = fromPfelt5;
            _toJobNr = toJobNr;
            _toPfelt1 = toPfelt1;
            _toPfelt2 = toPfelt2;
            _toPfelt3 = toPfelt3;
            _toPfelt4 = toPfelt4;
            _toPfelt5 = toPfelt5;
        }

        /// <summary>
        /// The default for job numbers is long.MinValue, not 0 or -1. Code that checks whether a
        /// number was filled must compare with long.MinValue.
        /// </summary>
        private long _fromJobNr = long.MinValue;
        /// <summary>
        /// Pfelt fields default to an empty string rather than null, so an unfilled value reads as
        /// "".
        /// </summary>
        private string _fromPfelt1 = string.Empty;
        private string _fromPfelt2 = string.Empty;
        private string _fromPfelt3 = string.Empty;
        private string _fromPfelt4 = string.Empty;
        private string _fromPfelt5 = string.Empty;
        private long _toJobNr = long.MinValue;
        private string _toPfelt1 = string.Empty;
        private string _toPfelt2 = string.Empty;
        private string _toPfelt3 = string.Empty;
        private string _toPfelt4 = string.Empty;
        private string _toPfelt5 = string.Empty;

        public long FromJobNr
        {
            get { return _fromJobNr; }
            set { _fromJobNr = value; }
        }
        public string FromPfelt1
        {
            get { return _fromPfelt1; }
            set { _fromPfelt1 = value; }
        }
        public string FromPfelt2
        {
            get { return _fromPfelt2; }
            set { _fromPfelt2 = value; }
        }
        public string FromPfelt3
        {
            get { return _fromPfelt3; }
            set { _fromPfelt3 = value; }
        }
        public string FromPfelt4
        {
            get { return _fromPfelt4; }
            set { _fromPfelt4 = value; }
        }
        public string FromPfelt5
        {
            get { return _fromPfelt5; }
            set { _fromPfelt5 = value; }
        }

        /// <summary>
        /// Each To property mirrors its From counterpart. Nothing links the two sides or checks
        /// that they differ.
        /// </summary>
        public long ToJobNr
        {
            get { return _toJobNr; }
            set { _toJobNr = value; }
        }
        public string ToPfelt1
        {
            get { return _toPfelt1; }
            set { _toPfelt1 = value; }
        }
        public string ToPfelt2
        {
            get { return _toPfelt2; }
            set { _toPfelt2 = value; }
        }
        public string ToPfelt3
        {
            get { return _toPfelt3; }
            set { _toPfelt3 = value; }
        }
        public string ToPfelt4
        {
            get { return _toPfelt4; }
            set { _toPfelt4 = value; }
        }
        public string ToPfelt5
        {
            get { return _toPfelt5; }
            set { _toPfelt5 = value; }
        }

    }
}
