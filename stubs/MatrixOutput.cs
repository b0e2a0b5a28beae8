// Stand-in for the video matrix output device: it keeps the routing in memory and writes it to
// the log; no hardware is driven.
using System.Collections.Generic;
using System.Linq;
using belreren.Classes;

namespace belreren
{
    public class MatrixOutput
    {
        private readonly Dictionary<int, int> _routing = new Dictionary<int, int>();
        private readonly LogClass _log;

        public MatrixOutput(LogClass log)
        {
            _log = log;
        }

        public bool IsPlaying { get; private set; }

        public bool FastSwitch { get; set; }

        public void Play() => IsPlaying = true;

        public void SelectSource(int source, int output) => _routing[output] = source;

        public void PrintOutputLog() =>
            _log.Write("MATRIX OUTPUT " + (IsPlaying ? "ON" : "OFF") + ": " + string.Join(", ", _routing.Select(r => $"output {r.Key} <- source {r.Value}")));
    }
}
