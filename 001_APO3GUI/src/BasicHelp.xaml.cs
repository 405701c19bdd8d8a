/*
 * A window whose __ element shows a hand cursor and calls the application's ShowBasic on mouse-up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace APO3GUI
{
    public partial class BasicHelp : Window
    {
        public BasicHelp()
        {
            InitializeComponent();
            __.Cursor = Cursors.Hand;
            // The explicit delegate wrapper behaves the same as passing the method group.
            __.MouseUp += new MouseButtonEventHandler(__MouseUp);
        }

        private void __MouseUp(object sender, MouseButtonEventArgs e)
        {
            (Application.Current as App).ShowBasic();
        }
    }
}
