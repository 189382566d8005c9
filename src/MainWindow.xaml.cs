/*
 * Connects to an encoder over Modbus RTU, reads and writes its input registers, scans for its
 * slave ID and flashes firmware through its bootloader. All button handlers share one ModbusRTU
 * instance and one settings object loaded when the window is created. Connect opens the port and
 * sets the slave ID that later commands use. The settings are saved when the window closes unless
 * DisableSaveSettings was called first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

using Magnetic_Encoder_Programmer.Comms;
using Magnetic_Encoder_Programmer.Resources;

namespace Magnetic_Encoder_Programmer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public ModbusRTU CommsRTU = new ModbusRTU();        // Modbus interface to the encoder
        MySettings Settings = MySettings.Read();            // Port name and slave ID from Settings.xml
        bool bSaveSettings = true;                          // Settings are saved on closing unless cleared
        const int PageSize = 128;                           // Firmware bytes sent with each program flash command

        public MainWindow()
        {
            InitializeComponent();
            PreventTouchToMousePromotion.Register(this);
        }

        /// <summary>
        /// Stops the settings from being saved when the window closes
        /// </summary>
        public void DisableSaveSettings()
        {
            bSaveSettings = false;
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the dialog returns true. The port name and slave ID are then
            // taken from the shared Settings object that the dialog was given.
            if (new SerialUpload(Settings).ShowDialog() != true) return;

            // Any earlier connection is closed first, so pressing Connect again reopens the port
            // rather than stacking a second connection.
            CommsRTU.Disconnect();
            CommsRTU.Connect(Settings.PortName);
            CommsRTU.SetDeviceID((byte)Settings.SlaveID);

            ushort[] Data;
            ConnectionResponse Response = ConnectionResponse.NoConnection;
            if (CommsRTU.IsOpen())
            {
                // A one-register read at address 0 probes for a reply. An open port that gets an
                // answer gives ConnectedOK, and one without an answer gives ConnectedNoResponse. A
                // port that failed to open keeps NoConnection.
                if (CommsRTU.ReadInputRegisters(0, 1, out Data)) Response = ConnectionResponse.ConnectedOK;
                else Response = ConnectionResponse.ConnectedNoResponse;
            }
            TxtStatus.Text = Response.ToString();
        }

        private void BtnFindSlave_Click(object sender, RoutedEventArgs e)
        {
            byte PreviousID = CommsRTU.GetDeviceID();       // The scan leaves the last scanned ID set
            FindSlaveWindow FindSlave = new FindSlaveWindow();
            FindSlave.Owner = this;
            FindSlave.ShowDialog();
            // A NewSlaveID of zero counts as nothing chosen, so the ID from before the scan is
            // restored.
            CommsRTU.SetDeviceID(FindSlave.NewSlaveID > 0 ? FindSlave.NewSlaveID : PreviousID);
        }

        private void BtnReadRegisters_Click(object sender, RoutedEventArgs e)
        {
            InputRegistersEnum[] Registers = (InputRegistersEnum[])Enum.GetValues(typeof(InputRegistersEnum));
            ushort[] Data;

            LBRegisters.Items.Clear();
            // One contiguous block is read from address 0 up to the last enum value plus one. If
            // the highest value is 5, six registers are read. The enum's last member must be its
            // highest value, because each value then indexes Data directly.
            if (!CommsRTU.ReadInputRegisters(0, (ushort)(Registers.Last() + 1), out Data))
            {
                TxtStatus.Text = "No answer to Read Registers";
                return;
            }
            foreach (InputRegistersEnum Register in Registers)
            {
                ushort Value = Data[(int)Register];
                // SystemState is shown by its SystemStateEnum name, and every other register is
                // shown as its raw number.
                if (Register == InputRegistersEnum.SystemState) LBRegisters.Items.Add(Register + ": " + (SystemStateEnum)Value);
                else LBRegisters.Items.Add(Register + ": " + Value);
            }
            TxtStatus.Text = "Registers read";
        }

        private void BtnWriteRegister_Click(object sender, RoutedEventArgs e)
        {
            ushort Address, Value;
            // Both fields must parse as whole numbers from 0 to 65535. Bad input is rejected
            // before the password prompt appears.
            if (!ushort.TryParse(TxtRegisterAddress.Text, out Address) || !ushort.TryParse(TxtRegisterValue.Text, out Value))
            {
                TxtStatus.Text = "Address and value must be numbers";
                return;
            }
            if (new AdvConfigPasswordWindow().ShowDialog() != true) return;

            if (CommsRTU.WriteSingleRegister(Address, Value)) TxtStatus.Text = "Register " + Address + " written";
            else TxtStatus.Text = "Register " + Address + " not confirmed by the encoder";
        }

        private void BtnUploadFirmware_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog FirmwareDialog = new OpenFileDialog();
            FirmwareDialog.Filter = "Firmware (*.bin)|*.bin|All files (*.*)|*.*";
            if (FirmwareDialog.ShowDialog() != true) return;
            if (new passwordWindow("Upload Firmware").ShowDialog() != true) return;

            TxtStatus.Text = UploadFirmware(File.ReadAllBytes(FirmwareDialog.FileName));
        }

        /// <summary>
        /// Programs the firmware through the encoder's bootloader, returns the status to show
        /// </summary>
        string UploadFirmware(byte[] Firmware)
        {
            byte MajorVersion, MinorVersion;
            bool bProgrammed, bWritten, bChecksumOK;
            ushort CRC;

            CommsRTU.Application_EnableBootloader();        // Result not needed: the encoder may already be in its bootloader
            if (!CommsRTU.Bootloader_GetFirmwareVersion(out MajorVersion, out MinorVersion)) return "Upload failed: no bootloader version";
            if (!CommsRTU.Bootloader_EraseFlash()) return "Upload failed: erase flash";
            // The firmware is sent in 128-byte pages. A 300-byte file goes out at offsets 0, 128
            // and 256, and the last page is only 44 bytes.
            for (int Offset = 0; Offset < Firmware.Length; Offset += PageSize)
            {
                byte[] Page = Firmware.Skip(Offset).Take(PageSize).ToArray();
                // A page fails if the command gets no answer or if the encoder reports it
                // unprogrammed. The offset in the message shows where the upload stopped.
                if (!CommsRTU.Bootloader_ProgramFlash(Page, out bProgrammed) || !bProgrammed) return "Upload failed: program flash at byte " + Offset;
            }
            // The CRC read back from the encoder must equal the checksum computed locally over the
            // whole file before it is written and the application is started.
            if (!CommsRTU.Bootloader_ReadCRC(out CRC) || (CRC != new AuxiliaryFunctions().GetChecksum(Firmware, Firmware.Length))) return "Upload failed: checksum compare";
            if (!CommsRTU.Bootloader_WriteChecksum(out CRC, out bWritten, out bChecksumOK) || !bWritten || !bChecksumOK) return "Upload failed: write checksum";
            if (!CommsRTU.Bootloader_StartApplication()) return "Upload failed: start application";
            return "Upload finished, bootloader version " + MajorVersion + "." + MinorVersion;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CommsRTU.Disconnect();
            // Settings are only saved after the port has been closed.
            if (bSaveSettings) Settings.Save();
        }
    }
}
