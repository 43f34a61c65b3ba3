// What the Silverlight build generates from App.xaml.
using System;
using System.Windows;

namespace SilverlightApplication18
{
    public partial class App
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/SilverlightApplication18;component/App.xaml", UriKind.Relative));
        }
    }
}
