using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Service.AbsenceCheck;
using Xunit;

namespace Backend.Tests.Service.AbsenceCheck
{
    public class CheckSickChildTests
    {
        private static AbsenceCheckResultsCargo CheckWithDaysUsed(int daysUsed)
        {
            // The agreement allows 10 sick-child days a year, counted in days (check type 1).
            var agreement = new AbsenceCheckCargo { SickChildCheckType = (int)SyktBarnTypeEnum.SyktBarnIDager, SickChildMaxDays = 10 };
            var employee = new EmployeeCargo { StartDate = new DateTime(2015, 1, 1) };
            var used = Enumerable.Range(0, daysUsed)
                .Select(i => new DagligResultatTabellCargo { AnsattNr = 1, Dato = new DateTime(2024, 2, 1).AddDays(i), KategoriNr = 1010, KorrigertResultat = 7.5, KorrigertResultatDager = 1 })
                .ToList();

            return new CheckSickChild(employee, new DateTime(2024, 5, 2), agreement, null, used, null).PerformAbsenceCheck();
        }

        [Fact]
        public void ADayWithinTheYearlyLimitIsAllowed()
        {
            Assert.Equal(AbsenceCheckReturnValue.Passed, CheckWithDaysUsed(5).AbsenceCheckReturn);
        }

        [Fact]
        public void ADayAfterTheLimitIsUsedUpIsRefused()
        {
            var result = CheckWithDaysUsed(10);

            Assert.Equal(AbsenceCheckReturnValue.RestrictSantity, result.AbsenceCheckReturn);
            Assert.False(string.IsNullOrEmpty(result.MessageForEmployee));
        }
    }
}
