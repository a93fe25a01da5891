/*
 * Holds a wage type table: a number, a name and a RelationCargoList of LonnartCargo entries.
 * Change tracking covers the number, the name and assignment of the list, but not edits inside the
 * list. Clone copies the table and clones each entry into a new list. Equals compares table
 * numbers only.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata {
    [Serializable()]
    public class LonnsartTabellCargo : IPersistable, ICloneable, IAuditable, IEquatable<LonnsartTabellCargo> {
        private int _lonnsartTabellNr = Int32.MinValue;
        private string _lonnsartTabellNavn = string.Empty;
        private bool _isChanged;
        private bool _isNew;

        /// <summary>
        /// Starts as an empty list, so a newly constructed table does not begin with a null entry
        /// list.
        /// </summary>
        private RelationCargoList<LonnartCargo> _lonnartCargo = new RelationCargoList<LonnartCargo>();

        public LonnsartTabellCargo() { _isNew = true; }

        public LonnsartTabellCargo(int lonnsartTabellNr, string lonnsartTabellNavn) {
            _lonnsartTabellNr = lonnsartTabellNr;
            _lonnsartTabellNavn = lonnsartTabellNavn;
            _isChanged = false;
            _isNew = false;
        }

        public int LonnsartTabellNr {
            get { return _lonnsartTabellNr; }
            set {
                if (_lonnsartTabellNr != value) {
                    _isChanged = true;
                }
                _lonnsartTabellNr = value;
            }
        }

        public string LonnsartTabellNavn {
            get { return _lonnsartTabellNavn; }
            set {
                if (_lonnsartTabellNavn != value) {
                    _isChanged = true;
                }
                _lonnsartTabellNavn = value;
            }
        }

        /// <summary>
        /// The setter compares the new list with the held one using !=. Adding, removing or editing
        /// entries inside the existing list never touches _isChanged, which is all that IsChanged
        /// returns.
        /// </summary>
        public RelationCargoList<LonnartCargo> LonnartCargo {
            get { return _lonnartCargo; }
            set {
                if (_lonnartCargo != value) {
                    _isChanged = true;
                }
                _lonnartCargo = value;
            }
        }

        public bool IsChanged {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// MemberwiseClone alone would leave the copy sharing the source's list, so a fresh list is
        /// filled with a clone of each entry. Assigning it through the LonnartCargo property runs
        /// the setter, which compares it with the shared list using != and can raise the clone's
        /// changed flag.
        /// </summary>
        public object Clone() {
            var tempLonnsartTabellNavn = (LonnsartTabellCargo)MemberwiseClone();
            var tempLonnartCargo = new RelationCargoList<LonnartCargo>();
            foreach (LonnartCargo lc in _lonnartCargo) {
                tempLonnartCargo.Add((LonnartCargo)lc.Clone());
            }
            tempLonnsartTabellNavn.LonnartCargo = tempLonnartCargo;

            return tempLonnsartTabellNavn;
        }

        /// <summary>
        /// Example: two tables numbered 4 are equal even with different names or entries. A null
        /// other gives false, because the int is compared with a null int?.
        /// </summary>
        public bool Equals(LonnsartTabellCargo other) {
            return (LonnsartTabellNr == other?.LonnsartTabellNr);
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData() {
            return this.GetProperties();
        }

        /// <summary>
        /// Returns an empty array, so no property is named for exclusion.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit() {
            return new string[] { };
        }
    }
}
