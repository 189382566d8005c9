using System.Linq;
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    /// <summary>
    /// The bootloader answers with two data bytes, major first and then minor.
    /// </summary>
    class BootloaderFirmwareVersion : ModbusFunctionPrototype
    {
        /// <summary>
        /// This Modbus function asks for the major.minor version of the firmware required.
        /// </summary>
        const byte Bootloader_GetVersionNumber = 0x64;          // Function number needed for Bootloader version

        /// <summary>
        /// To hold maximum number of bytes expected
        /// </summary>
        const byte MaxBytes = 2;
        /// <summary>
        /// To hold number of bytes read
        /// </summary>
        int ByteCount;
        /// <summary>
        /// Variable to hold the major part of the bootloader firmware version
        /// </summary>
        public byte MajorFirmwareVersion;
        /// <summary>
        /// Variable to hold the minor part of the bootloader firmware version
        /// </summary>
        public byte MinorFirmwareVersion;

        /// <summary>
        /// Constructor for BootloaderFirmwareVersion
        /// </summary>
        public BootloaderFirmwareVersion(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            // The field is inherited, and SendBlocking uses it both in the request and to match
            // the echoed function byte.
            ModbusFunctionNumber = Bootloader_GetVersionNumber;     // Store near class copy of function number needed
            bReceivesData = true;                                   // Function receives data from a device   
        }

        /// <summary>
        /// Overrides the ReceiveData function. Called for each byte that arrives to the port. returns true when transaction complete.
        /// </summary>
        internal override bool ReceiveData(byte NewByte)
        {
            // ByteCount is never reset, so an instance handles one transaction only. ModbusRTU
            // creates a fresh one for each call.
            ByteCount++;                                         // Increment number of bytes read.

            if (ByteCount == 1)                                 // If this is first byte.. it is the major version
            {
                MajorFirmwareVersion = NewByte;                 // Store major version byte
                return false;                                   // Transaction not complete yet
            }
            else                                                // However, if the second byte.. it is the minor version
            {
                // Any byte after the first is taken as the minor version and ends the data phase,
                // so the base class moves on to the CRC.
                MinorFirmwareVersion = NewByte;                 // Store firmware version
                return true;                                    // Transaction complete
            }
        }

    }
}
