/*
 * A window whose __ element shows a hand cursor and calls the application's ShowAdvanced when a
 * mouse button is released over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace APO3GUI
{
    public partial class AdvancedHelp : Window
    {
        public AdvancedHelp()
        {
            // Must run first, because __ stays null until the XAML is loaded.
            InitializeComponent();
            __.Cursor = Cursors.Hand;
            __.MouseUp += __MouseUp;
        }

        private void __MouseUp(object sender, MouseButtonEventArgs e)
        {
            (Application.Current as App).ShowAdvanced();
        }
    }
}
