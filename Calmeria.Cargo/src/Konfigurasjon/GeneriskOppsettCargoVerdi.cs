using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Holder en verdi i en verdiliste som leses fra 
    /// en generisk konfigurasjontabell.
    /// Tillater at denne modifiseres med <c>Verdi</c>.
    /// Bruker følgende definisjoner:
    /// <list type="">
    ///		<item>MemberwiseClone: Kopierer objektet på shallow-nivå,noe som skal være helt nok for denne cargoen.</item>
    ///	</list>
    /// </summary>
    [Serializable]
    public class GeneriskOppsettCargoVerdi:IGeneriskOppsettVerdi,IPersistable
    {
        #region Private Variable

        /// <summary>
        /// Key and IDs are readonly; only Verdi can change after construction, so only Verdi drives
        /// IsChanged.
        /// </summary>
        private readonly int _verdiId;
        private readonly string _noekkel;
        private string _verdi;
        private readonly int _oppsettId;
        private bool _isChanged;

        #endregion

        #region Konstruktør

        /// <summary>
        /// Oppretter et nytt GeneriskOppsettVerdi objekt.
        /// </summary>
        /// <param name="verdiId"></param>
        /// <param name="noekkel"></param>
        /// <param name="verdi"></param>
        /// <param name="oppsettId"></param>
        public GeneriskOppsettCargoVerdi(int verdiId, string noekkel, string verdi, int oppsettId)
        {
            _verdiId = verdiId;
            _noekkel = noekkel;
            _verdi = verdi;
            _oppsettId = oppsettId;
            _isChanged = false;
        }

        /// <summary>
        /// Oppretter et nytt GeneriskOppsettVerdi objekt.
        /// </summary>
        /// <param name="noekkel"></param>
        /// <param name="oppsettId"></param>
        public GeneriskOppsettCargoVerdi(string noekkel, int oppsettId)
        {
            // New value not yet in the database: VerdiId -1 makes IsNew true and it starts as
            // changed so it is saved. Verdi starts null until set.
            _verdiId = -1;
            _noekkel = noekkel;
            _oppsettId = oppsettId;
            _isChanged = true;
        }


        #endregion

        #region Metoder

        /// <summary>
        /// Lager en kopi av denne cargoen.
        /// Kopien er på shallow nivå, noe som skal være helt nok for denne cargoen
        /// </summary>
        /// <returns>En shallow kopi</returns>
        /// <remarks>Kopien er på shallow nivå, noe som skal være helt nok for denne cargoen (den er ikke dypere enn strenger og ints).</remarks>
        public GeneriskOppsettCargoVerdi Copy()
        {
            // Shallow copy is enough because every field is an int, bool or immutable string; the
            // copy keeps the IsChanged state.
            return (GeneriskOppsettCargoVerdi)MemberwiseClone();
        }

        #endregion

        #region Properties

        public int VerdiId
        {
            get { return _verdiId; }
        }

        public string Noekkel
        {
            get { return _noekkel; }
        }

        public string Verdi
        {
            get { return _verdi; }
            set
            {
                // The flag is never cleared here; setting the value back to the original still
                // leaves it marked changed.
                if (value != _verdi)
                    _isChanged = true;
                _verdi = value;
            }
        }

        public int OppsettId
        {
            get { return _oppsettId; }
        }

        #endregion

        #region IGeneriskOppsettVerdi

        public bool IsChanged
        {
            get { return _isChanged; }
        }

        public bool IsNew
        {
            // A value counts as new only while it has the -1 placeholder ID from the second
            // constructor.
            get { return _verdiId == -1; }
        }

        string IGeneriskOppsettVerdi.Noekkel
        {
            get { return _noekkel; }
        }

		public bool ErListe
		{
			get { return false; }
		}

        #endregion
    }
}
