/*
 * Holds one link between an employee number and a job number over a date range, and tracks edits
 * in IsChanged. Each setter raises the flag only when the new value differs, and no setter clears
 * it. Through IDateIntervalSplittable, the GetCloneOf methods deep-copy the given cargo and adjust
 * its dates or AnsattNr on the copy, so a range can be split around an interval or clipped to it.
 * An end date equal to the DATETIME_MINVALUE_FOR_WINTID value is read as an open end:
 * SanitizedToDate and GetJobbTilDato turn it into a far-future date.
 */
using Calmeria.Cargo.Felles;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers.CargoInterval;
using SupportLibrary.SupportLib;
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class AnsattJobbCargo : IPersistable, IDateIntervalSplittable<AnsattJobbCargo>
    {
        /// <summary>
        /// IsNew tests for exactly -1, so assigning AnsattNr any other value makes the object stop
        /// counting as new.
        /// </summary>
        private long _ansattNr = -1;
        private long _jobbNr = int.MinValue;
        /// <summary>
        /// Both dates start at the sentinel; for the end date this means an open end to
        /// SanitizedToDate and GetJobbTilDato.
        /// </summary>
        private DateTime _jobbFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _jobbTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public AnsattJobbCargo()
        {
        }

        public AnsattJobbCargo(long ansattNr, long jobbNr, DateTime fraDato, DateTime tilDato)
        {
            _ansattNr = ansattNr;
            _jobbNr = jobbNr;
            _jobbFraDato = fraDato;
            _jobbTilDato = tilDato;
        }

        public bool IsChanged { get; set; }

        public bool IsNew => _ansattNr == -1;

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                // The flag is raised only on a real change and is never lowered here; only the
                // IsChanged setter can reset it.
                if (value != _ansattNr)
                    IsChanged = true;
                _ansattNr = value;
            }
        }

        public long JobbNr
        {
            get { return _jobbNr; }
            set
            {
                if (value != _jobbNr)
                    IsChanged = true;
                _jobbNr = value;
            }
        }

        public DateTime JobbFraDato
        {
            get { return _jobbFraDato; }
            set
            {
                if (value != _jobbFraDato)
                    IsChanged = true;
                _jobbFraDato = value;
            }
        }

        public DateTime JobbTilDato
        {
            get { return _jobbTilDato; }
            set
            {
                if (value != _jobbTilDato)
                    IsChanged = true;
                _jobbTilDato = value;
            }
        }

        public DateTime FromDate => JobbFraDato;
        public DateTime ToDate => JobbTilDato;
        public DateTime SanitizedToDate
        {
            get
            {
                // Example: an end date equal to the sentinel yields DateTime.MaxValue.Date, so
                // comparisons treat the range as running indefinitely; any other end date is
                // returned as is.
                return ToDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue.Date : ToDate;
            }
        }

        public IDateIntervalSplittable<AnsattJobbCargo> GetCloneOfCargoUsingPosition(IDateIntervalSplittable<AnsattJobbCargo> cargo, long positionId)
        {
            // The copy is made from the parameter, not from this instance. Setters on the copy
            // mark the copy as changed when a value differs.
            var copy = (cargo as AnsattJobbCargo).DeepCopy();
            copy.AnsattNr = positionId;
            return copy;
        }

        public IDateIntervalSplittable<AnsattJobbCargo> GetCloneOfCargoOutsideIntervalFromStart(IDateIntervalSplittable<AnsattJobbCargo> cargo, DateTimeInterval interval)
        {
            var copy = (cargo as AnsattJobbCargo).DeepCopy();
            // This gives the part of the range after the interval. Example: an interval ending 10
            // March 14:00 gives a copy starting 11 March 00:00, with the end date unchanged.
            copy.JobbFraDato = interval.End.AddDays(1).Date;
            return copy;
        }

        public IDateIntervalSplittable<AnsattJobbCargo> GetCloneOfCargoOutsideIntervalFromEnd(IDateIntervalSplittable<AnsattJobbCargo> cargo, DateTimeInterval interval)
        {
            var copy = (cargo as AnsattJobbCargo).DeepCopy();
            // This gives the part before the interval. Example: a job running 1–31 March, split at
            // an interval starting 10 March, gives a copy ending 9 March. The time of day of
            // interval.Start is kept.
            copy.JobbTilDato = interval.Start.AddDays(-1);
            // When the interval starts on or before the job start, the computed end falls before
            // the start. Example: a start of 10 March gives an end of 9 March, which is then
            // raised to 10 March, so the range never runs backwards.
            if (copy.JobbTilDato < copy.JobbFraDato)
            {
                copy.JobbTilDato = copy.JobbFraDato; 
            }
            return copy;
        }

        public IDateIntervalSplittable<AnsattJobbCargo> GetCloneOfCargoWithinInterval(IDateIntervalSplittable<AnsattJobbCargo> cargo, DateTimeInterval interval, long? positionId = null)
        {
            var copy = (cargo as AnsattJobbCargo).DeepCopy();
            if (copy.FromDate < interval.Start)
            {
                copy.JobbFraDato = interval.Start;
            }
            // SanitizedToDate lets an open-ended job count as later than any interval end, so it
            // is clipped to interval.End. Example: job 1 Jan–open, interval 1–31 March gives 1–31
            // March.
            if (copy.SanitizedToDate > interval.End)
            {
                copy.JobbTilDato = interval.End;
            }
            if (positionId.HasValue)
            {
                copy.AnsattNr = positionId.Value;
            }
            return copy;
        }

        public DateTime GetJobbTilDato()
        {
            // Differs from SanitizedToDate only in that the open end maps to DateTime.MaxValue
            // with its time part, not to its date.
            return JobbTilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? JobbTilDato : DateTime.MaxValue;
        }
    }
}
