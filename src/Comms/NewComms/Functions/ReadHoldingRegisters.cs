using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    /// <summary>
    /// All request and reply handling is inherited. Only the function number differs.
    /// </summary>
    class ReadHoldingRegisters : ReadInputRegisters
    {
        /// <summary>
        /// The only change is the Modbus function number, in this case 3 instead of 4.
        /// </summary>
        private const byte ReadHoldingRegistersNumber = 3; 
        /// <summary>
        /// Constructor
        /// </summary>
        public ReadHoldingRegisters(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            // Must follow the base constructor, which sets function number 4.
            ModbusFunctionNumber = ReadHoldingRegistersNumber; // Store function number needed
        }
    }
}
