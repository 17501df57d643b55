/*
 * Code-behind for the advanced options view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RendaTor.Support.BeamConfiguration.Views
{
    public partial class AdvancedOptionsView : UserControl
    {
        public AdvancedOptionsView()
        {
            InitializeComponent();
        }
    }
}
