// What the Silverlight build generates from MainPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SilverlightApplication18
{
    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal TextBlock StatusText;
        internal ListBox birdsListBox;
        internal ListBox dinoListBox;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/SilverlightApplication18;component/MainPage.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            StatusText = (TextBlock)FindName("StatusText");
            birdsListBox = (ListBox)FindName("birdsListBox");
            dinoListBox = (ListBox)FindName("dinoListBox");
        }
    }
}
