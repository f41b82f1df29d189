using System.Windows;

namespace STool_WPF
{
    public partial class App : Application
    {
    }
}
