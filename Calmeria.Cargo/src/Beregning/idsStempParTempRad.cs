/*
 * Holds one intermediate result row: job, category, result as a double and in whole minutes, zone
 * flags and an OvertidsKodeCargo reference. The constructor sets every property except Faktor,
 * OtKodeRad, NullstiltRes, PlussFleks and JukseNorm, which keep their default values until
 * assigned.
 */
using Calmeria.Cargo.Grunndata;
using System;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class idsStempParTempRad
    {
        public int Rekkefolge { get; set; }
        public long JobbNr { get; set; }
        public int KategoriNr { get; set; }
        public double Resultat { get; set; }
        public int ResultatMin { get; set; }
        public int BerTidsTypeNr { get; set; }
        public int TilleggsType { get; set; }
        public int FleksGrunnlag { get; set; }
        public double Faktor { get; set; }
        public int FravSone { get; set; }
        public OvertidsKodeCargo OtKodeRad { get; set; }
        public int IkkeMultiplisert { get; set; }
        public int FleksSoneLor { get; set; }
        public int SoneNr { get; set; }
        public int NullstiltRes { get; set; }
        public int PlussFleks { get; set; }
        public int JukseNorm { get; set; }
        public int MertidSone { get; set; }
        public int NormOverTil { get; set; }
        public int PauseSone { get; set; }
        public int TilleggDagtype { get; set; }

        /// <summary>
        /// Arguments are positional and their order differs from the property order: fleksSone
        /// comes before sone, and fleksGrunnlag after it. Swapped int arguments still compile.
        /// </summary>
        public idsStempParTempRad(long jobbNr, int kategoriNr, double resultat, int resultatMin, int berTidsType, int tilleggsType,
            int fravSone, int fleksSone, int sone, int fleksGrunnlag, int mertidSone, int normOverTil, int pauseSone,
            int tilleggDagType, int rekkefolge, int ikkeMultiplisert)
        {
            this.JobbNr = jobbNr;
            this.KategoriNr = kategoriNr;
            this.Resultat = resultat;
            this.ResultatMin = resultatMin;
            this.BerTidsTypeNr = berTidsType;
            this.TilleggsType = tilleggsType;
            this.FravSone = fravSone;
            this.FleksSoneLor = fleksSone;
            this.SoneNr = sone;
            this.FleksGrunnlag = fleksGrunnlag;
            this.MertidSone = mertidSone;
            this.NormOverTil = normOverTil;
            this.PauseSone = pauseSone;
            this.TilleggsType = tilleggsType;
            this.Rekkefolge = rekkefolge;
            this.TilleggDagtype = tilleggDagType;
            this.IkkeMultiplisert = ikkeMultiplisert;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value properties become independent, but OtKodeRad
        /// still refers to the same OvertidsKodeCargo.
        /// </summary>
        public idsStempParTempRad Copy()
        {
            return (idsStempParTempRad)this.MemberwiseClone();
        }
    }
}
