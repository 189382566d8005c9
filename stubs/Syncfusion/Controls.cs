// Stand-in for Syncfusion's WPF controls (a paid licence, not served): ButtonAdv and ComboBoxAdv with only
// the members that the program's XAML and code use, mapped to Syncfusion's XML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls")]

namespace Syncfusion.Windows.Controls
{
    /// <summary>
    /// Button sizes named by the windows
    /// </summary>
    public enum SizeMode
    {
        Normal
    }

    /// <summary>
    /// A Button whose caption is its Label
    /// </summary>
    public class ButtonAdv : Button
    {
        /// <summary>
        /// Caption shown on the button
        /// </summary>
        public string Label
        {
            get { return Content as string; }
            set { Content = value; }
        }

        /// <summary>
        /// Size of the button
        /// </summary>
        public SizeMode SizeMode { get; set; }
    }

    /// <summary>
    /// A ComboBox
    /// </summary>
    public class ComboBoxAdv : ComboBox
    {
    }
}
