/*
 * Carries one correction row for the cost center report on top of the inherited result fields,
 * tagged as JobResultCargoEnum.Korreksjon, and tracks edits in an IsChanged flag. The correction
 * setters raise the flag only when the new value differs. The constructors write fields directly,
 * so a freshly built row starts unchanged.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class CostCenterReportCorrectionsCargo : CostCenterReportResultsBaseCargo
    {
        private double _korreksjonsverdi;
        private bool _isChanged;
        private string _aarsakstekst = "";
        /// <summary>
        /// Starts at 2 for the parameterless constructor, and the full constructor overwrites it
        /// with its argument.
        /// </summary>
        private int _korreksjonsType = 2;
        private string _brukerId = "";
        private DateTime _korreksjonOpprettet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public CostCenterReportCorrectionsCargo()
        {
            _resultatType = JobResultCargoEnum.Korreksjon;
        }

        /// <summary>
        /// Assigns its own backing fields and the fields inherited from
        /// CostCenterReportResultsBaseCargo directly rather than through the setters, so building a
        /// row never marks it changed.
        /// </summary>
        public CostCenterReportCorrectionsCargo(
				long ansattNr,
				DateTime dato,
				long jobbNr,
				int kategoriNr,
				double korreksjonsverdi,
				string aarsakstekst,
                int korreksjonsType,
                string brukerId,
                DateTime korreksjonOpprettet,
				string sorteringsFelt1,
				string sorteringsFelt2,
				string sorteringsFelt3,
				string sorteringsFelt4,
				string sorteringsFelt5)
        {
            _ansattNr = ansattNr;
            _dato = dato;
            _jobbNr = jobbNr;
            _kategoriNr = kategoriNr;
            _aarsakstekst = aarsakstekst;
            _korreksjonsverdi = korreksjonsverdi;
            _korreksjonsType = korreksjonsType;
            _brukerId = brukerId;
            _korreksjonOpprettet = korreksjonOpprettet;
            _sortingField1 = sorteringsFelt1;
            _sortingField2 = sorteringsFelt2;
            _sortingField3 = sorteringsFelt3;
            _sortingField4 = sorteringsFelt4;
            _sortingField5 = sorteringsFelt5;
            _isChanged = false;
            _resultatType = JobResultCargoEnum.Korreksjon;
        }

        public int KorreksjonsTypeNr
        {
            get { return _korreksjonsType; }
            set
            {
                if (value != _korreksjonsType)
                {
                    _korreksjonsType = value;
                    _isChanged = true;
                }
            }
        }

        public double Korreksjonsverdi
        {
            get { return _korreksjonsverdi; }
            set 
            {
                // Compares with a tolerance. If the value is 2.0 and 2.000005 is set, the
                // difference of 0.000005 is not above 0.00001, so neither the value nor the flag
                // changes.
                if (Math.Abs(value - _korreksjonsverdi) > 0.00001)
                {
                    _korreksjonsverdi = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime KorreksjonOpprettet
        {
            get { return _korreksjonOpprettet; }
            set
            {
                if (value != _korreksjonOpprettet)
                {
                    _korreksjonOpprettet = value;
                    _isChanged = true;
                }
            }
        }

        public String BrukerId
        {
            get { return _brukerId; }
            set
            {
                // Unlike the number and date setters, the two string setters always store the
                // value, but they raise the flag only when the text differs. The != operator on
                // strings compares contents, and going from "" to null counts as a change.
                if (_brukerId != value)
                {
                    _isChanged = true;
                }
                _brukerId = value;
            }
        }

        public String Aarsaktekst
        {
            get { return _aarsakstekst; }
            set
            {
                if (_aarsakstekst != value)
                {
                    _isChanged = true;
                }
                _aarsakstekst = value;
            }
        }

        /// <summary>
        /// Assigning false here is the only way to clear the flag after an edit, because the
        /// setters above never reset it.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                {
                    return true;
                }
                return false;
            }
            set { _isChanged = value; }
        }
    }
}
