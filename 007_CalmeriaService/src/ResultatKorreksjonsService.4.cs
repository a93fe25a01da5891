using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Cargo.Maintenance;
using SupportLibrary.Data;

namespace Calmeria.Service
{
    public partial class ResultatKorreksjonsService : AbstractService
    {

    }
}
