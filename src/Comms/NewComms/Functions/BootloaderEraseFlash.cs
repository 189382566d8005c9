using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    /// <summary>
    /// Sent to the bootloader's fixed ID. The reply carries no data, only ID, function and CRC.
    /// </summary>
    class BootloaderEraseFlash : ModbusFunctionPrototype
    {
        /// <summary>
        /// Needed for Modbus RTU interface
        /// </summary>
        const byte Bootloader_EraseFlash = 0x65;

        public BootloaderEraseFlash(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = Bootloader_EraseFlash;           // Store function number
            // Allows five seconds instead of the 1000 ms default before SendBlocking gives up on
            // the reply.
            TimeOutPeriod = 5000;
        }
        /// <summary>
        /// This function generates the payload, or the data to be sent with the command
        /// </summary>
        internal override byte[] GeneratePayload()
        {
            // bReceivesData stays false, so any data bytes in the reply would be taken as CRC
            // bytes.
            return new byte[] { 0x42, 0x42, 0x42, 0x42 };       // Code to perform erase
        }
    }
}
