// Stand-in for WMI (System.Management) where the real one is missing (Mono on Linux): reads instances from a folder.

using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string query) => QueryString = query;

        public string QueryString { get; }
    }

    public class ManagementEventWatcher
    {
        private static readonly Regex CreationQuery = new Regex(
            @"^\s*select\s+\*\s+from\s+__InstanceCreationEvent\s+where\s+TargetInstance\s+isa\s+(['""])(\w+)\1\s*$",
            RegexOptions.IgnoreCase);

        private CancellationTokenSource watching;

        public WqlEventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Raises EventArrived once for each instance file that appears in the class folder after this
        /// call. Only "select * from __InstanceCreationEvent where TargetInstance isa 'Class'" is understood.
        /// </summary>
        public void Start()
        {
            Match match = CreationQuery.Match(Query?.QueryString ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query");
            if (watching != null)
                return;
            string className = match.Groups[2].Value;
            var seen = new HashSet<string>(WmiFolder.InstanceFiles(className));
            watching = new CancellationTokenSource();
            CancellationToken stop = watching.Token;
            // The thread keeps the watcher alive, since callers need not keep a reference to it.
            new Thread(() => Watch(className, seen, stop)) { IsBackground = true, Name = "WMI stand-in watcher" }.Start();
        }

        /// <summary>Ends the watch that Start began; no event is raised after it.</summary>
        public void Stop()
        {
            watching?.Cancel();
            watching = null;
        }

        public void Dispose() => Stop();

        private void Watch(string className, HashSet<string> seen, CancellationToken stop)
        {
            while (!stop.WaitHandle.WaitOne(1000))
            {
                foreach (string file in WmiFolder.InstanceFiles(className))
                {
                    if (stop.IsCancellationRequested || !seen.Add(file))
                        continue;
                    try
                    {
                        EventArrived?.Invoke(this, new EventArrivedEventArgs());
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("EventArrived handler failed: " + ex); // must not end the watch
                    }
                }
            }
        }
    }
}
