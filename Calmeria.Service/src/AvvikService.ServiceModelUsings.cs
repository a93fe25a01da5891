using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {

    }
}
