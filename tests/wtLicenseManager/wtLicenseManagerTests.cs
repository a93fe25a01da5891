/*
 * Tests that wtLicenseManager grants nothing without a valid licence. An empty string gives status
 * NotFound, with no key licensed and zero employees for every key. A licence encrypted under a key
 * other than the manager's must not come out Valid.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using Cryptograph;
using Xunit;
using LicenseKeys = wtLicenseManager.LicenseKeys;
using LicenseManager = wtLicenseManager.wtLicenseManager;

namespace Backend.Tests.Licensing
{
    public class wtLicenseManagerTests
    {
        [Fact]
        public void AnEmptyLicenceStringIsNotFoundAndLicensesNothing()
        {
            var manager = new LicenseManager("Sample Kunde AS", string.Empty);

            Assert.Equal(LicenseManager.LicenseStatus.NotFound, manager.Status);
            foreach (LicenseKeys key in Enum.GetValues(typeof(LicenseKeys)))
            {
                // The key name is passed as the failure message, so a failing assertion shows
                // which key granted access.
                Assert.False(manager.IsLicensed(key, "1"), key.ToString());
                Assert.Equal(0, manager.GetNumberOfEmployee(key));
            }
        }

        [Fact]
        public void ALicenceMadeWithAnotherKeyIsNotValid()
        {
            // Built as SikkerhetService.CreateEncryptedLicenseString builds one, but with a key of our own.
            var xmlDocument = new XmlDocument { InnerXml = "<wintid_license></wintid_license>" };
            var recipient = xmlDocument.CreateAttribute("kunde");
            recipient.Value = "Sample Kunde AS";
            xmlDocument.DocumentElement.Attributes.Append(recipient);
            foreach (var key in new[] { LicenseKeys.grunnmodul, LicenseKeys.mintid_mobile, LicenseKeys.staffing })
            {
                var node = xmlDocument.CreateNode(XmlNodeType.Element, key.ToString(), "");
                node.InnerText = bool.TrueString.ToLower();
                xmlDocument.DocumentElement.AppendChild(node);
            }
            // EncryptorProvider encrypts the licence XML under the passphrase "another key". The
            // document otherwise follows the layout of a licence the manager would read.
            string licence = new EncryptorProvider().Encrypt(xmlDocument.InnerXml, "another key");

            LicenseManager manager = null;
            // Record.Exception captures a failure in the constructor instead of failing the test.
            // This lets the assertion below accept either outcome: a thrown CryptographicException
            // or XmlException, or a manager whose status is not Valid.
            Exception refused = Record.Exception(() => manager = new LicenseManager("Sample Kunde AS", licence));

            // The manager's key does not open it: the decryption failure propagates, or the status is not Valid.
            Assert.True(refused is CryptographicException || refused is XmlException || manager.Status != LicenseManager.LicenseStatus.Valid);
        }
    }
}
