using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Service.Resultat;

namespace Calmeria.Service
{
    [Log]
    public partial class ResultatKorreksjonsService : AbstractService
    {
        
        

        
    }
}
