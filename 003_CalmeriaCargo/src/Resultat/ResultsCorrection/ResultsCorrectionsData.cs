using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Resultat.ResultsCorrection
{
    /// <summary>
    /// Corrections paired with the preview rows they would produce.
    /// </summary>
    [Serializable]
    public class ResultsCorrectionsData
    {
        public List<ResultatkorreksjonCargo> CorrectionData { get; set; }
        public List<DagligResultatTabellCargo> PreviewData { get; set; }
    }
}
