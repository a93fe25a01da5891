using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Attribut som angir at en enumereringsverdi er holdt i databasen.
    /// Det er nå generelt not støttet at denne nøkkelen også skal være definert som en konstant i syskonstanter.cs.
    /// Validering av at nøkkelverdien finnes og at gitt verdi faktisk er i mengden kolonnen potensielt kan holde
    /// bør gjøres i definerende applikasjon.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class KonfigurasjonsFeltDBRelasjonAttribute : Attribute
    {
        /// <summary>
        /// Describes the table and columns that hold the allowed values of an enum field. Nothing
        /// here checks that they exist.
        /// </summary>
        private readonly string _tabell;
        private readonly string _noekkelKolonne;
        private readonly string _verdiKolonne;
        /// <summary>
        /// Marks whether the key column holds numbers rather than text.
        /// </summary>
        private readonly bool _ernoekkeltall;

        /// <summary>
        /// Oppretter et nytt KonfigurasjonsFeltDBRelasjonAttribute objekt.
        /// </summary>
        public KonfigurasjonsFeltDBRelasjonAttribute(string tabell, string noekkelkolonne, string verdiKolonne, bool ernoekkeltall)
        {
            _tabell = tabell;
            _noekkelKolonne = noekkelkolonne;
            _verdiKolonne = verdiKolonne;
            _ernoekkeltall = ernoekkeltall;
        }

        /// <summary>
        /// Henter databasetabellnavn.
        /// </summary>
        public string Tabell
        {
            get { return _tabell; }
        }

        /// <summary>
        /// Henter databasenøkkelkolonnen.
        /// </summary>
        public string NoekkelKolonne
        {
            get { return _noekkelKolonne; }
        }

        /// <summary>
        /// Henter databaseverdikolonne.
        /// </summary>
        public string VerdiKolonne
        {
            get { return _verdiKolonne; }
        }

        /// <summary>
        /// Henter <see cref="Ernoekkeltall"/>.
        /// </summary>
        public bool Ernoekkeltall
        {
            get { return _ernoekkeltall; }
        }
    }
}
