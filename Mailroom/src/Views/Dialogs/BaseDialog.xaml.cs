using MahApps.Metro.Controls;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Logica di interazione per BaseDialog.xaml
    /// </summary>
    public partial class BaseDialog : MetroWindow
    {
        /// <summary>
        /// No DataContext is set here, so bindings resolve against whatever a caller assigns.
        /// </summary>
        public BaseDialog()
        {
            InitializeComponent();
        }
    }
}
