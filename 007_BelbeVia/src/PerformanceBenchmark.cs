/*
 * Keeps named timing records in a shared static dictionary and measures wall-clock time between a
 * start and a stop. GetBenchmark creates the dictionary on first use and returns the existing
 * entry for a name or adds a new one, so repeated calls with one name share one
 * PerformanceBenchmark. Each benchmark ignores a start while it is already running and a stop
 * without a running start, then stores Duration as Finish minus Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BelbeVia
{
    public static class PerformanceBenchmarkUtil
    {
		public static void StartBenchmark(string name) { StartBenchmark(name, String.Empty); }

		public static void StartBenchmark(string name, string desc)
        {
        }

		public static void StopBenchmark(string name)
        {
        }

		public static void OutputBenchmark(TextWriter output)
        {
        }

        public static void OutputBenchmark(XmlWriter output)
        {
        }

		public static Dictionary<string, PerformanceBenchmark> Benchmarks { get; set; }

        public static PerformanceBenchmark GetBenchmark(string name)
        {
            if (Benchmarks == null)
                Benchmarks = new Dictionary<string, PerformanceBenchmark>();

            PerformanceBenchmark benchmark = null;

            // Names are matched case-sensitively by the default comparer, and a null name throws
            // from ContainsKey.
            if (Benchmarks.ContainsKey(name))
            {
                benchmark = Benchmarks[name];
            }
            else
            {
                benchmark = new PerformanceBenchmark() { Name = name };
                Benchmarks.Add(name, benchmark);
            }

            return benchmark;
        }
    }

    public class PerformanceBenchmark
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? Start { get; set; }

        public DateTime? Finish { get; set; }

		public TimeSpan Duration { get; set; }

		public bool IsRunning { get; set; }

		public void StartBenchmark()
        {
            if (IsRunning) return;

            Start = DateTime.Now;
            IsRunning = true;
        }

        public void StopBenchmark()
        {
            if (Start == null) return;
            if (!IsRunning) return;

            Finish = DateTime.Now;
            IsRunning = false;

            // Example: a start at 10:00:00 and a stop at 10:00:02.5 give 2.5 seconds; a later
            // restart replaces Start but leaves the old Duration until the next stop.
            Duration = Finish.Value.Subtract(Start.Value);
        }

        public override string ToString()
        {
            // The duration comes first in brackets, then a tab, a dash, a tab and the name.
            return String.Format("[{1}]\t-\t{0}", Name, Duration.ToString());
        }
    }
}
