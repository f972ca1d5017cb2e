/*
 * A user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Launcher
{
    public sealed partial class PageView : UserControl
    {
        public PageView()
        {
            InitializeComponent();
        }
    }
}
