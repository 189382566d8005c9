/*
 * xUnit tests for the encoder's Modbus link, the saved settings and the conversion helpers. The
 * Modbus tests talk to the device on the serial port named by ENCODER_PORT. The bootloader test
 * must call in this order: enable the bootloader, read its version, erase, program, read the CRC,
 * write the checksum, then start the application. The settings and conversion tests need no
 * device.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

using Magnetic_Encoder_Programmer.Comms;
using Magnetic_Encoder_Programmer.Resources;

namespace Magnetic_Encoder_Programmer.Tests
{
    /// <summary>
    /// Modbus and bootloader calls against the encoder stand-in (stubs/encoder.py, slaves 1 and 2) at ENCODER_PORT
    /// </summary>
    public class ModbusRTUTests : IDisposable
    {
        ModbusRTU CommsRTU = new ModbusRTU();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts connected and addressed
        /// to slave 1. If ENCODER_PORT is unset, Connect receives null.
        /// </summary>
        public ModbusRTUTests()
        {
            CommsRTU.Connect(Environment.GetEnvironmentVariable("ENCODER_PORT"));
            CommsRTU.SetDeviceID(1);
        }

        public void Dispose()
        {
            CommsRTU.Disconnect();
        }

        [Fact]
        public void WrittenRegisterIsReadBackAndInputRegistersAreRead()
        {
            ushort[] Data;
            // 4660 is 0x1234. It is written to holding register 300 and must read back unchanged.
            Assert.True(CommsRTU.WriteSingleRegister(300, 4660));
            Assert.True(CommsRTU.ReadHoldingRegisters(300, 1, out Data));
            Assert.Equal(new ushort[] { 4660 }, Data);

            Assert.True(CommsRTU.ReadInputRegisters(2, 4, out Data));
            Assert.Equal(new ushort[] { 102, 1, 1001, 1 }, Data);   // FirmwareVersion, SystemState, DeviceIDLow, DeviceIDHigh
        }

        [Fact]
        public void FirmwareIsProgrammedThroughTheBootloader()
        {
            // The image is 300 bytes, each the low byte of i*7. The loop below sends it in blocks
            // of 128, 128 and 44 bytes.
            byte[] Firmware = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            byte MajorVersion, MinorVersion;
            bool bProgrammed, bWritten, bChecksumOK;
            ushort CRC, WrittenCRC;
            ushort[] Data;

            CommsRTU.SetDeviceID(2);                                        // Slave 1 stays in its application
            Assert.True(CommsRTU.Application_EnableBootloader());
            Assert.True(CommsRTU.Bootloader_GetFirmwareVersion(out MajorVersion, out MinorVersion));
            Assert.Equal(new byte[] { 1, 2 }, new[] { MajorVersion, MinorVersion });
            Assert.True(CommsRTU.Bootloader_EraseFlash());
            for (int Offset = 0; Offset < Firmware.Length; Offset += 128)
            {
                Assert.True(CommsRTU.Bootloader_ProgramFlash(Firmware.Skip(Offset).Take(128).ToArray(), out bProgrammed));
                Assert.True(bProgrammed);
            }
            Assert.True(CommsRTU.Bootloader_ReadCRC(out CRC));
            // The CRC the device reports must equal GetChecksum taken over the whole 300-byte
            // image.
            Assert.Equal(new AuxiliaryFunctions().GetChecksum(Firmware, Firmware.Length), CRC);
            Assert.True(CommsRTU.Bootloader_WriteChecksum(out WrittenCRC, out bWritten, out bChecksumOK));
            Assert.Equal(new object[] { CRC, true, true }, new object[] { WrittenCRC, bWritten, bChecksumOK });
            // Once slave 2 is in its bootloader, a normal input-register read must fail until
            // Bootloader_StartApplication is called.
            Assert.False(CommsRTU.ReadInputRegisters(0, 1, out Data));  // The application is stopped
            Assert.True(CommsRTU.Bootloader_StartApplication());
            Assert.True(CommsRTU.ReadInputRegisters(0, 1, out Data));
        }

        [Fact]
        public void UnansweredCallsFailWithZeroedData()
        {
            ushort[] Data;
            CommsRTU.SetDeviceID(3);                                        // Nothing answers at 3
            Assert.False(CommsRTU.ReadHoldingRegisters(5, 2, out Data));
            // Even when the call fails, the out array must have the requested length of 2 and hold
            // only zeros.
            Assert.Equal(new ushort[2], Data);
            CommsRTU.SetDeviceID(0);                                        // Out of range: 3 is kept
            Assert.Equal(3, CommsRTU.GetDeviceID());

            // A ModbusRTU that was never connected must return false instead of throwing.
            Assert.False(new ModbusRTU().WriteSingleRegister(300, 1));      // Not connected
        }
    }

    public class ConfigsResourcesTests
    {
        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            // Each run moves the working directory to a new, empty temporary folder, so Read finds
            // nothing saved and returns the defaults.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            MySettings Defaults = MySettings.Read();
            Assert.Null(Defaults.PortName);
            Assert.Equal(0, Defaults.SlaveID);

            new MySettings { PortName = "COM4", SlaveID = 17 }.Save();
            MySettings Saved = MySettings.Read();
            Assert.Equal("COM4", Saved.PortName);
            Assert.Equal(17, Saved.SlaveID);
        }

        [Fact]
        public void ConversionsAreRight()
        {
            AuxiliaryFunctions Aux = new AuxiliaryFunctions();
            // Each byte becomes two uppercase hex digits and a trailing space, and parsing accepts
            // that same form.
            Assert.Equal("01 AB FF ", Aux.ByteArrayToHexString(new byte[] { 0x01, 0xAB, 0xFF }));
            Assert.Equal(new byte[] { 0x01, 0xAB, 0xFF }, Aux.HexStringToByteArray("01 AB FF "));
            // Trace: the first sum is 200, then (200+100) mod 255 = 45 (0x2D). The second sum is
            // 200+45 = 245 (0xF5). The second sum is the high byte, giving 0xF52D. The 9 lies
            // beyond the length of 2.
            Assert.Equal(0xF52D, Aux.GetChecksum(new byte[] { 200, 100, 9 }, 2));   // Sums taken modulo 255, only the first two bytes count
            // 100 × 9/5 + 32 = 212.
            Assert.Equal(212.0, AuxiliaryFunctions.ConvertCelsiusToFahrenheit(100));
        }
    }
}
