/*
 * Checks two scheduler paths. One is which stored programs GetProgramsToRun picks for a given
 * server at a fixed run time. The other is whether a failing table-wise deletion of time data
 * fails the run. Program builds an interval program that differs only in its number, server, last
 * run and name. The deletion test calls a private static method by reflection inside
 * OwnTransaction.Run, so its database access throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.Service.WintidScheduler;
using Xunit;

namespace Backend.Tests.Service.Scheduler
{
    public class WintidSchedulerServiceTests
    {
        /// <summary>
        /// A fixed run time, so that each program's due check does not depend on when the test
        /// runs.
        /// </summary>
        private static readonly DateTime RunTime = new DateTime(2024, 3, 4, 12, 0, 0);

        // An interval program: due when LastRun plus the interval is not after the run time.
        private static ProgramCargo Program(int number, string server, DateTime lastRun, string name = "Beregningsprogram")
        {
            // The last argument, 60, is the interval. With it, a last run two hours before RunTime
            // is due and one ten minutes before is not.
            return new ProgramCargo(number, server, ProgramRunOnceEnum.Interval, DateTime.MinValue, DateTime.MinValue, 0,
                false, false, false, false, false, false, false, name, "PT", 0, DateTime.MinValue, DateTime.MinValue,
                0, 0, 0, null, null, null, lastRun, false, 60);
        }

        [Fact]
        public void GetProgramsToRun_PicksOnlyDueProgramsOfThisServer()
        {
            // Stored programs, as the scheduler loads them.
            var programs = new GeneriskIdOgCargoListe<int, ProgramCargo>(new Dictionary<int, ProgramCargo>
            {
                { 1, Program(1, "appserver", RunTime.AddHours(-2)) },
                { 2, Program(2, "APPSERVER", RunTime.AddMinutes(-10)) },
                { 3, Program(3, "otherserver", RunTime.AddHours(-2)) },
                { 4, Program(4, "APPSERVER", RunTime.AddHours(-2), "NoSuchProgram") }
            });

            // Only program 1 is picked. Its server name differs from "AppServer" only in case,
            // while program 2 is not yet due, program 3 is on another server and program 4 has an
            // unknown name.
            var due = new WintidSchedulerService().GetProgramsToRun("AppServer", RunTime, programs);

            Assert.Equal(new[] { 1 }, due.Select(p => p.ProgramNumber).ToArray());
        }

        [Fact]
        public void AFailedTableWiseDeletionOfTimeDataFailsTheRun()
        {
            var delete = typeof(ProgramRunnerService).GetMethod("RunDeleteTimeDataByTable", BindingFlags.NonPublic | BindingFlags.Static);

            // The method is static, so Invoke gets a null target. Its failure arrives wrapped in a
            // TargetInvocationException.
            OwnTransaction.Run(() => Assert.Throws<TargetInvocationException>(() => delete.Invoke(null, new object[] { new DateTime(2024, 1, 1) })));
        }
    }
}
