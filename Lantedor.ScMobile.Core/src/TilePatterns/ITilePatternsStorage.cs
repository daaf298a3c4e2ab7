namespace Lantedor.ScMobile.Core.TilePatterns
{
    /// <summary>
    /// Supplies tile pattern definitions as a single XML document.
    /// </summary>
    public interface ITilePatternsStorage
    {
        /// <summary>
        /// Get XML representation of all available tile patterns.
        /// </summary>
        string GetTilePatternsXml();
    }
}
