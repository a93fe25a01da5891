using System.Collections.Generic;
using Calmeria.Cargo.Beregning;
using SupportLibrary.Data;

namespace Calmeria.Service.Beregning
{
    public partial class CalculationManager
    {
        /// <summary>
        /// Every calculation scheme, with the times, extras and reduced extras the calculator reads, as
        /// the scheme service builds them.
        /// </summary>
        partial void LoadCalculationSchemes(ITransactionHelper transaction, Dictionary<int, CalculationFormWithRelationsCargo> schemes)
        {
            var schemeService = new BeregningskjemaService();
            var forms = schemeService.PopulateRelationsOnCalculationFormList(schemeService.ListCalculationSchemes(null, transaction), false, transaction);
            foreach (var scheme in schemeService.FillUpRelationsForCalculationFormList(forms.Values, transaction))
            {
                schemes.Add(scheme.Key, scheme.Value);
            }
        }
    }
}
