/*
 * Checks that IsJobStatusActivated reports the Arbeid status as active when the
 * allow_job_working_status setting is true, and as inactive when the settings contain no such key.
 */
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Service.Jobb;
using Xunit;

namespace Backend.Tests.Service.Jobb
{
    public class JobbServiceTests
    {
        [Fact]
        public void TheWorkingStatusIsActivatedByItsSetting()
        {
            var settings = new Dictionary<wtSystemNokkelEnum, WtSystemCargo>
            {
                { wtSystemNokkelEnum.allow_job_working_status, new WtSystemCargo(wtSystemNokkelEnum.allow_job_working_status, true) }
            };

            Assert.True(new JobbService().IsJobStatusActivated(JobbStatusEnum.Arbeid, settings));
            // An empty settings dictionary, with the key missing, leaves the status inactive.
            Assert.False(new JobbService().IsJobStatusActivated(JobbStatusEnum.Arbeid, new Dictionary<wtSystemNokkelEnum, WtSystemCargo>()));
        }
    }
}
