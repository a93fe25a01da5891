using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SupportLibrary;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using SupportLibrary.Logging;


namespace Calmeria.Service;


public partial class AvvikService : AbstractService
{

}
