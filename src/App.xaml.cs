using System.Windows;

namespace Magnetic_Encoder_Programmer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
