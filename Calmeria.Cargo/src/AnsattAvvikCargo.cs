/*
 * Holds one record keyed by AnsattNr and AvvikNr over a FraDato–TilDato range and tracks edits
 * through a dirty flag. Each setter raises _isChanged only when the value really differs, while
 * the constructors leave it false. The IDateIntervalSplittable members let interval-splitting code
 * cut a record into pieces before, inside and after a DateTimeInterval, or move it to another
 * position id. Each piece is a deep copy of the passed cargo with GroupingGuid cleared.
 * GetAuditData and ListPropertiesExcludedFromAudit supply the audit log with the property values
 * and the names to skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using SupportLibrary;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers.CargoInterval;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AnsattAvvikCargo : IDateIntervalSplittable<AnsattAvvikCargo>, IAuditable
    {
        /// <summary>
        /// Sentinel defaults mark an instance made by the parameterless constructor as unfilled:
        /// -1, the WinTid minimum date, int.MinValue and double.MinValue.
        /// </summary>
        private long _ansattNr = -1;
        private DateTime _fraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The WinTid minimum date is also one of the values HasEndDate treats as "no end", so a
        /// fresh instance counts as open-ended.
        /// </summary>
        private DateTime _tilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _avvikNr = int.MinValue;
        private string _avvikType;
        private bool _avvikFlagg;
        private bool _overfort;
        private double _avvikVerdi = double.MinValue;
        private bool _useHourlyWageRule;
        private bool _isChanged;
        private string _externalId;
        private Guid _groupingGuid;
        private AbsenceDateType _dateType;

        /// <summary>
        /// Leaves the sentinels in place with _isChanged false, so later setter calls with real
        /// values mark the instance changed.
        /// </summary>
        public AnsattAvvikCargo() { }

        /// <summary>
        /// Assigns the fields directly rather than through the setters, so a freshly built record
        /// reports IsChanged false.
        /// </summary>
        public AnsattAvvikCargo(
            long ansattNr,
            int avvikNr,
            DateTime fraDato,
            DateTime tilDato,
            string avvikType,
            double avvikVerdi,
            bool avvikFlagg,
            bool overfort,
            bool useHourlyWageRule,
            string externalId,
            Guid groupingGuid,
            AbsenceDateType dateType
        )
        {
            _ansattNr = ansattNr;
            _avvikNr = avvikNr;
            _fraDato = fraDato;
            _tilDato = tilDato;
            _avvikType = avvikType;
            _avvikVerdi = avvikVerdi;
            _avvikFlagg = avvikFlagg;
            _overfort = overfort;
            _useHourlyWageRule = useHourlyWageRule;
            _externalId = externalId;
            _groupingGuid = groupingGuid;
            _dateType = dateType;
            _isChanged = false;
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                    _isChanged = true;
                _ansattNr = value;
            }
        }

        public DateTime FraDato
        {
            get { return _fraDato; }
            set
            {
                if (_fraDato != value)
                    _isChanged = true;
                _fraDato = value;
            }
        }

        public DateTime TilDato
        {
            get { return _tilDato; }
            set
            {
                if (_tilDato != value)
                    _isChanged = true;
                _tilDato = value;
            }
        }

        public int AvvikNr
        {
            get { return _avvikNr; }
            set
            {
                if (_avvikNr != value)
                    _isChanged = true;
                _avvikNr = value;
            }
        }

        public bool AvvikFlagg
        {
            get { return _avvikFlagg; }
            set
            {
                if (_avvikFlagg != value)
                    _isChanged = true;
                _avvikFlagg = value;
            }
        }

        public bool Overfort
        {
            get { return _overfort; }
            set
            {
                if (_overfort != value)
                    _isChanged = true;
                _overfort = value;
            }
        }

        public double AvvikVerdi
        {
            get { return _avvikVerdi; }
            set
            {
                // Uses IsEqualToWithinTolerance rather than != because the value is a double.
                if (!_avvikVerdi.IsEqualToWithinTolerance(value))
                    _isChanged = true;
                _avvikVerdi = value;
            }
        }


        public string AvvikType
        {
            get { return _avvikType; }
            set
            {
                if (_avvikType != value)
                    _isChanged = true;
                _avvikType = value;
            }
        }

        /// <summary>
        /// Derived from AvvikType: true only for "A". Setting false always writes "F", so a record
        /// whose type is null or any other code reads false, and setting false turns it into "F".
        /// Writing goes through AvvikType, so change tracking applies.
        /// </summary>
        public bool FastFravaer
        {
            get { return _avvikType == "A"; }
            set { AvvikType = (value == true ? "A" : "F"); }
        }

        public bool UseHourlyWageRule
        {
            get { return _useHourlyWageRule; }
            set
            {
                if (_useHourlyWageRule != value)
                    _isChanged = true;
                _useHourlyWageRule = value;
            }
        }

        public string ExternalId
        {
            get { return _externalId; }
            set
            {
                if (_externalId != value)
                    _isChanged = true;
                _externalId = value;
            }
        }

        /// <summary>
        /// Marks the record changed on every assignment, even with the same value, so each clone
        /// method below, which assigns Guid.Empty, returns a changed record.
        /// </summary>
        public Guid GroupingGuid
        {
            get { return _groupingGuid; }
            set
            {
                _isChanged = true;
                _groupingGuid = value;
            }
        }

        public AbsenceDateType DateType
        {
            get { return _dateType; }
            set
            {
                if (_dateType != value)
                    _isChanged = true;
                _dateType = value;
            }
        }

        /// <summary>
        /// Not passed on by Copy and not change-tracked.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Goes through the full constructor, so the copy starts with IsChanged false and
        /// IsReadOnly false whatever the source had.
        /// </summary>
        public AnsattAvvikCargo Copy()
        {
            return new AnsattAvvikCargo(
                                        _ansattNr,
                                        _avvikNr,
                                        _fraDato,
                                        _tilDato,
                                        _avvikType,
                                        _avvikVerdi,
                                        _avvikFlagg,
                                        _overfort,
                                        _useHourlyWageRule,
                                        _externalId,
                                        _groupingGuid,
                                        _dateType
                                       );
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;

                return false;
            }
            // Lets callers clear the flag, for example after saving, since nothing in this class
            // resets it.
            set
            {
                _isChanged = value;
            }
        }

        public override string ToString() { return string.Format("ansattnr: {0} fradato: {1} avviknr: {2}", _ansattNr, _fraDato, AvvikNr); }

        /// <summary>
        /// Returns true for null. ExternalId, GroupingGuid, DateType and Overfort are not compared.
        /// AvvikType is compared only through FastFravaer, so types "F" and null count as equal.
        /// </summary>
        public bool IsDifferentFrom(AnsattAvvikCargo from)
        {
            if (from == null)
                return true;
            if (AnsattNr != from.AnsattNr) return true;
            if (AvvikFlagg != from.AvvikFlagg) return true;
            if (AvvikNr != from.AvvikNr) return true;
            if (!AvvikVerdi.IsEqualToWithinTolerance(from.AvvikVerdi)) return true;
            if (FastFravaer != from.FastFravaer) return true;
            if (FraDato != from.FraDato) return true;
            if (TilDato != from.TilDato) return true;
            if (UseHourlyWageRule != from.UseHourlyWageRule) return true;
            return false;
        }

        /// <summary>
        /// False when TilDato holds any of three "no end" sentinels: the WinTid minimum, the WinTid
        /// maximum or DateTime.MinValue.
        /// </summary>
        public bool HasEndDate()
        {
            return !(TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || TilDato == PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() || TilDato == DateTime.MinValue);
        }

        #region IDateIntervalSplittable

        public DateTime FromDate
        {
            get { return FraDato; }
        }

        public DateTime ToDate
        {
            get { return TilDato; }
        }

        /// <summary>
        /// Maps an open end to DateTime.MaxValue.Date so comparisons against an interval end treat
        /// the record as running on forever.
        /// </summary>
        public DateTime SanitizedToDate
        {
            get
            {
                if (!HasEndDate())
                {
                    return DateTime.MaxValue.Date;
                }
                return ToDate;
            }
        }

        /// <summary>
        /// Copies the passed cargo, not this instance, and moves the copy to positionId by writing
        /// it into AnsattNr.
        /// </summary>
        public IDateIntervalSplittable<AnsattAvvikCargo> GetCloneOfCargoUsingPosition(IDateIntervalSplittable<AnsattAvvikCargo> cargo, long positionId)
        {
            var newAvvik = (cargo as AnsattAvvikCargo).DeepCopy();
            newAvvik.AnsattNr = positionId;
            newAvvik.GroupingGuid = Guid.Empty;
            return newAvvik;
        }

        /// <summary>
        /// Builds the piece that lies after the interval, starting the day after interval.End at
        /// midnight and keeping TilDato. Example: record from day 1 to day 31, interval from day 10
        /// to day 20, piece from day 21 to day 31.
        /// </summary>
        public IDateIntervalSplittable<AnsattAvvikCargo> GetCloneOfCargoOutsideIntervalFromStart(IDateIntervalSplittable<AnsattAvvikCargo> cargo, DateTimeInterval interval)
        {
            var newAvvik = (cargo as AnsattAvvikCargo).DeepCopy();
            newAvvik.GroupingGuid = Guid.Empty;
            newAvvik.FraDato = interval.End.AddDays(1).Date;
            return newAvvik;
        }

        /// <summary>
        /// Builds the piece that lies before the interval, ending the day before interval.Start. If
        /// that falls before FraDato it is clamped to FraDato. Example: record from day 15,
        /// interval starting day 10, day 9 clamps to day 15, giving a one-day piece. No .Date is
        /// applied here, so any time part of interval.Start is kept.
        /// </summary>
        public IDateIntervalSplittable<AnsattAvvikCargo> GetCloneOfCargoOutsideIntervalFromEnd(IDateIntervalSplittable<AnsattAvvikCargo> cargo, DateTimeInterval interval)
        {
            var newAvvik = (cargo as AnsattAvvikCargo).DeepCopy();
            newAvvik.TilDato = interval.Start.AddDays(-1);
            if (newAvvik.TilDato < newAvvik.FraDato)
                newAvvik.TilDato = newAvvik.FraDato;
            newAvvik.GroupingGuid = Guid.Empty;
            return newAvvik;
        }

        /// <summary>
        /// Clamps both ends to the interval. SanitizedToDate makes an open-ended record get
        /// interval.End as TilDato. Example: record from day 1 with no end, interval from day 10 to
        /// day 20, piece from day 10 to day 20. AnsattNr changes only when positionId is given.
        /// </summary>
        public IDateIntervalSplittable<AnsattAvvikCargo> GetCloneOfCargoWithinInterval(IDateIntervalSplittable<AnsattAvvikCargo> cargo, DateTimeInterval interval, long? positionId = null)
        {
            var avvik = (cargo as AnsattAvvikCargo).DeepCopy();
            if (avvik.FromDate < interval.Start)
                avvik.FraDato = interval.Start;
            if (avvik.SanitizedToDate > interval.End)
                avvik.TilDato = interval.End;
            avvik.GroupingGuid = Guid.Empty;
            if (positionId != null)
                avvik.AnsattNr = (long)positionId;
            return avvik;
        }

        #endregion

        #region LoggableLibrary

        /// <summary>
        /// Takes the property dictionary from GetProperties and wraps the StartDate entry in
        /// DateTime1900. The cast requires that entry to hold a DateTime.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            var data = this.GetProperties();
            if (data.ContainsKey(AuditLogDataKey.StartDate)) //Patch due to complexities with the category of the absence
                data[AuditLogDataKey.StartDate] = new DateTime1900((DateTime)data[AuditLogDataKey.StartDate]);
            return data;
        }

        /// <summary>
        /// These names are left out of the audit data: the type code, the raw and sanitized dates,
        /// and DateType.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            return new[]
                   {
                       nameof(this.AvvikType),
                       nameof(this.FraDato),
                       nameof(this.TilDato),
                       nameof(this.SanitizedToDate),
                       nameof(this.DateType)
                   };
        }

        #endregion
    }
}
