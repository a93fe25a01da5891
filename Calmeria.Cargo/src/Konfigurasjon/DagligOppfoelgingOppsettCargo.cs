using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calmeria.Cargo.Konfigurasjon
{
    [Serializable]
    public class DagligOppfoelgingOppsettCargo : AbstractGeneriskOppsettCargo
    {       
        /// <summary>
        /// The key strings in these attributes name the stored settings; renaming one stops older
        /// stored values from matching this field.
        /// </summary>
        [KonfigurasjonsFelt("VisUkjenteSomHarStempletBrukersJobber")]
        private readonly GeneriskOppsettCargoVerdi _visUkjenteSomHarStempletBrukersJobber;
        [KonfigurasjonsFelt("TillatVedlikeholdAvUkjente")]
        private readonly GeneriskOppsettCargoVerdi _tillatVedlikeholdAvUkjente;
        [KonfigurasjonsFelt("KunForenkletVedlikeholdsBilde")]
        private readonly GeneriskOppsettCargoVerdi _kunForenkletVedlikeholdsBilde;
        [KonfigurasjonsFelt("EnableJobFocus")]
        private readonly GeneriskOppsettCargoVerdi _enableJobFocus;
        
        /// <summary>
        /// Builds the settings from values that are already stored, keyed by setting name.
        /// </summary>
        public DagligOppfoelgingOppsettCargo(int oppsettId, string navn,
            string brukerId,
            bool kanBrukesAvAndre,
            DateTime sistEndret,
            Dictionary<string, IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
            : base(oppsettId, navn, brukerId, kanBrukesAvAndre, sistEndret, verdier, lastModifiedBy)
        {
        }

        /// <summary>
        /// Builds new, unsaved settings for one user under the given name.
        /// </summary>
        public DagligOppfoelgingOppsettCargo(string brukerId, string navn)
            : base(brukerId, navn)
        { }

        /// <summary>
        /// Tillater å vise jobber hvor ansatt har stemplet arbeid selv om jobben er i status intern eller signert
        /// </summary>
        /// <value>The vis ukjente som har stemplet brukers jobber.</value>
        public bool VisUkjenteSomHarStempletBrukersJobber
        {
            // A missing value reads as false; any stored text other than "True" or "False" (case
            // and surrounding spaces ignored) makes bool.Parse throw.
            get { return _visUkjenteSomHarStempletBrukersJobber.Verdi != null && bool.Parse(_visUkjenteSomHarStempletBrukersJobber.Verdi); }
            set
            {
                // Returning early when the stored value already equals the new one keeps
                // _isChanged untouched, so assigning the current value does not mark the settings
                // as modified. A null stored value always counts as a change, even when false is
                // assigned.
                if (_visUkjenteSomHarStempletBrukersJobber.Verdi != null && value == Convert.ToBoolean(_visUkjenteSomHarStempletBrukersJobber.Verdi))
                    return;

                // Stored as "True" or "False", the format both bool.Parse and Convert.ToBoolean
                // read back, so the round trip holds.
                _visUkjenteSomHarStempletBrukersJobber.Verdi = value.ToString(CultureInfo.InvariantCulture);
                _isChanged = true;
            }
        }

        public bool TillatVedlikeholdAvUkjente
        {
            // Same rule as above: null is false, and unparseable text throws.
            get { return _tillatVedlikeholdAvUkjente.Verdi != null && bool.Parse(_tillatVedlikeholdAvUkjente.Verdi); }
            set
            {
                // Early return keeps _isChanged false when nothing changes.
                if (_tillatVedlikeholdAvUkjente.Verdi != null && value == Convert.ToBoolean(_tillatVedlikeholdAvUkjente.Verdi))
                    return;

                _tillatVedlikeholdAvUkjente.Verdi = value.ToString(CultureInfo.InvariantCulture);
                _isChanged = true;
            }
        }

        /// <summary>
        /// Bestemmer om bildet i vedlikeholdstavle skal inneholde all data eller kun en forenklet visning
        /// <example>Er vedlikeholdsbilde forenklet vil det ikke vises status, men det vil skilles farge på jobber som ikke eies av vedlikehold </example>
        /// </summary>
        /// <value><c>true</c> if [kun forenklet vedlikeholds bilde]; otherwise, <c>false</c>.</value>
        public bool KunForenkletVedlikeholdsBilde
        {
            // Same rule as above: null is false, and unparseable text throws.
            get { return _kunForenkletVedlikeholdsBilde.Verdi != null && bool.Parse(_kunForenkletVedlikeholdsBilde.Verdi); }
            set
            {
                if (_kunForenkletVedlikeholdsBilde.Verdi != null && value == Convert.ToBoolean(_kunForenkletVedlikeholdsBilde.Verdi))
                    return;

                _kunForenkletVedlikeholdsBilde.Verdi = value.ToString(CultureInfo.InvariantCulture);
                _isChanged = true;
            }
        }

        /// <summary>
        /// Bestemmer om tavleeditering skal tillate redigering av andre vedlikeholdsansvarlige enn JobbAnsvarlig for operasjonen
        /// <example>VO får settes som vedlikeholdsansvarlig for hele jobben uten status på arbeidspakkene kan settes</example>
        /// </summary>
        /// <value><c>true</c> if [enable job focus]; otherwise, <c>false</c>.</value>
        public bool EnableJobFocus
        {
            // Same rule as above: null is false, and unparseable text throws.
            get { return _enableJobFocus.Verdi != null && bool.Parse(_enableJobFocus.Verdi); }
            set
            {
                // Early return keeps _isChanged false when nothing changes.
                if (_enableJobFocus.Verdi != null && value == Convert.ToBoolean(_enableJobFocus.Verdi))
                    return;

                _enableJobFocus.Verdi = value.ToString(CultureInfo.InvariantCulture);
                _isChanged = true;
            }
        }
    }
}
