/*
 * Stores and reads a single date through GrunndataService's wt_system key-value store.
 * SaveCutoffDate writes the date part as text, or deletes the key when given null. GetCutoffDate
 * turns the stored text back into a date. Both run in the caller's transaction, or in one of their
 * own when none is given.
 */
using System;
using System.Globalization;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Grunndata
{
    /// <summary>
    /// The cut-off date of the employee snapshot import, kept in wt_system.snapshot_cutoff_date as
    /// an invariant yyyy-MM-dd date. No value means no cut-off.
    /// </summary>
    internal class YearCalendarSnapshotRepository
    {
        private readonly GrunndataService _grunndataService = new GrunndataService();

        internal void SaveCutoffDate(DateTime? cutoffDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                if (cutoffDate.HasValue)
                {
                    _grunndataService.SaveWtSystemValue(new WtSystemCargo(wtSystemNokkelEnum.snapshot_cutoff_date,
                        cutoffDate.Value.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), t);
                }
                else
                {
                    GrunndataService.DeleteWtSystemValue(wtSystemNokkelEnum.snapshot_cutoff_date, t);
                }
            });
        }

        internal DateTime? GetCutoffDate(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var stored = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.snapshot_cutoff_date, t);
                // A missing row and a blank value both read as no cut-off, so clearing the key and
                // saving whitespace give the same null.
                if (stored == null || string.IsNullOrWhiteSpace(stored.Value))
                {
                    return (DateTime?)null;
                }
                // Parsed with the invariant culture so the stored yyyy-MM-dd text reads the same
                // on any server locale; .Date drops any time part.
                if (DateTime.TryParse(stored.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime cutoffDate))
                {
                    return cutoffDate.Date;
                }
                // Text that does not parse throws rather than returning null, so a damaged value
                // is never read as "no cut-off".
                throw new WinTidApplicationException("wt_system." + wtSystemNokkelEnum.snapshot_cutoff_date + " is set to an invalid date: '" + stored.Value + "'");
            });
        }
    }
}
