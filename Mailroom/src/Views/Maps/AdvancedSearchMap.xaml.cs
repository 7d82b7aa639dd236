/*
 * Window for the advanced map search, whose constructor loads the XAML layout and then binds it to
 * the supplied view model.
 */
using MahApps.Metro.Controls;
using Mailroom.ViewModels.Maps;

namespace Mailroom.Views.Maps
{
    /// <summary>
    /// Lógica de interacción para AdvancedSearchMap.xaml
    /// </summary>
    public partial class AdvancedSearchMap : MetroWindow
    {
        public AdvancedSearchMap(AdvancedSearchMapViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;   
        }
    }
}
