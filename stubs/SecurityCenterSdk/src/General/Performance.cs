// Stand-in for the maker's performance-counter library (Lantedor.Diagnostic.Performance): a counter
// that holds a number in memory (no Windows performance counters here).
using System;
using System.Threading;

namespace Lantedor.Diagnostic.Performance
{
    public class NumberOfPerformanceCounter : IDisposable
    {
        private long m_rawValue;

        /// <summary>Category and counter name, as "Category\Counter".</summary>
        public string Name { get; set; }

        public long RawValue
        {
            get { return Interlocked.Read(ref m_rawValue); }
            set { Interlocked.Exchange(ref m_rawValue, value); }
        }

        public void Dispose()
        {
        }
    }
}
