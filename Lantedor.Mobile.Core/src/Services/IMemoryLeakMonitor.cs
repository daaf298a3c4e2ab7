/*
 * Monitors a sequence of memory targets asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IMemoryLeakMonitor
    {
        Task MonitorAsync(IEnumerable<MemoryTarget> targets);
    }
}
