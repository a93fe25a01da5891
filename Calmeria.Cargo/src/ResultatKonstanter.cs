using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Inneholfder diverse konstanter for WinTid resultat
    /// </summary>
    [Serializable]
    public class ResultatKonstanter
    {
        /// <summary>
        /// Kategori nr som er reservert for Normaltiden
        /// </summary>
        public const int KAT_NORMALTID = 1;
        /// <summary>
        /// Kategori nr som er reservert for normaltiden ved delvis sykemeldinger
        /// </summary>
        public const int KAT_NORMALTID_VED_DELVIS_SYK = 69;
        /// <summary>
        /// Kategori nr som er reservert for Overtiden
        /// </summary>
        public const int KAT_OVERTID = 99;
        /// <summary>
        /// Kategori nr som er reservert for IKKEOT
        /// </summary>
        public const int KAT_IKKEOT = 3;
        /// <summary>
        /// Kategori nr som er reservert for Fleksitotalen
        /// </summary>
        public const int KAT_FLEKSITOTAL = 2;
        /// <summary>
        /// Kategori nr som er reservert for Saldo ved graderet sykemelding
        /// </summary>
        public const int KAT_SALDO_GRADERT_SYK = 65;
        /// <summary>
        /// Kategori nr som er reservert for Skjematid
        /// </summary>
        public const int KAT_SKJEMATID = 67;
        /// <summary>
        /// Kategori nr som er reservert for Overtid til avspassering
        /// </summary>
        public const int KAT_OVERTID_TIL_AVSPASSERING = 4;
        /// <summary>
        /// Kategori nr som er reservert for summerte timer i perioden
        /// </summary>
        public const int KAT_SUMTIMER_PERIODE = 98;
        /// <summary>
        /// Første kategori nr som er reservert for Fravær
        /// </summary>
        public const int KAT_FRAVAER_FRA = 1000;
        /// <summary>
        /// Siste kategori nr som er reservert for Fravær
        /// </summary>
        public const int KAT_FRAVAER_TIL = 1999;
        /// <summary>
        /// Første kategori som er reservert for Utkategori
        /// </summary>
        public const int KAT_TILLEGG_FAST_FRA = 100;
        /// <summary>
        /// Siste kategori som er reservert for Utkategori
        /// </summary>
        public const int KAT_TILLEGG_FAST_TIL = 200;
        /// <summary>
        /// Kategori som er reservert for 50% påslag
        /// </summary>
        public const int KAT_FEMTIPROSENT = 11;
        /// <summary>
        /// Kategori som er reservert for 100% påslag
        /// </summary>
        public const int KAT_HUNDREPROSENT = 12;
        /// <summary>
        /// Kategori som er reservert for 50% Avspassering
        /// </summary>
        public const int KAT_FEMTIAVSPASERING = 5;
        /// <summary>
        /// Jobb nr som er reservert for opptjeningskategori
        /// </summary>
        public const int JOBBNR = 0;
    }
}
