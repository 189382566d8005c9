using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    /// <summary>
    /// Sent to the device's own ID rather than the bootloader's fixed ID, asking the running
    /// application to hand over to its bootloader.
    /// </summary>
    class EnableBootloader : ModbusFunctionPrototype
    {
        /// <summary>
        /// RTU Interface needed for Enable Bootloader function
        /// </summary>
        private const byte EnableBootloadCommand = 110;

        /// <summary>
        /// Constructor
        /// </summary>
        public EnableBootloader(SerialPort MySerialPort, byte ID) : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = EnableBootloadCommand;    // Store function number
            // One reply byte is expected. The inherited ReceiveData ends the data phase on the
            // first byte.
            bReceivesData = true;                           // Receives data
        }
        /// <summary>
        /// Overridden to generate payload data
        /// </summary>
        internal override byte[] GeneratePayload()
        {
            // Fixed four-byte payload that goes with function 110.
            return new byte[] { 0x42, 0x42, 0x42, 0x42 };
        }
    }
}
