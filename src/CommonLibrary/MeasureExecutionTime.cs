using System;
using System.Diagnostics;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// Times the block of a using statement and writes the label and the elapsed milliseconds to
    /// Trace when it ends.
    /// </summary>
    public class MeasureExecutionTime : IDisposable
    {
        private readonly string label;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public MeasureExecutionTime(string label)
        {
            this.label = label;
        }

        public void Dispose()
        {
            Trace.WriteLine(string.Format("{0}: {1} ms", label, stopwatch.ElapsedMilliseconds));
        }
    }
}
