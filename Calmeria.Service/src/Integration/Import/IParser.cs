/*
 * Disposable parser contract: Parse returns an int, Data exposes ExpandoObject rows, and Header is
 * an untyped object.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Calmeria.Service.Integration.Import {
    public interface IParser : IDisposable {
        int Parse();
        List<ExpandoObject> Data { get; }
        object Header { get; }
    }
}
