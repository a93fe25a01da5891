using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Holder en verdiliste som leses fra 
    /// en generisk konfigurasjontabell.
    /// Tillater at denne modifiseres med <c>Add</c> og <c>Remove</c>. Disse kan bruke Nokkel+Verdi-parvis eller
    /// kun verdi for modifisering.
    /// 
    /// Er det behov for flere metoder eller et annet 'etterretning',
    /// bør dette klargjøres og metodene utvides deretter.
    /// Bruker følgende definisjoner:
    /// <list type="">
    ///		<item>SlettAlle(): Sletter samtlige verdier i objektet.</item>
    ///		<item>Add(): Legger til verdier.</item>
    ///		<item>Remove(): Fjerner verdier.</item>
    ///		<item>IsChanged: Forteller om innholdet er endret etter at denne ble utlest fra databasen.</item>
    ///	</list>
    /// </summary>
    [Serializable]
    public class GeneriskOppsettCargoVerdiListe:
            IGeneriskOppsettVerdi,
            IPersistable,
            IEnumerable<GeneriskOppsettCargoVerdi>, 
            IGeneriskIdOgVerdiListe<string,string>
    {
        #region Private Variable

        /// <summary>
        /// Current contents; compared with _originalListe to find deleted values.
        /// </summary>
        readonly List<GeneriskOppsettCargoVerdi> _liste = 
            new List<GeneriskOppsettCargoVerdi>();

        /// <summary>
        /// Snapshot of the state taken at EnableManagement; Slettede reports what is in it but no
        /// longer in _liste.
        /// </summary>
        private List<GeneriskOppsettCargoVerdi> _originalListe = 
            new List<GeneriskOppsettCargoVerdi>();

        private GeneriskIdOgVerdiListe<string,string> _idVerdiListe = 
            new GeneriskIdOgVerdiListe<string,string>();
        /// <summary>
        /// Set only by OppdaterBeskrivelser; until then the ID/description lookups throw and the
        /// CSV methods fall back to raw Verdi values.
        /// </summary>
        private bool _erIdVerdiListeInitialisert;
        private readonly string _noekkel;
        private readonly int _oppsettId;

        #endregion

        #region Konstruktør

        /// <summary>
        /// Sørger for at denne classen bare opprettes på måter som fungerer,
        /// i motsetning til den tomme konstruktøren som default er. </summary>
        public GeneriskOppsettCargoVerdiListe(int oppsettId, string noekkel)
        {
            _oppsettId = oppsettId;
            _noekkel = noekkel;
        }

        #endregion

        #region Metoder
        /// <summary>
        /// Fjerner og sletter samtlige verdier i objektet.
        /// </summary>
        public void SlettAlle()
        {
            // IDs are collected first because Remove changes _liste, which cannot be modified
            // while it is being enumerated.
            List<int> slettListe = new List<int>();

            foreach (GeneriskOppsettCargoVerdi verdi in _liste)
            {
                slettListe.Add(verdi.VerdiId);
            }

            foreach (int verdiId in slettListe)
            {
                Remove(verdiId);
            }
        }

        /// <summary>
        /// Indiker at denne objekt-state nå er en todo liste over ændringer til lagring.
        /// </summary>
        public void EnableManagement()
        {
            // The snapshot copies references, so later edits to Verdi on a shared item show in
            // both lists; only additions and removals differ.
            _originalListe = new List<GeneriskOppsettCargoVerdi> (_liste);
        }

        #endregion

        #region Properties
        public string Noekkel
        {
            get { return _noekkel; }
        }

        public int OppsettId
        {
            get { return _oppsettId; }
        }

        public bool ErListe
        {
            get { return true; }
        }

        public bool IsChanged
        {
            get
            {
                bool ret = false;
                // Changed when anything is new, edited or removed relative to the snapshot.
                if(Nye().Count > 0 || Endrede().Count > 0 || Slettede().Count >0)
                {
                    ret = true;
                }
                return ret;
            }
        }

        public bool FinnesId(string id)
        {
            if(!_erIdVerdiListeInitialisert)
            {
                throw new InvalidOperationException("Metoden kan ikke kalles før .OppdaterBeskrivelser har blitt kalt.");
            }

            return _idVerdiListe.FinnesId(id);
        }

        bool IGeneriskIdOgVerdiListe<string, string>.IsChanged
        {
            get { return IsChanged; }
            // The list state is derived from its items, so it cannot be set directly through the
            // interface.
            set { throw new NotSupportedException("Det er ikke mulig å sette IsChanged på denne listen. statusen avhenger av de underliggende GeneriskOppsettCargoVerdiene - om de er endret eller ikke."); }
        }

        public string this[string id]
        {
            get
            {
                if (!_erIdVerdiListeInitialisert)
                {
                    throw new InvalidOperationException("Metoden kan ikke kalles før .OppdaterBeskrivelser har blitt kalt.");
                }

                return _idVerdiListe[id];
            }
        }

        #endregion

        #region Public

        public GeneriskOppsettCargoVerdi this[int verdiId]
        {
            get
            {
                GeneriskOppsettCargoVerdi retVal = null;

                // Scans the whole list and returns the last match, or null when no value has the
                // ID.
                foreach (GeneriskOppsettCargoVerdi cargo in 
                    _liste)
                {
                    if (cargo.VerdiId == verdiId)
                        retVal = cargo;
                }

                return retVal;
            }
            
        }
        #endregion

        public bool IsNew
        {
            get
            {
                foreach(GeneriskOppsettCargoVerdi aCargo in _liste)
                {
                    if(aCargo.IsNew)
                        return true;
                }
                return false;
            }
        }

        public void Add(GeneriskOppsettCargoVerdi verdi)
        {
            _liste.Add(verdi);
        }

        /// <summary>
        /// Requires descriptions to be loaded. An item from the snapshot whose Verdi equals the ID
        /// is reused, so removing and re-adding a value is not reported as new plus deleted.
        /// </summary>
        public void Add(string id, string verdi)
        {
            if(!_erIdVerdiListeInitialisert)
            {
                throw new InvalidOperationException("Denne metoden kan ikke kalles før OppdaterBeskrivelser er kalt.");
            }

            _idVerdiListe.Add(id, verdi);

            GeneriskOppsettCargoVerdi tmpCargo = null;
            foreach (GeneriskOppsettCargoVerdi cargo in _originalListe)
            {
                if (cargo.Verdi == id) tmpCargo = cargo;
            }

            if (tmpCargo == null) tmpCargo = new GeneriskOppsettCargoVerdi(Noekkel, OppsettId) { Verdi = id };
            _liste.Add(tmpCargo); 
        }

        [Obsolete("Ettersom ID'ene lagres som string internt, burde du heller kalle Add(string id, string verdi).")]
        public void Add(int id, string verdi)
        {
            Add(id.ToString(), verdi);
        }

        /// <summary>
        /// Fjerner en ID og verdi i listen.
        /// </summary>
        /// <param name="verdi"></param>
        public void Remove(string verdi)
        {
            bool verdiFunnet = false;

            // Removes only the first value equal to verdi; duplicates remain.
            for (int i = 0; ((!verdiFunnet) && (i < _liste.Count)); i++)
            {
                if(_liste[i].Verdi == verdi)
                {
                    verdiFunnet = true;
                    _liste.RemoveAt(i);
                }
            }

            if(_erIdVerdiListeInitialisert)
            {
                _idVerdiListe.Remove(verdi);
            }
        }

        /// <summary>
        /// Fjerner en ID og verdi i listen.
        /// </summary>
        /// <param name="verdiId"></param>
        public void Remove(int verdiId)
        {
            bool verdiFunnet = false;
            GeneriskOppsettCargoVerdi fjernetCargo = null;

            // Stops at the first match on VerdiId. New items all share -1, so Remove(-1) removes
            // only the first of them.
            for (int i = 0; ((!verdiFunnet) && (i < _liste.Count)); i++)
            {
                fjernetCargo = _liste[i];

                if(fjernetCargo.VerdiId == verdiId)
                {
                    verdiFunnet = true;
                    _liste.RemoveAt(i);
                }

            }

            // The description list is only touched when a value was actually removed.
            if(_erIdVerdiListeInitialisert && verdiFunnet && fjernetCargo != null)
            {
                _idVerdiListe.Remove(fjernetCargo.Verdi);
            }
        }

        public int Count
        {
            get
            {
                return _liste.Count;
            }
        }

        /// <summary>
        /// Returnerer sammenligning av orginal-lista (lastet inn fra data
        /// eller lagret ved en EnableManagement) mot innholdet av denne ordboken,
        /// der elementene er endret
        /// </summary>
        /// <returns></returns>
        public List<IGeneriskOppsettVerdi> Endrede()
        {
            List<IGeneriskOppsettVerdi> ret = 
                new List<IGeneriskOppsettVerdi>();

            foreach (GeneriskOppsettCargoVerdi cargo in _liste)
            {
                // New items are reported only by Nye, never here, even when also flagged changed.
                if ((cargo.IsChanged) && (!cargo.IsNew))
                    ret.Add(cargo);
            }
            return ret;

        }

        /// <summary>
        /// Returnerer sammenligning av orginal-lista (lastet inn fra data
        /// eller lagret ved en EnableManagement) mot innholdet av denne ordboken,
        /// der elementene er nye
        /// </summary>
        /// <returns></returns>
        public List<IGeneriskOppsettVerdi> Nye()
        {
            List<IGeneriskOppsettVerdi> ret = 
                new List<IGeneriskOppsettVerdi>();

            foreach (GeneriskOppsettCargoVerdi cargo in _liste)
            {
                if (cargo.IsNew)
                    ret.Add(cargo);
            }
            return ret;

        }

        /// <summary>
        /// Returnerer sammenligning av orginal-lista (lastet inn fra data
        /// eller lagret ved en EnableManagement) mot innholdet av denne ordboken,
        /// der elementene er slettet
        /// </summary>
        /// <returns></returns>
        public List<IGeneriskOppsettVerdi> Slettede()
        {
            List<IGeneriskOppsettVerdi> ret =
                new List<IGeneriskOppsettVerdi>();

            for (int i = 0; i < _originalListe.Count; i++)
            {
                GeneriskOppsettCargoVerdi orgCargo = _originalListe[i];
                
                bool cargoFinnesINaaTilstand = false;

                foreach (GeneriskOppsettCargoVerdi cargo in _liste)
                {
                    // Equals is reference equality here, so an item counts as kept only if the
                    // same object is still in _liste.
                    if(orgCargo.Equals(cargo)) cargoFinnesINaaTilstand = true;
                }

                if (!cargoFinnesINaaTilstand)
                {
                    ret.Add(orgCargo);
                }
            }

            return ret;

        }
        #region Verdibeskrivelser

        /// <summary>
        /// Loads descriptions keyed by value. Values with no description are removed from the list
        /// and their VerdiIds returned, so the caller can report them. Replaces any earlier
        /// descriptions.
        /// </summary>
        public List<int> OppdaterBeskrivelser(Dictionary<string, string> idOgVerdiListe)
        {
            List<int> inneholderIkkeId = new List<int>();
            List<GeneriskOppsettCargoVerdi> fjern = new List<GeneriskOppsettCargoVerdi>();
            _idVerdiListe = new GeneriskIdOgVerdiListe<string,string>();
            foreach(GeneriskOppsettCargoVerdi cargo in _liste)
            {
                string id = cargo.Verdi;

                if(!idOgVerdiListe.ContainsKey(id))
                {
                    inneholderIkkeId.Add(cargo.VerdiId);
                    fjern.Add(cargo);
                }
                else
                {
                    _idVerdiListe.Add(id, idOgVerdiListe[id]);
                }
            }

            foreach(GeneriskOppsettCargoVerdi cargo in fjern)
            {
                _liste.Remove(cargo);
            }

            // Duplicate values in _liste would make the counts differ and cause this exception.
            if(_idVerdiListe.Count != _liste.Count)
            {
                throw new ArgumentException("idOgVerdiListen som ble sendt inn inneholdt ikke beskrivelse for samtlige verdier i den interne GeneriskOppsettVerdiListen. Dette skal ikke skje.");
            }

            _erIdVerdiListeInitialisert = true;

            return inneholderIkkeId;
        }


        #endregion
        #region Enumerering
        /// <summary>
        /// Returnerer verdiene i en lest streng på formen A, B, C, D...
        /// </summary>
        /// <returns></returns>
        public string GetListAsCSV()
        {
            string ret;

            if(_erIdVerdiListeInitialisert)
            {
                // Once descriptions are loaded, the output comes from the description list, not
                // from _liste.
                ret = _idVerdiListe.GetListAsCSV();
            }
            else
            {
                StringBuilder builder = new StringBuilder();

                int max = _liste.Count;
                int i = 1;
                foreach (GeneriskOppsettCargoVerdi cargo in _liste)
                {
                    builder.Append(cargo.Verdi);
                    if (i < max) builder.Append(",");

                    i++;
                }

                ret = builder.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Returnerer verdiene i en lest streng på formen 'A', 'B', 'C', 'D'...
        /// </summary>
        /// <returns></returns>
        public string GetListAsCSV(bool fnuttet)
        {
            string ret;

            if(!fnuttet) return GetListAsCSV();


            if(_erIdVerdiListeInitialisert)
            {
                // Once descriptions are loaded, the quoted IDs come from the description list.
                ret = string.Join(",", _idVerdiListe.Keys.Select(k => "'" + k + "'").ToArray());
            }
            else
            {
                StringBuilder builder = new StringBuilder();

                int max = _liste.Count;
                int i = 1;
                foreach (GeneriskOppsettCargoVerdi cargo in _liste)
                {
                    builder.AppendFormat("'{0}'", cargo.Verdi);
                    if (i < max) builder.Append(",");

                    i++;
                }

                ret = builder.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Returnerer en liste med verdier som kan plugges inn i .Add(params Object[] values) for SQLBuilder.
        /// </summary>
        /// <returns></returns>
        public List<string> GetBindValuesList()
        {
            if(_erIdVerdiListeInitialisert)
            {
                return _idVerdiListe.Keys.ToList();
            }
            else
            {
                return
                    _liste.Select(item => item.Verdi).ToList();
            }

        }

        /// <summary>
        /// Returnerer en IEnumerator.
        /// </summary>
        /// <returns>IEnumerator</returns>
        public IEnumerator<GeneriskOppsettCargoVerdi> GetEnumerator()
        {
            return _liste.GetEnumerator();
        }

        /// <summary>
        /// Returnerer en IEnumerator.
        /// </summary>
        /// <returns>IEnumerator</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator walks the description list, not the cargo items, so it
            // differs from the generic enumerator.
            return _idVerdiListe.GetEnumerator();
        }
        #endregion
    }
}
