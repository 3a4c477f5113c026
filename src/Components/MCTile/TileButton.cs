using System.Windows.Controls;

namespace ZalbeLio.Components.MCTile
{
    /// <summary>
    /// One tile of a TileContainer.
    /// </summary>
    public class TileButton : Button
    {
    }
}
