/*
 * Four photo size levels, declared in order from Small up to Full.
 */
namespace Lantedor.Mobile.Core.Medias
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }
}
