/*
 * A password prompt that compares the typed text with the access password from the settings file.
 * A correct entry hides the window and sets DialogResult true. Any other close is cancelled and
 * turned into a hidden window with DialogResult false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Magnetic_Encoder_Programmer
{
    public partial class passwordWindow: Window
    {
        /// <summary>
        /// The settings file is read again each time a window is created, so a freshly saved
        /// password takes effect on the next prompt.
        /// </summary>
        private string Password = MySettings.Read().AccessPassword;
        private bool bOK = false;

        public passwordWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public passwordWindow(string EventType)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.LblEventType.Content = EventType;
        }

        void ButtonAdv_Click(object sender, RoutedEventArgs e)
        {
            if (Password == password_tb.Password)
            {
                this.Visibility = Visibility.Hidden;
                password_tb.Clear();
                // bOK must be true before DialogResult is set, because setting DialogResult starts
                // the close, and the Closing handler would otherwise cancel it and report false.
                bOK = true;
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please enter correct password.", "Authentication Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        void verifyConfigForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close without the right password, such as the title-bar button, is cancelled; the
            // window is hidden instead and the caller gets false.
            if (bOK == false)
            {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
                this.DialogResult = false;
            }
        }

        void password_tb_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same check as the button; the handler does not use its arguments.
                ButtonAdv_Click(null, null);
            }
        }
    }
}
