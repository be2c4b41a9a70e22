// Stand-in for the product's logging: keeps the lines in memory until they are flushed to a writer.
using System.Collections.Generic;
using System.IO;
using Enterprise.Common.PostMortemDebugging;

namespace Enterprise.Common.Logging
{
    public sealed class MemoryLog : IComponentLogger, ISupportInformationLogger, IMemoryLogFlusher
    {
        private readonly TextWriter _writer;
        private readonly List<string> _lines = new List<string>();

        public MemoryLog(TextWriter writer)
        {
            _writer = writer;
        }

        public void WriteVerbose(string message)
        {
            Log(message);
        }

        public void Log(string message)
        {
            lock (_lines)
            {
                _lines.Add(message);
            }
        }

        public void Flush()
        {
            lock (_lines)
            {
                _lines.ForEach(_writer.WriteLine);
                _writer.Flush();
                _lines.Clear();
            }
        }
    }
}
