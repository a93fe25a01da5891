/*
 * Extension that copies the five Pfelt values of any IPfeltFromCargo into a PfeltNrOgVerdiListe
 * keyed by PfeltTypeEnum.
 */
using Calmeria.Cargo.Jobb;

namespace Calmeria.Cargo {
    public static class PfeltFromCargoExtensions {
        public static PfeltNrOgVerdiListe GetPfeltList(this IPfeltFromCargo cargo) {
            // The collection initializer calls Add once per pair, from pfelt1 through pfelt5, and
            // builds a new list on every call.
            return new PfeltNrOgVerdiListe{
                                              {PfeltTypeEnum.pfelt1, cargo.Pfelt1},
                                              {PfeltTypeEnum.pfelt2, cargo.Pfelt2},
                                              {PfeltTypeEnum.pfelt3, cargo.Pfelt3},
                                              {PfeltTypeEnum.pfelt4, cargo.Pfelt4},
                                              {PfeltTypeEnum.pfelt5, cargo.Pfelt5}
                                          };
        }
    }
}
