using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Attribut som får enumreringer til å beholde nøkkelen ved konvertering fra .NET-klasse til database.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class KonfigurasjonsFeltAttribute : Attribute
    {
        /// <summary>
        /// Key stored for the enum field in the database, so the field keeps its key when its name
        /// or numeric value changes.
        /// </summary>
        readonly string _noekkel;

        /// <summary>
        /// Oppretter et nytt KonfigurasjonsFeltAttribute objekt.
        /// </summary>
        /// <param name="noekkel"></param>
        public KonfigurasjonsFeltAttribute(string noekkel)
        {
            _noekkel = noekkel;
        }

        /// <summary>
        /// Henter den generiske konfigurasjonsfeltetes nøkkel.
        /// </summary>
        public string Noekkel
        {
            get { return _noekkel; }
        }

    }
}
