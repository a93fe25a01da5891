/*
 * Holds one history entry of a sick-leave case: a title, a text, who created it and when, tied to
 * a deadline id. The parameterless constructor marks the entry new with id 0, and the full
 * constructor marks it as not new and unchanged. Each setter raises IsChanged only when the value
 * differs and never clears it.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class SyketilfelleHistorikkCargo : IPersistable
    {
        /// <summary>
        /// Readonly, so the id can come only from the full constructor; an entry built with the
        /// parameterless constructor keeps id 0.
        /// </summary>
        private readonly int _syketilfelleHistorikkId;

        private int _syketilfelleFristId;
        private string _tittel;
        private string _tekst;
        /// <summary>
        /// The creation time defaults to PublicConstants' minimum value when not given.
        /// </summary>
        private DateTime _opprettet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _opprettetAv;

        #region Constructor
        public SyketilfelleHistorikkCargo()
        {
            IsNew = true;
        }

        public SyketilfelleHistorikkCargo(int syketilfelleHistorikkId, int syketilfelleFristId, string tittel, string tekst, DateTime opprettet, string opprettetAv)
        {
            _syketilfelleHistorikkId = syketilfelleHistorikkId;
            _syketilfelleFristId = syketilfelleFristId;
            _tittel = tittel;
            _tekst = tekst;
            _opprettet = opprettet;
            _opprettetAv = opprettetAv;
            IsNew = false;
            IsChanged = false;
        }
        #endregion

        #region Properties
        public int SyketilfelleHistorikkId { get { return _syketilfelleHistorikkId; } }
        public int SyketilfelleFristId
        {
            get { return _syketilfelleFristId; }
            set
            {
                if (_syketilfelleFristId != value)
                {
                    IsChanged = true;
                }
                _syketilfelleFristId = value;
            }
        }
        public string Tittel
        {
            get { return _tittel; }
            set
            {
                // String != compares by value, so assigning equal text does not mark a change;
                // null compared with null is also equal.
                if (_tittel != value)
                {
                    IsChanged = true;
                }
                _tittel = value;
            }
        }
        public string Tekst
        {
            get { return _tekst; }
            set
            {
                if (_tekst != value)
                {
                    IsChanged = true;
                }
                _tekst = value;
            }
        }
        public DateTime Opprettet
        {
            get { return _opprettet; }
            set
            {
                // DateTime != compares ticks only, so the same instant with a different Kind still
                // counts as equal.
                if (_opprettet != value)
                {
                    IsChanged = true;
                }
                _opprettet = value;
            }
        }
        public string OpprettetAv
        {
            get { return _opprettetAv; }
            set
            {
                if (_opprettetAv != value)
                {
                    IsChanged = true;
                }
                _opprettetAv = value;
            }
        }
        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
        #endregion
    }
}
