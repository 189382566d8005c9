using System.Linq;
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    class BootloaderWriteChecksum : ModbusFunctionPrototype
    {

        const byte Bootloader_WriteChecksum = 0x69;          // Function number needed for Bootloader write checksum

        int BytesRead;

        ushort ChecksumValue;
        bool bWriteSuccess;
        bool bChecksumSuccess;


        public BootloaderWriteChecksum(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = Bootloader_WriteChecksum;    // Store function number
            bReceivesData = true;                               // Function receives data from a device   
        }

        /// <summary>
        /// Overrides the GeneratePayload method
        /// </summary>
        internal override byte[] GeneratePayload()
        {
            // Every result is cleared before sending, so a reused instance never reports values
            // from an earlier reply.
            BytesRead = 0;
            ChecksumValue = 0;
            bWriteSuccess = false;
            bChecksumSuccess = false;

            return base.GeneratePayload();
        }

        /// <summary>
        /// Receive data method, fills in CRC when the data arrives..
        /// </summary>
        internal override bool ReceiveData(byte NewByte)
        {
            // The reply has four data bytes: checksum high, checksum low, a checksum flag
            // (non-zero means OK), then a write flag (zero means written). For example, 0xAB, 0xCD
            // gives 0xABCD.
            if (BytesRead == 0) ChecksumValue = (ushort)(NewByte << 8);
            else if (BytesRead == 1) ChecksumValue += NewByte;
            else if (BytesRead == 2)
            {
                if (NewByte != 0) bChecksumSuccess = true;
            }
            else
            {
                if (NewByte == 0) bWriteSuccess = true;
                // The fourth byte ends the data phase. Returning true moves the base class on to
                // the CRC.
                return true;
            }
            BytesRead++;
            return false;
        }

        /// <summary>
        /// Return Write success flag
        /// </summary>
        public bool Get_WriteSuccess()
        {
            return bWriteSuccess;
        }

        /// <summary>
        /// Return Checksum success flag
        /// </summary>
        public bool Get_ChecksumSuccess()
        {
            return bChecksumSuccess;
        }

        /// <summary>
        /// Return Checksum Value;
        /// </summary>
        public ushort Get_CRC()
        {
            return ChecksumValue;
        }
    }
}
