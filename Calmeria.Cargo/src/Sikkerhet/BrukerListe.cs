using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Sikkerhet
{
   /// <summary>
   /// Liste over alle brukere
   /// </summary>
   [Serializable()]
   public class BrukerListe : AbstractStatusChangingIdAndCargoDictionary< int, BrukerCargo>
   {
      /// <summary>
      /// henter en bruker
      /// </summary>
      /// <param name="brukerId"> Brukerens BrukerId</param>
      /// <returns>En Brukercargo dersom brukeren finnes, ellers null.</returns>
      public BrukerCargo HentBruker( string brukerId ) {
         // Linear scan because the dictionary is keyed by int, not by BrukerId; the match is
         // ordinal and case-sensitive, and the first hit is returned.
         foreach ( KeyValuePair<int, BrukerCargo> pair in this ) {
            BrukerCargo cargo = pair.Value;
            if ( cargo.BrukerId == brukerId) return cargo;
         }
         return null;
      }
   }
}
