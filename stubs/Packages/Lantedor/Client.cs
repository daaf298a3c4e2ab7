// Stand-in for the maker's Lantedor.Client library (shared client types: feature flags, icons,
// units, coordinates, a FIFO task queue, type helpers), not in the first commit. Only the members
// the mobile core uses.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Client
{
    public sealed class FeatureFlag
    {
        public FeatureFlag(string id) { Id = id; }

        public string Id { get; }

        public override string ToString() => Id;
    }

    public static class FeatureFlags
    {
        public static readonly FeatureFlag UseNewClient = new FeatureFlag("use-new-client");
    }

    public enum DistanceUnit
    {
        Metric,
        Imperial,
    }

    public readonly struct GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace Lantedor.Client.Enums
{
    public enum Icons
    {
        None,
        Camera,
        Door,
        Area,
        Alarm,
        Call,
        Settings,
    }
}

namespace Lantedor.Client.Extensions
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly a satellite assembly ("X.Module") belongs to: the loaded assembly named X, if
        /// any.
        /// </summary>
        public static Assembly GetParentAssembly(this Assembly assembly)
        {
            var name = assembly.GetName().Name;
            var dot = name.LastIndexOf('.');
            if (dot <= 0)
                return null;
            var parentName = name.Substring(0, dot);
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.GetName().Name == parentName)
                    return loaded;
            }
            return null;
        }
    }

    public static class TypeExtensions
    {
        /// <summary>Parses text into the type (enums by name, then the type's own converter).</summary>
        public static bool TryParse(this Type type, string text, out object value)
        {
            value = null;
            if (text == null)
                return false;
            try
            {
                if (type.IsEnum)
                    return Enum.TryParse(type, text, true, out value);
                var converter = TypeDescriptor.GetConverter(type);
                if (!converter.CanConvertFrom(typeof(string)))
                    return false;
                value = converter.ConvertFromInvariantString(text);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }
    }
}

namespace Lantedor.Client.DataFlow
{
    public interface IFIFOQueue
    {
        Task<T> Enqueue<T>(Func<Task<T>> taskFactory);
        Task Enqueue(Func<Task> taskFactory);
    }

    /// <summary>Runs the enqueued work one item at a time, in the order it was enqueued.</summary>
    public sealed class FIFOQueue : IFIFOQueue
    {
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);

        public async Task<T> Enqueue<T>(Func<Task<T>> taskFactory)
        {
            await m_semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await taskFactory().ConfigureAwait(false);
            }
            finally
            {
                m_semaphore.Release();
            }
        }

        public Task Enqueue(Func<Task> taskFactory) => Enqueue(async () => { await taskFactory().ConfigureAwait(false); return true; });
    }
}
