/*
 * Decrypts an encrypted XML license string with a fixed key and checks whether the root element's
 * "kunde" attribute matches the customer name, storing the outcome in Status. The feature and
 * employee-count queries decrypt and reparse the license into the shared XmlDocument on every
 * call. They read the license only when Status is Valid, and otherwise return false or 0.
 * Assigning a different Customer reruns the customer check.
 */
using System;
using System.Xml;
using Cryptograph;

namespace wtLicenseManager
{
	/// <summary>
	/// Each member name is used verbatim as the child element name looked up under the license
	/// root, so renaming a member changes which element is read.
	/// </summary>
	public enum LicenseKeys
	{
        antall_ansatte_grunnmodul,
        antall_ansatte_mintid,
        antall_ansatte_prosjektfordeling,
        antall_ansatte_produksjon,
        engelsk_versjon,
        plugin,
        grunnmodul,
        mintid,
        prosjektfordeling,
        produksjon,
        eksport,
        phoneSwitchBoard,
        MpsErp,
        mobileregistration,
        import,
        antall_ansatte_office,
        office,
        antall_ansatte_mintid_mobile,
        mintid_mobile,
        staffing,
        number_of_employees_staffing
    }
    public class wtLicenseManager
    {
        /// <summary>
        /// None holds until validation runs, NotFound means an empty license string, and NotValid
        /// covers a missing or different customer attribute.
        /// </summary>
        public enum LicenseStatus
        {
            None,
            Valid,
            NotValid,
            NotFound
        }
        private string _customer = string.Empty;
        private const string _cryptKey = "<crypt-key>";
        private readonly string _licenceString = string.Empty;
        private readonly XmlDocument _doc = new XmlDocument();
        private readonly EncryptorProvider crypt = new EncryptorProvider();

        /// <summary>
        /// Current validation status of license data
        /// </summary>
        public LicenseStatus Status { get; private set; } = LicenseStatus.None;

        public string Customer
        {
            get => _customer;
            set
            {
                // Only a changed name triggers revalidation, so assigning the same name keeps the
                // current Status.
                if (_customer != value)
                {
                    _customer = value;
                    Status = ValidateCustomer(_customer);
                }
            }
        }

        private LicenseStatus Validate()
        {
            // An empty license string returns NotFound before any decryption is attempted.
            if (_licenceString == string.Empty)
                return LicenseStatus.NotFound;
            return ValidateCustomer(_customer);
        }

        private LicenseStatus ValidateCustomer(string Customer)
        {
            _doc.LoadXml(crypt.Decrypt(_licenceString, _cryptKey));
            try
            {
                var attr = _doc.DocumentElement.Attributes["kunde"];
                // The attribute is trimmed on both ends and the customer name only at the end, and
                // both are lowercased. For example, attribute " Acme " and customer "acme  " give
                // Valid, while customer " acme" gives NotValid because its leading space remains.
                return attr.Value.Trim().ToLower() == Customer.TrimEnd().ToLower() ? LicenseStatus.Valid : LicenseStatus.NotValid;
            }
            catch(NullReferenceException)
            {
                // A missing root element or "kunde" attribute causes a null dereference, which is
                // reported as NotValid instead of propagating.
                return LicenseStatus.NotValid;
            }
        }
        /// <summary>
        /// The license string stays empty here, so Status remains None until validation runs.
        /// </summary>
        public wtLicenseManager()
        {
            Status = LicenseStatus.None;
        }

        public wtLicenseManager(string customer, string licenceString)
        {
            _licenceString = licenceString;
            _customer = customer;
            Status = Validate();
        }

        /// <summary>
        /// Returns 0 when Status is not Valid or the element is absent; otherwise the element text
        /// is parsed as an int.
        /// </summary>
        public int GetNumberOfEmployee(LicenseKeys key)
        {
            int numberOfEmployees = 0;
            if (Status == LicenseStatus.Valid)
            {
                _doc.LoadXml(crypt.Decrypt(_licenceString, _cryptKey));
                var value = _doc.DocumentElement.SelectSingleNode(key.ToString());
                numberOfEmployees = value == null ? 0 : int.Parse(value.InnerText);
            }
            return numberOfEmployees;
        }

        /// <summary>
        /// Flag keys parse the element text as a bool and ignore value. Count keys compare the
        /// licensed count with value parsed as an int: element "25" with value "20" gives true, and
        /// with value "30" gives false.
        /// </summary>
        public bool IsLicensed(LicenseKeys key, string value)
        {            
            bool licensed = false;
            if (Status == LicenseStatus.Valid)
            {
                _doc.LoadXml(crypt.Decrypt(_licenceString, _cryptKey));
                var val = _doc.DocumentElement.SelectSingleNode(key.ToString());
                // A missing element leaves licensed false for every key.
                if (val != null)
                    switch (key)
                    {
                        case LicenseKeys.engelsk_versjon:
                        case LicenseKeys.plugin:
                        case LicenseKeys.grunnmodul:
                        case LicenseKeys.mintid:
                        case LicenseKeys.prosjektfordeling:
                        case LicenseKeys.produksjon:
                        case LicenseKeys.eksport:
                        case LicenseKeys.phoneSwitchBoard:
                        case LicenseKeys.MpsErp:
                        case LicenseKeys.mobileregistration:
                        case LicenseKeys.import:
                        case LicenseKeys.office:
                        case LicenseKeys.mintid_mobile:
                        case LicenseKeys.staffing:
                            licensed = bool.Parse(val.InnerText);
                            break;
                        case LicenseKeys.antall_ansatte_grunnmodul:
                        case LicenseKeys.antall_ansatte_mintid:
                        case LicenseKeys.antall_ansatte_prosjektfordeling:
                        case LicenseKeys.antall_ansatte_produksjon:
                        case LicenseKeys.antall_ansatte_office:
                        case LicenseKeys.antall_ansatte_mintid_mobile:
                        case LicenseKeys.number_of_employees_staffing:
                            licensed = int.Parse(val.InnerText) >= int.Parse(value);
                            break;
                    }
            }
            return licensed;
        }
    }
}
