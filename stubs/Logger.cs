// Stand-in for the logger package, an outside package that can't be had. It traces to a
// System.Diagnostics.TraceSource and holds only the members that this library calls.
using System;
using System.Diagnostics;

namespace IXVANOR.External.Logger
{
    public static class Logger
    {
        public static TraceSource Source { get; } = new TraceSource("IXVANOR");

        public static void Info(string message)
        {
            Source.TraceInformation(message);
        }
    }

    /// <summary>
    /// Traces a Start event with the activity name when created and a Stop event when disposed.
    /// </summary>
    public class ActivityScope : IDisposable
    {
        private readonly TraceSource _source;

        private readonly string _activityName;

        public ActivityScope(TraceSource source, string activityName)
        {
            _source = source;
            _activityName = activityName;
            _source.TraceEvent(TraceEventType.Start, 0, _activityName);
        }

        public void Dispose()
        {
            _source.TraceEvent(TraceEventType.Stop, 0, _activityName);
        }
    }
}
