/*
 * Carries five strings with plain getters and setters and no change tracking; all of them start
 * null after the default constructor.
 */
using System;
namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class EpostInputCargo
    {
        public EpostInputCargo()
        {
        }

        /// <summary>
        /// Parameters come in the order Til, Kopi, Tittel, Melding, Avsender, which differs from
        /// the order the fields are declared, so callers must match this order.
        /// </summary>
        public EpostInputCargo(string til, string kopi, string tittel, string melding, string avsender)
        {
            this.til = til;
            this.kopi = kopi;
            this.tittel = tittel;
            this.melding = melding;
            this.avSender = avsender;
        }

        string avSender;
        public string Avsender
        {
            get { return avSender; }
            set { avSender = value; }
        }

        string melding;
        public string Melding
        {
            get { return melding; }
            set { melding = value; }
        }

        string tittel;
        public string Tittel
        {
            get { return tittel; }
            set { tittel = value; }
        }

        string kopi;
        public string Kopi
        {
            get { return kopi; }
            set { kopi = value; }
        }

        string til;
        public string Til
        {
            get { return til; }
            set { til = value; }
        }
    }
}
