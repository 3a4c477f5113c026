/*
 * Shows a collection of TileButton items; buttons added to TileButtons appear in ContentPanel,
 * which is bound to that collection.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ZalbeLio.Components.MCTile;

namespace ZalbeLio.Components.MCTile
{
    /// <summary>
    /// Interaction logic for TileContainer.xaml
    /// </summary>
    public partial class TileContainer : UserControl
    {
        public ObservableCollection<TileButton> TileButtons;

        public TileContainer()
        {
            this.TileButtons = new ObservableCollection<TileButton>();
            InitializeComponent();
            // Set after InitializeComponent, because ContentPanel exists only once the XAML is
            // loaded.
            ContentPanel.ItemsSource = this.TileButtons;
        }
    }
}
