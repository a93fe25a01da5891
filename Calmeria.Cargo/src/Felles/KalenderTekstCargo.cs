using System;
using System.Collections;
using System.Collections.Generic;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class KalenderTekstCargo<T>
    {
        /// <summary>
        /// Dates are stored as given. The order FraDato &lt;= TilDato is not checked.
        /// </summary>
        public KalenderTekstCargo(DateTime fraDato, DateTime tilDato, T verdi)
        {
            FraDato = fraDato;
            TilDato = tilDato;
            Verdi = verdi;
        }

        public DateTime FraDato { get; set; }
        public DateTime TilDato { get; set; }
        public T Verdi { get; set; }
    }

    /// <summary>
    /// Values tied to inclusive date ranges. By default ranges may overlap; overlap checking
    /// happens only in Add.
    /// </summary>
    [Serializable]
    public class KalenderTekstCargoListe<T> : IEnumerable
    {
        /// <summary>
        /// Hvorvidt løsningen skal tillate overlappende datoer i samme liste. Dette bør ikke være tillatt, ihvertfall ikke i Costout.
        /// </summary>
        private readonly bool _godtaOverlappendeDatoer;

        /// <summary>
        /// Antall forekomster i listen.
        /// </summary>
        public Int32 Count
        {
            get
            {
                return _liste.Count;
            }
        }

        private readonly List<KalenderTekstCargo<T>> _liste = new List<KalenderTekstCargo<T>>();

        public KalenderTekstCargoListe()
        {
            // Overlap is allowed unless the caller asks otherwise.
            _godtaOverlappendeDatoer = true;
        }

        public KalenderTekstCargoListe(bool godtaOverlappendeDatoer)
        {
            _godtaOverlappendeDatoer = godtaOverlappendeDatoer;
        }

        /// <summary>
        /// Hvorvidt løsningen skal tillate overlappende datoer i samme liste. Dette bør ikke være tillatt, ihvertfall ikke i Costout.
        /// </summary>
        public bool GodtaOverlappendeDatoer
        {
            get
            {
                return _godtaOverlappendeDatoer;
            }
        }

        /// <summary>
        /// Liste alle elementer i listen som er gyldig på gitt tidspunkt.
        /// </summary>
        /// <param name="dato">Dato som elementene i listen skal være gyldig på.</param>
        /// <returns>Liste med alle elementer gyldige på spesifisert tidspunkt. Ev blank liste.</returns>
        public List<KalenderTekstCargo<T>> ListAllePaaDato(DateTime dato)
        {
            var listeTilbake = new List<KalenderTekstCargo<T>>();
            foreach (var element in _liste)
            {
                // Both ends are inclusive, so an element ending on dato still matches.
                if (element.FraDato <= dato && element.TilDato >= dato)
                {
                    listeTilbake.Add(element);
                }
            }
            return listeTilbake;
        }

        /// <summary>
        /// Legger til et element på listen. Kaster ValidationException hvis overlapp ikke godtas og datoene overlapper med et element i listen.
        /// </summary>
        /// <param name="item">Elementet som skal tilføyes</param>
        public void Add(KalenderTekstCargo<T> item)
        {
            if (!_godtaOverlappendeDatoer)
            {
                foreach (var t in _liste)
                {
                    // Inclusive interval intersection. Ranges sharing a single day, such as one
                    // ending and the next starting on the same date, count as overlapping.
                    if (t.FraDato <= item.TilDato && t.TilDato >= item.FraDato)
                    {
                        throw new ValidationException("Angitt element overlapper med et annet element i listen.");
                    }
                }
            }
            // Entries set afterwards through the FraDato/TilDato setters are not re-checked, so
            // the no-overlap rule holds only at insert time.
            _liste.Add(item);
        }

        public void Remove(KalenderTekstCargo<T> item)
        {
            // Matches by reference, since KalenderTekstCargo does not override Equals.
            _liste.Remove(item);
        }

        /// <summary>
        /// Ikke implementert; kaster alltid NotImplementedException.
        /// </summary>
        /// <param name="fraDato">Starttidspunkt for perioden.</param>
        /// <param name="tilDato">Sluttidspunkt for perioden.</param>
        public void Remove(DateTime fraDato, DateTime tilDato)
        {
            throw new NotImplementedException("Denne funksjonen blir implementert dersom vi trenger den.");
        }

        #region IEnumerable Members
        /// <summary>
        /// Enumerates KalenderTekstCargo&lt;T&gt; items in insertion order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _liste.GetEnumerator();
        }
        #endregion
    }

}
