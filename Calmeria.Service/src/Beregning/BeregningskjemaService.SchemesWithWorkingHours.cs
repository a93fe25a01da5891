/*
 * Builds, inside a transaction, one cargo per scheme from the SQL layer, pairing its working-hour
 * start entries with end entries. Entries with TimeTypeNr 100 are starts. Each start's end is the
 * first entry in the scheme's Times that IsNextWorkingHoursEndThatsLaterThanTheStart accepts. One
 * start without an end aborts the whole listing with an application exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RestSharp.Extensions;
using SupportLibrary;
using SupportLibrary.Data;
using Calmeria.Cargo;
using SupportLibrary.Exceptions;

using Calmeria.Cargo.Beregning;
using Calmeria.DataAccess;
using Calmeria.Resources;

namespace Calmeria.Service.Beregning
{
    public partial class BeregningskjemaService : AbstractService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<SchemeWithWorkingHoursCargo> ListSchemesWithWorkingHours(List<int> schemaIds, ITransactionHelper transaction)
        {
            // The query and the mapping both run in the delegate given to TransactionWrapper. The
            // final ToList forces every mapping, and any thrown exception, before the wrapper
            // returns.
            return DataHelper.TransactionWrapper(
                transaction,
                t => _beregningskjemaSqlDb
                    .ListSchemesWithWorkingHoursByIdOrAll(schemaIds, t)
                    .Select(scheme =>
                    {
                        var schemeWorkingHours = scheme.Times
                            .Where(timeCargo => timeCargo.TimeTypeNr == 100);

                        // A scheme with no start entries gets a cargo built without a zone list.
                        if (!schemeWorkingHours.Any())
                        {
                            return new SchemeWithWorkingHoursCargo(scheme.Id, scheme.Name, scheme.ShortName, scheme.WorkHours);
                        }

                        var workingZonesList = schemeWorkingHours.Select((workHoursStart) =>
                        {
                            // Find scans Times in list order and returns the first match, or null
                            // if none, so the chosen end depends on that order.
                            var nextWorkHours = scheme.Times.Find(c =>
                                IsNextWorkingHoursEndThatsLaterThanTheStart(c, workHoursStart));

                            if (nextWorkHours == null)
                            {
                                throw new WinTidApplicationException(WinTid.FailedToFindAbsenceZoneEnd)
                                {
                                    ResourceName = nameof(WinTid.FailedToFindAbsenceZoneEnd)
                                };
                            }

                            var workingHoursEnd = nextWorkHours;

                            return new SchemeWorkingHoursZoneCargo(workHoursStart, workingHoursEnd);
                        }).ToList();

                        return new SchemeWithWorkingHoursCargo(scheme.Id, scheme.Name, scheme.ShortName, scheme.WorkHours,
                            workingZonesList);
                    })
                    .ToList());
        }
        /// <summary>
        /// Each member except Unkown pairs a start relation (on or after) with an end relation (on,
        /// before or after).
        /// </summary>
        public enum ZoneComparisonEnum
        {
            StartsOnEndsOn,
            StartsOnEndsBefore,
            StartsOnEndsAfter,
            StartsAfterEndsOn,
            StartsAfterEndsBefore,
            StartsAfterEndsAfter,
            Unkown
        }
    }
}
