// Stand-in for the CommunityToolkit.Maui package (app icon badge), not served here. There is no
// launcher icon on this platform: the badge count is kept and can be read back.
namespace CommunityToolkit.Maui.ApplicationModel
{
    public interface IBadge
    {
        uint Count { get; }
        void SetCount(uint count);
    }

    public sealed class Badge : IBadge
    {
        public static IBadge Default { get; } = new Badge();

        public uint Count { get; private set; }

        public void SetCount(uint count) => Count = count;
    }
}
