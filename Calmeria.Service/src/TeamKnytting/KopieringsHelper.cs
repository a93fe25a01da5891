using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.TeamKnytting;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.TeamKnytting {
    /// <summary>
    /// Hjelpeklasse for kopiering av TeamKnyttingCargo-objekter.
    /// </summary>
    public class KopieringsHelper {
        /// <summary>
        /// Oppretter kopi av TeamKnyttingCargo-objekter med ny dato.
        /// </summary>
        /// <param name="valgteCargo">Kilde-objektene som skal kopieres.</param>
        /// <param name="startKopieringsDato">Den nye startdatoen.</param>
        /// <returns>Liste med kopierte objekter.</returns>
        public List<TeamKnyttingCargo> GetCargo(List<TeamKnyttingCargo> valgteCargo, DateTime startKopieringsDato) {
            // Finn minste og største dato i den valgte listen
            DateTime minsteDato = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
            // Starting from the opposite extremes means the first element always replaces both
            // bounds; with an empty list minsteDato stays at the max value and an empty list is
            // returned anyway.
            DateTime storsteDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            foreach (TeamKnyttingCargo teamKnyttingCargo in valgteCargo) {
                // Only the date part is compared, so among items on the same day the last one in
                // the list wins; this is harmless because only minsteDato.Date is used afterwards.
                if (teamKnyttingCargo.Dato.Date <= minsteDato.Date) {
                    minsteDato = teamKnyttingCargo.Dato;
                }
                // storsteDato is tracked but not read later in this method.
                if (teamKnyttingCargo.Dato.Date >= storsteDato.Date) {
                    storsteDato = teamKnyttingCargo.Dato;
                }
            }

            // Finn forskjellen mellom minste dato og startKopieringsDato
            TimeSpan forskjell = startKopieringsDato.Date.Subtract(minsteDato.Date);

            // Opprett nye objekter med samme verdier, men med ny dato
            List<TeamKnyttingCargo> nyListe = new List<TeamKnyttingCargo>();
            foreach (TeamKnyttingCargo teamKnyttingCargo in valgteCargo) {
                // Every copy keeps its distance to the earliest item. Example: items on the 3rd
                // and 5th copied to start on the 10th give forskjell = 7 days, so the copies land
                // on the 10th and 12th, with their time of day kept.
                TeamKnyttingCargo kopiertCargo = new TeamKnyttingCargo(
                    -1, // Ny Id
                    teamKnyttingCargo.Dato.AddDays(forskjell.Days), // Ny dato
                    teamKnyttingCargo.SkiftId,
                    teamKnyttingCargo.SkiftBeskrivelse,
                    teamKnyttingCargo.ProssesNr,
                    teamKnyttingCargo.ProssesNavn,
                    teamKnyttingCargo.TeamNr,
                    teamKnyttingCargo.TeamNavn,
                    teamKnyttingCargo.SkiftFraKL,
                    teamKnyttingCargo.SkiftTilKl,
                    teamKnyttingCargo.SkiftTilDag,
                    teamKnyttingCargo.TeamLeaderAnsattNr
                );
                nyListe.Add(kopiertCargo);
            }

            return nyListe;
        }

        /// <summary>
        /// Kontrollerer om noen av TeamKnyttingCargo-objektene fra den nye listen finnes allerede i målet.
        /// Sjekker kun ProssesNr, Dato, SkiftId og TeamNr.
        /// DatabaseId og TeamNavn trenger ikke å være like.
        /// </summary>
        /// <param name="newCargos">Den nye listen med TeamKnyttingCargo-objekter.</param>
        /// <param name="teamKnyttningListe">Den eksisterende listen med TeamKnyttingCargo-objekter.</param>
        /// <returns>False om noen duplikat finnes, ellers true.</returns>
        public bool NoDuplicateInLists(IEnumerable<TeamKnyttingCargo> newCargos, GeneriskIdOgCargoListe<int, TeamKnyttingCargo> teamKnyttningListe) {
            // Sammenlign hvert objekt i den nye listen med hvert objekt i den eksisterende listen
            System.Collections.IEnumerator iterator = teamKnyttningListe.GetEnumerator();
            // The check is nested, so it costs existing count times new count comparisons;
            // newCargos is enumerated once per existing item, so it must be re-enumerable.
            while (iterator.MoveNext()) {
                // The cast throws if the list ever yields something other than TeamKnyttingCargo.
                TeamKnyttingCargo teamKnyttingCargoTarget = (TeamKnyttingCargo)iterator.Current;
                // Dato is compared with its time part, so copies on the same day but at a
                // different time do not count as duplicates.
                foreach (TeamKnyttingCargo teamKnyttingCargoSource in newCargos) {
                    // Bruker kun ProssesNr, Dato, SkiftId og TeamNr for å sjekke duplikater,
                    // DatabaseId og TeamNavn trenger ikke å være like
                    if (teamKnyttingCargoTarget.Dato == teamKnyttingCargoSource.Dato
                        && teamKnyttingCargoTarget.SkiftId == teamKnyttingCargoSource.SkiftId
                        && teamKnyttingCargoTarget.ProssesNr == teamKnyttingCargoSource.ProssesNr
                        && teamKnyttingCargoTarget.TeamNr == teamKnyttingCargoSource.TeamNr) {
                        // Har funnet dobbel, returner false
                        return false;
                    }
                }
            }
            // Also true when either list is empty.
            return true;
        }
    }
}
