using Calmeria.Cargo;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using wtLicenseManager;

namespace Calmeria.Licensing
{
    /// <summary>
    /// Answers licence questions within one transaction: reads the stored licence string and the
    /// licensed customer, as SikkerhetService does, and asks wtLicenseManager. A licence that does
    /// not validate licenses nothing.
    /// </summary>
    public class LicenseRepository
    {
        private readonly ITransactionHelper _transaction;

        public LicenseRepository(ITransactionHelper transaction)
        {
            _transaction = transaction;
        }

        public bool HasLicense(LicenseKeys module)
        {
            return IsLicensed(module);
        }

        /// <summary>
        /// Changing a day's production definition comes with the production module and is switched
        /// on by the ProduksjonError03 setting, as WorkScheduleOverviewService reads it for a roster
        /// change.
        /// </summary>
        public bool HasLicense(ImplementedFeature feature)
        {
            return IsLicensed(LicenseKeys.produksjon)
                && new GrunndataService().GetWtSystemValue(wtSystemNokkelEnum.ProduksjonError03, _transaction)?.Enabled == true;
        }

        private bool IsLicensed(LicenseKeys key)
        {
            var licenseString = new TilgangskontrollSqlDB().GetLicenceString(_transaction);
            var kunde = new GrunndataService().HentWTSystemVerdi(wtSystemNokkelEnum.kunde_navn, _transaction);
            return new wtLicenseManager.wtLicenseManager(kunde, licenseString).IsLicensed(key, null);
        }
    }
}
