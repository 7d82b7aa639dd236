using System.Windows.Controls;

namespace Mailroom.Views.Controls
{
    /// <summary>
    /// The tag picker of a MultipleTag2ViewModel.
    /// </summary>
    public partial class MultipleTag2Control : UserControl
    {
        public MultipleTag2Control()
        {
            InitializeComponent();
        }
    }
}
