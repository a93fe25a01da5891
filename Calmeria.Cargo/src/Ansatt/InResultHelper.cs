/*
 * Finds the position that directly comes before or after a given position among an employee's
 * positions, reporting the match through an out parameter. Both methods first search the current
 * position's correlation chain for a position whose dates meet the current one with a gap of
 * exactly one day. If that fails and the caller allows it, they search other chains in the same
 * company and accept a match only when exactly one exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Ansatt
{
    public static class InResultHelper
    {
        /// <summary>
        /// Returns true with the position that ends the day before the current one starts, or false
        /// with null.
        /// </summary>
        public static bool TryGetUnambiguousPriorPosition(IEnumerable<EmployeePositionCargo> positions,
                                                          long currentPositionId,
                                                          bool includePositionsInAllChains,
                                                          out EmployeePositionCargo unambiguousPriorPosition)
        {
            var employeePositions = positions.ToList();
            unambiguousPriorPosition = null;
            // Single throws if currentPositionId is absent or appears more than once in the list.
            var currentPosition = employeePositions.Single(x => x.PositionId == currentPositionId);

            // Chain match: same correlation id and an end date one day before the current start.
            // For example, a current start of 2020-03-01 matches an end of 2020-02-29. DateTime
            // equality includes time of day, so both values must have matching times.
            // SingleOrDefault throws if two chain positions qualify.
            EmployeePositionCargo priorPosition = employeePositions.SingleOrDefault(x =>
            {
                return (x.CorrelationId == currentPosition.CorrelationId)
                       && (x.EndDate.AddDays(1) == currentPosition.StartDate);
            });
            if (priorPosition != null)
            {
                unambiguousPriorPosition = priorPosition;
                return true;
            }

            // Without cross-chain search, a missing chain neighbour ends the search with false.
            if (!includePositionsInAllChains)
            {
                return false;
            }

            var positionsInSameCompany
                = employeePositions.Where(x =>
                                          {
                                              // Cross-chain candidates have a different or missing
                                              // correlation id, the same CompanyId, and the same
                                              // one-day adjacency as the chain match.
                                              return ((x.CorrelationId == null)
                                                      || (x.CorrelationId != currentPosition.CorrelationId))
                                                     && ((x.CompanyId == currentPosition.CompanyId)
                                                         && (x.EndDate.AddDays(1) == currentPosition.StartDate));
                                          }).ToList();

            // Only a single candidate counts as unambiguous; two or more leave the out value null.
            switch (positionsInSameCompany.Count)
            {
                case 0:
                    return false;

                case 1:
                    unambiguousPriorPosition = positionsInSameCompany.Single();
                    return true;

                default:
                    // Multiple matches found, it's not completely unambiguous.
                    return false;
            }
        }

        /// <summary>
        /// Mirror of the prior search. Returns true with the position that starts the day after the
        /// current one ends, or false with null.
        /// </summary>
        public static bool TryGetUnambiguousNextPosition(IEnumerable<EmployeePositionCargo> positions,
                                                         long currentPositionId,
                                                         bool includePositionsInAllChains,
                                                         out EmployeePositionCargo unambiguousNextPosition)
        {
            var employeePositions = positions.ToList();
            unambiguousNextPosition = null;
            var currentPosition = employeePositions.Single(x => x.PositionId == currentPositionId);

            EmployeePositionCargo nextPosition = employeePositions.SingleOrDefault(x =>
            {
                // For example, a current end of 2021-06-30 matches a start of 2021-07-01. In this
                // chain step, positions with IsDeleted set are skipped.
                return (x.CorrelationId == currentPosition.CorrelationId)
                       && ((x.StartDate.AddDays(-1) == currentPosition.EndDate)
                           && !x.IsDeleted);
            });

            if (nextPosition != null)
            {
                unambiguousNextPosition = nextPosition;
                return true;
            }

            if (!includePositionsInAllChains)
            {
                return false;
            }

            var positionsInSameCompany
                = employeePositions.Where(x =>
                                          {
                                              return ((x.CorrelationId == null)
                                                      || (x.CorrelationId != currentPosition.CorrelationId))
                                                     && ((x.CompanyId == currentPosition.CompanyId)
                                                         && (x.StartDate.AddDays(-1) == currentPosition.EndDate));
                                          }).ToList();

            switch (positionsInSameCompany.Count)
            {
                case 0:
                    return false;

                case 1:
                    unambiguousNextPosition = positionsInSameCompany.Single();
                    return true;

                default:
                    // Multiple matches found, it's not completely unambiguous.
                    return false;
            }
        }
    }
}
