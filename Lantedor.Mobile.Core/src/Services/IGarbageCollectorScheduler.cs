/*
 * Internal contract that runs a collection after a delay given in milliseconds.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    internal interface IGarbageCollectorScheduler
    {
        Task ExecuteCollection(int delayInMs);
    }
}
