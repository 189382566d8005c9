using System.Linq;
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    class BootloaderReadCRC : ModbusFunctionPrototype
    {
        /// <summary>
        /// This Modbus function asks for the checksum of the flash memory.
        /// </summary>
        const byte Bootloader_ReadCRC = 0x67;                   // Function number needed for Bootloader read checksum

        int ReadBytes;
        ushort CRC;

        public BootloaderReadCRC(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = Bootloader_ReadCRC;          // Store function number
            bReceivesData = true;                               // Function receives data from a device   
        }

        internal override byte[] GeneratePayload()
        {
            // Resets the byte counter so a reused instance parses each reply from its first byte.
            // The base payload is null, so only ID, function and CRC are sent.
            ReadBytes = 0;
            return base.GeneratePayload();
        }

        /// <summary>
        /// Receive data method, fills in CRC when the data arrives..
        /// </summary>
        internal override bool ReceiveData(byte NewByte)
        {
            if (ReadBytes == 0)         // High byte can be 0
            {
                CRC = NewByte; 
                ReadBytes++;
                return false;
            }
            else                        // Low byte can be 0
            {
                // The first byte is the high byte. For example, 0x12 followed by 0x34 gives
                // 0x1234.
                CRC = (ushort)(CRC << 8);
                CRC += NewByte;

                return true;            // Transaction complete
            }
        }

        /// <summary>
        /// This public method returns the checksum from the device
        /// </summary>
        public ushort GetCRC()
        {
            return CRC;
        }

    }
}
