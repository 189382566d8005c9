/*
 * A serial connection dialog for choosing a COM port and a Modbus slave address from 1 to 247. The
 * constructor fills the port list and restores the saved port and slave ID from the MySettings
 * object passed in. Closing writes the chosen port and address back into that same object, so the
 * caller sees them whatever the result. The text-box handlers allow only digits and clamp the
 * address into range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer
{
    public partial class SerialUpload : Window
    {
        #region Definitions
        private const int BAUDE_RATE = 115200;
        private const byte MODBUS_WR_DELAY = 200;
        private const ushort SwitchToBootload = 10010;
        private const ushort EraseFlash = 10001;
        private const ushort ProgramFlash = 10002;
        private const ushort StartApplication = 10003;
        private const ushort AbortMission = 10004;
        private const ushort VerifyChecksum = 10005;
        public string Encoder_Password;
        public byte Access_Level = 1;

        private enum ReceiveState
        {
            WaitForNodeID,
            WaitForFunction,
            WaitForData,
            WaitForChecksum
        }
        #endregion 

        #region Variables
        public string SelectedPortName = "";
        public bool mOpened = false;
        /// <summary>
        /// Holds the caller's settings object itself, so the changes made in Closing need no return
        /// value.
        /// </summary>
        MySettings GlobalSettings;
        bool bOK = false;
        #endregion

        #region Functions
        // Constructor
        public SerialUpload(MySettings Settings)
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            foreach (string s in SerialPort.GetPortNames())
            {
                SerialPort_Names_Combo.Items.Add(s);
            }
            // SelectedPortName is also updated by SelectionChanged when the loop below sets
            // SelectedIndex.
            SelectedPortName = SerialPort_Names_Combo.Text;

            // Selects the saved port by position; if that port is no longer present, nothing is
            // selected.
            int ii = 0;
            foreach (string s in SerialPort_Names_Combo.Items)
            {
                if (Settings.PortName == s)
                {
                    SerialPort_Names_Combo.SelectedIndex = ii;
                    break;
                }
                ii++;
            }

            // 0 is the default of a fresh MySettings, so it means no saved address, and 247 is
            // shown instead.
            if (Settings.SlaveID == 0)
                slaveAddress.Text = "247";
            else
                slaveAddress.Text = Settings.SlaveID.ToString();

            GlobalSettings = Settings;
        }

        public void UpdateSettings(MySettings NewSettings)
        { }
        #endregion

        #region Event Handling
        /// <summary>
        /// If Open was not pressed, the close is cancelled, the window is hidden and the dialog
        /// result is false; either way the port and address are saved below.
        /// </summary>
        private void serialPortConnection_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bOK == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
                this.DialogResult = bOK;
            }

            // The bounds check keeps SelectedItem from being null when no port is selected.
            if ((SerialPort_Names_Combo.Items.Count > 0) && (SerialPort_Names_Combo.SelectedIndex >= 0) 
                && (SerialPort_Names_Combo.SelectedIndex < SerialPort_Names_Combo.Items.Count))
            {
                GlobalSettings.PortName = SerialPort_Names_Combo.SelectedItem.ToString();
            }
            // The text handlers keep the box within "1" to "247", so the conversion fits in a
            // ushort.
            GlobalSettings.SlaveID = Convert.ToUInt16(slaveAddress.Text);
        }

        private void Open_Port_Lbl_Click(object sender, RoutedEventArgs e)
        {
            bOK = true;
            // bOK is set first so the close that DialogResult triggers is not cancelled in the
            // Closing handler.
            this.DialogResult = true;
        }

        private void refresh_btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SerialPort_Names_Combo.Items.Clear();
                foreach (string s in SerialPort.GetPortNames())
                {
                    SerialPort_Names_Combo.Items.Add(s);
                }
                // Picks the first port after each refresh; any exception here is shown in a
                // message box.
                this.SerialPort_Names_Combo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public List<string> GetPortNames()
        {
            List<string> returnlist = new List<string>();
            foreach (string s in SerialPort.GetPortNames())
            {
                returnlist.Add(s);
            }
            return returnlist;
        }

        #region Combo Boxes
        private void SerialPort_Names_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null while Items.Clear runs in a refresh; the
                // NullReferenceException is swallowed and the previous name is kept.
                SelectedPortName = SerialPort_Names_Combo.SelectedItem.ToString();
            }
            catch
            { }
        }
        #endregion

        #region Text Boxes
        private void slaveAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !this.TextBoxTextAllowed(e.Text);
        }

        private void slaveAddress_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!this.TextBoxTextAllowed(text))
                {
                    // The paste is refused if any character is not numeric, or if the pasted data
                    // is not text.
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool TextBoxTextAllowed(string Text)
        {
            // Char.IsNumber also accepts Unicode numerics such as '²', which int.TryParse rejects,
            // so TextChanged then resets the box to "247"; an empty string passes.
            return Array.TrueForAll<Char>(Text.ToCharArray(),
                delegate(Char c) { return Char.IsNumber(c); });      
        }

        private void slaveAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In WPF a space does not arrive through PreviewTextInput, so it is blocked here
            // instead.
            if (e.Key == Key.Space)
                e.Handled = true;           
        }

        private void slaveAddress_LostFocus(object sender, RoutedEventArgs e)
        {
             try
            {
                // check if input is numeric
                int outNum;
                // Applies the same clamp as TextChanged; any conversion exception is swallowed.
                if (!int.TryParse(slaveAddress.Text, out outNum))
                {
                    this.slaveAddress.Text = "247";
                }
                else if (Convert.ToUInt16(slaveAddress.Text) < 1)
                    this.slaveAddress.Text = "1";
                else if (Convert.ToUInt16(slaveAddress.Text) > 247)
                    this.slaveAddress.Text = "247";
            }
            catch
            { }
        }

        private void slaveAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
             // check if input is numeric
            int outNum;
            // An empty box or a value too large for int fails here and becomes "247"; setting Text
            // raises this handler again, and it then passes.
            if (!int.TryParse(slaveAddress.Text, out outNum))
            {
                this.slaveAddress.Text = "247";
                return;
            }

            // For example, typing "0" gives "1" and typing "300" gives "247".
            if (outNum < 1)
                this.slaveAddress.Text = "1";
            else if (outNum > 247)
                this.slaveAddress.Text = "247";
        }
        #endregion
        #endregion
    }
}
