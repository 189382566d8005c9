using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    class BootloaderStartApplication : ModbusFunctionPrototype
    {
        /// <summary>
        /// This Modbus function asks the bootloader to start the application.
        /// </summary>
        const byte Bootloader_StartApplication = 0x68;          // Function number needed for Bootloader start application

        public BootloaderStartApplication(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            // bReceivesData keeps its default of false, so the reply is only ID, function and CRC.
            ModbusFunctionNumber = Bootloader_StartApplication; // Store function number
        }
    }
}
