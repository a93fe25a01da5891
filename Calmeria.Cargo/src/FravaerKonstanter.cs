/*
 * Exposes two fixed integer codes, 1 and 2, as read-only static properties.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public static class FravaerKonstanter
    {
        public static int CONST_STANDARD_EGENMELDING
        {
            get { return 1; }
        }
        public static int CONST_IA_EGENMELDING
        {
            get { return 2; }
        }
    }
}
