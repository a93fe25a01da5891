/*
 * Checks that ResultatService.FinnStatusPaaPeriode reports a period as not approved when one of
 * its days has a Godkjent count of zero, even though another day has a count of two. The expected
 * status joins two resource strings with a single space.
 */
using System.Globalization;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat;
using Calmeria.Resources;
using Calmeria.Service;
using Xunit;

namespace Backend.Tests.Service.Resultat
{
    public class ResultatServiceTests
    {
        [Fact]
        public void APeriodWithAnUnapprovedDayIsNotReportedAsApproved()
        {
            var liste = new ResultatPeriodeListe();
            liste.Add(1, new DagligResultatAkkumulertCargo { Godkjent = 2 });
            liste.Add(2, new DagligResultatAkkumulertCargo { Godkjent = 0 });

            var status = new ResultatService().FinnStatusPaaPeriode(PeriodTypeEnum.Period, liste, CultureInfo.InvariantCulture);

            Assert.Equal(WinTid.WinTidBM_Generell_Period + " " + WinTid.WinTidBM_Generell_PeriodeIkkeGodkjent, status);
        }
    }
}
