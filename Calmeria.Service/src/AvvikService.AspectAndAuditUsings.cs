using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.DataAccess.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service
{
    public partial class AvvikService
    {


    }
}
