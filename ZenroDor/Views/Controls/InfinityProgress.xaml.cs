/*
 * Code-behind for a user control defined in XAML; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenroDor.Views.Controls
{
    public partial class InfinityProgress : UserControl
    {
        public InfinityProgress()
        {
            InitializeComponent();

        }
    }
}
