using System;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;

using Magnetic_Encoder_Programmer.Comms;
using Magnetic_Encoder_Programmer.Comms.Functions;

namespace Magnetic_Encoder_Programmer.Comms
{
    /// <summary>
    /// ModbusRTU interface
    /// </summary>
    public class ModbusRTU
    {
        // Serial Port for Modbus Interface
        SerialPort MySerial;
        // Device ID
        byte DeviceID;
        // Fixed ID for Bootloader Code
        byte BootloaderFixedID = 0xF7;

        /// <summary>
        /// Constructor
        /// </summary>
        public ModbusRTU()
        {
     
        }

        /// <summary>
        /// Opens the serial port
        /// </summary>
        public void Connect(string PortName)
        {
            // A failed open shows a message and leaves the port closed, so IsOpen returns false
            // and later transactions return false.
            try
            {
                MySerial = new SerialPort(PortName);
                // 115200 baud, 8 data bits, no parity, one stop bit. The device must use the same
                // settings.
                MySerial.BaudRate = 115200;
                MySerial.StopBits = StopBits.One;
                MySerial.Parity = Parity.None;
                MySerial.DataBits = 8;
                MySerial.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns whether the serial port is open or not
        /// </summary>
        public bool IsOpen()
        {
            // MySerial is null until Connect has been called.
            if (MySerial != null)
            {
                if (MySerial.IsOpen) return true;
                else return false;
            }
            return false;
        }

        /// <summary>
        /// Close the serial port
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if ((MySerial != null) && (MySerial.IsOpen)) MySerial.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Public method to set the device ID
        /// </summary>
        public void SetDeviceID(byte ID)
        {
            // Only unicast Modbus addresses 1 to 247 are accepted. Any other value is ignored, and
            // the previous ID, 0 until first set, is kept.
            if ((ID >= 1) && (ID <= 247)) DeviceID = ID;
        }
        /// <summary>
        /// Public method to get the device ID
        /// </summary>
        public byte GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// Execute Modbus Function 100= Read Firmware Version
        /// </summary>
        public bool Bootloader_GetFirmwareVersion(out byte MajorVersion, out byte MinorVersion)
        {
            // Bootloader functions always address the fixed ID 0xF7 (247), whatever SetDeviceID
            // was given.
            BootloaderFirmwareVersion BootVer = new BootloaderFirmwareVersion(MySerial, BootloaderFixedID);

            if (BootVer.SendBlocking())
            {
                MajorVersion = BootVer.MajorFirmwareVersion;
                MinorVersion = BootVer.MinorFirmwareVersion;
                return true;
            }
            else
            {
                // Out parameters must be assigned on every path, so a failure reports zeros.
                MajorVersion = 0;
                MinorVersion = 0;
                return false;
            }
        }

        /// <summary>
        /// Execute Modbus Function 101 = Erase Flash Memory
        /// </summary>
        public bool Bootloader_EraseFlash()
        {
            BootloaderEraseFlash EraseFlash = new BootloaderEraseFlash(MySerial, BootloaderFixedID);
            return EraseFlash.SendBlocking();
        }

        /// <summary>
        /// Execute Modbus Function 102 = Program Flash Page
        /// </summary>
        public bool Bootloader_ProgramFlash(byte[] Data, out bool bProgrammedCorrectly)
        {
            BootloaderProgramFlash ProgramFlash = new BootloaderProgramFlash(MySerial, BootloaderFixedID);
            ProgramFlash.SetData(Data);
            // True only means a valid reply arrived. bProgrammedCorrectly carries the device's own
            // status, and callers need both.
            if (ProgramFlash.SendBlocking())
            {
                bProgrammedCorrectly = ProgramFlash.bFlashProgrammedCorrectly();
                return true;
            }
            else
            {
                bProgrammedCorrectly = false;
                return false;
            }
        }
        /// <summary>
        /// Execute Modbus Function 103 = Read Checksum
        /// </summary>
        public bool Bootloader_ReadCRC(out ushort CRC)
        {
            BootloaderReadCRC CheckSum = new BootloaderReadCRC(MySerial, BootloaderFixedID);
            if (CheckSum.SendBlocking())
            {
                CRC = CheckSum.GetCRC();
                return true;
            }
            else
            {
                CRC = 0;
                return false;
            }
        }

        /// <summary>
        /// Execute Modbus Function 105 = Write Checksum to Flash
        /// </summary>
        public bool Bootloader_WriteChecksum(out ushort CRC, out bool bWritten, out bool bSuccess)
        {
            BootloaderWriteChecksum CheckSum = new BootloaderWriteChecksum(MySerial, BootloaderFixedID);
            // CRC, bWritten and bSuccess are only meaningful when this call returns true.
            if (CheckSum.SendBlocking())
            {
                CRC = CheckSum.Get_CRC();
                bWritten = CheckSum.Get_WriteSuccess();
                bSuccess = CheckSum.Get_ChecksumSuccess();
                return true;
            }
            else
            {
                CRC = 0;
                bWritten = false;
                bSuccess = false;
                return false;
            }
        }

        /// <summary>
        /// Execute Modbus function 104 = Start Application
        /// </summary>
        public bool Bootloader_StartApplication()
        {
            BootloaderStartApplication StartApp = new BootloaderStartApplication(MySerial, BootloaderFixedID);
            return StartApp.SendBlocking();
        }

        /// <summary>
        /// Execute modbus command 110 to start the bootloader application from an application
        /// </summary>
        public bool Application_EnableBootloader()
        {
            // Uses DeviceID, not the bootloader ID, because the device is still running its
            // application when this is sent.
            EnableBootloader ApplicationEnableBootloading = new EnableBootloader(MySerial, DeviceID);
            return ApplicationEnableBootloading.SendBlocking();
        }

        /// <summary>
        /// Execute modbus function 3, Read Holding Registers
        /// </summary>
        public bool ReadHoldingRegisters(ushort StartAddress, ushort Quantity, out ushort[] ReceivedData)
        {
            ReadHoldingRegisters ReadHolding = new ReadHoldingRegisters(MySerial, DeviceID);
            ReadHolding.StartingAddress = StartAddress;
            ReadHolding.RegisterQuantity = Quantity;
            if (ReadHolding.SendBlocking() == true)
            {
                // The length follows the device's byte count, so it can differ from Quantity.
                ReceivedData = ReadHolding.RegList.ToArray();
                return true;
            }
            // On failure the caller gets Quantity zeros rather than null, so indexing needs no
            // null check.
            ReceivedData = new ushort[Quantity];
            return false;
        }

        /// <summary>
        /// Execute modbus function 4, Read Input Registers
        /// </summary>
        public bool ReadInputRegisters(ushort StartAddress, ushort Quantity, out ushort[] ReceivedData)
        {
            ReadInputRegisters ReadInput = new ReadInputRegisters(MySerial, DeviceID);
            ReadInput.StartingAddress = StartAddress;
            ReadInput.RegisterQuantity = Quantity;
            if (ReadInput.SendBlocking() == true)
            {
                ReceivedData = ReadInput.RegList.ToArray();
                return true;
            }
            ReceivedData = new ushort[Quantity];
            return false;
        }

        /// <summary>
        /// Modbus function 6.. Write single register
        /// </summary>
        public bool WriteSingleRegister(ushort Address, ushort Value)
        {
            PresetSingleRegister Preset;
            Preset = new PresetSingleRegister(MySerial, DeviceID);
            Preset.RegAddress = Address;
            Preset.WriteDataValue = Value; 
            // True means the echo reply arrived with a valid CRC.
            return Preset.SendBlocking();
        }
    }
}
