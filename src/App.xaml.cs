using System.Windows;

namespace Zalratec.Kinect.TestSuite
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
