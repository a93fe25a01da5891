/*
 * Times a block of work: the stopwatch starts when constructed, and Dispose stops it and hands the
 * elapsed time to the callback.
 */
using System;
using System.Diagnostics;

namespace Calmeria.Service.Beregning
{
    public class DisposableStopwatch : IDisposable
    {
        private readonly Stopwatch _sw;
        private readonly Action<TimeSpan> _f;

        public DisposableStopwatch(Action<TimeSpan> f)
        {
            _f = f;
            _sw = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            _sw.Stop();
            _f(_sw.Elapsed);
        }
    }
}
