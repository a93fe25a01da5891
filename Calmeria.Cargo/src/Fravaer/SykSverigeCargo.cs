using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// A Swedish sick-leave agreement (syk_sverige). AvtaleNr is chosen by the user, so IsNew
    /// is a flag: true for a cargo made with the empty constructor, false for one read from the
    /// database. Integer fields hold int.MinValue when not set.
    /// </summary>
    [Serializable]
    public class SykSverigeCargo : IPersistable
    {
        public SykSverigeCargo()
        {
            IsNew = true;
        }

        public SykSverigeCargo(int avtaleNr, string navn, int maksimumKarens, int nyttTilfelle, int delvis25, int delvis50, int delvis75, int syktBarnKode, int karensKode)
        {
            AvtaleNr = avtaleNr;
            Navn = navn;
            MaksimumKarens = maksimumKarens;
            NyttTilfelle = nyttTilfelle;
            Delvis25 = delvis25;
            Delvis50 = delvis50;
            Delvis75 = delvis75;
            SyktBarnKode = syktBarnKode;
            KarensKode = karensKode;
        }

        public int AvtaleNr { get; set; }
        public string Navn { get; set; }
        public int MaksimumKarens { get; set; }
        public int NyttTilfelle { get; set; }
        public int Delvis25 { get; set; }
        public int Delvis50 { get; set; }
        public int Delvis75 { get; set; }
        public int SyktBarnKode { get; set; }
        public int KarensKode { get; set; }

        public bool IsNew { get; set; }
        public bool IsChanged { get; set; }

        public override string ToString()
        {
            return string.Format("avtale:{0} {1}", AvtaleNr, Navn);
        }
    }
}
