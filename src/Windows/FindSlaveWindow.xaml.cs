/*
 * Scans every Modbus slave ID from 1 to 247 through the owner window's RTU link and lists each
 * device that answers a two-register serial-number read. The list box and SlaveIDs are filled
 * together, so a selected row index maps straight to its ID. Choosing a row enables the connect
 * button, which stores the ID in NewSlaveID and closes the window. Closing the window sets a flag
 * that ends a running scan at its next check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Magnetic_Encoder_Programmer.Resources;

namespace Magnetic_Encoder_Programmer
{
    /// <summary>
    /// Interaction logic for FindSlaveWindow.xaml
    /// </summary>
    public partial class FindSlaveWindow : Window
    {
        public byte NewSlaveID;
        private byte SelectedID;
        /// <summary>
        /// Kept index-for-index in step with LBSlaveList items; both are cleared together at the
        /// start of each scan.
        /// </summary>
        private List<byte> SlaveIDs = new List<byte>();
        /// <summary>
        /// Checked once per ID after the delay, so a close stops the scan within about one step.
        /// </summary>
        bool bStopSearch;

        public FindSlaveWindow()
        {
            InitializeComponent();
            BtnConnectToSlave.IsEnabled = false;
        }

        private async void BtnFindSlave_Click(object sender, RoutedEventArgs e)
        {
            int index;
            int found = 0;
            bStopSearch = false;

            try
            {
                // The window must have a MainWindow owner; a missing owner ends the click
                // silently, and an owner of another type throws into the catch below.
                MainWindow mainWindow = (MainWindow)Owner;
                if (mainWindow == null) { return; }

                LBSlaveList.Items.Clear();
                SlaveIDs.Clear();
                ushort[] SerialNumberData = new ushort[2];

                if (mainWindow.CommsRTU != null)
                {
                    if (mainWindow.CommsRTU.IsOpen() == true)
                    {
                        // Check Slave IDs 1 to 247
                        for (index = 1; index <= 247; index++)
                        {
                            TxtFindSlaveInfo.Text = "Checking ID " + index + " of 247";

                            mainWindow.CommsRTU.SetDeviceID((byte)index);
                            // A true result from reading two registers starting at address 5 marks
                            // the ID as a live device; a false result skips the ID.
                            if (mainWindow.CommsRTU.ReadHoldingRegisters(5, 2, out SerialNumberData) == true)
                            {
                                found++;
                                uint SerialNumber = SerialNumberData[1];
                                // Register 1 is the high word and register 0 the low word, e.g.
                                // {2, 1} gives (1 << 16) + 2 = 65538.
                                SerialNumber = (SerialNumber << 16) + SerialNumberData[0];
                                LBSlaveList.Items.Add("Slave ID: " + index + " - SN: " + SerialNumber);
                                SlaveIDs.Add((byte)index);
                            }

                            // Awaiting hands the UI thread back so the status text repaints and
                            // Window_Closing can run; at 200 ms per ID, a full scan takes at least
                            // about 49 seconds.
                            await System.Threading.Tasks.Task.Delay(200);

                            if (bStopSearch == true)
                            {
                                // Returning here skips the summary line below.
                                return;
                            }
                        }
                    }
                }
                // Also reached when the port is missing or closed, in which case it reports 0
                // devices.
                TxtFindSlaveInfo.Text = "Checked all ID's, found " + found + " devices.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            bStopSearch = true;
        }

        private void LBSlaveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 after Items.Clear at the start of a new scan.
            if (LBSlaveList.SelectedIndex < 0) { return; }
            SelectedID = SlaveIDs[LBSlaveList.SelectedIndex];
            BtnConnectToSlave.IsEnabled = true;
        }

        private void BtnConnectToSlave_Click(object sender, RoutedEventArgs e)
        {
            // SelectedID stays 0 until a row is picked, because scanned IDs start at 1.
            if (SelectedID > 0)
            {
                NewSlaveID = SelectedID;

                MainWindow MW = (MainWindow)this.Owner;
                MW.DisableSaveSettings();

                Close();
            }
            else
            {
                MessageBox.Show("No Device ID selected");
            }
        }
    }
}
