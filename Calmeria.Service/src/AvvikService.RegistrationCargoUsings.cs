using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {



    }
}
