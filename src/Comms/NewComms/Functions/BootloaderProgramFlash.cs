using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    /// <summary>
    /// One instance sends one flash page, given through SetData. The reply is a single status byte.
    /// </summary>
    class BootloaderProgramFlash : ModbusFunctionPrototype
    {

        const byte Bootloader_ProgramFlash = 0x66;          // Program flash Bootloader Command

        byte[] Data;                                        // Data to send for operation

        bool bCorrect;                                      // Data returned indicates if flash was written correctly.

        public BootloaderProgramFlash(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = Bootloader_ProgramFlash; // Store function number
            bReceivesData = true;                           // Receives data   
            TimeOutPeriod = 3000;                           // 3 second time out
        }

        /// <summary>
        /// This function allows the flash data to be assigned before sending the transaction
        /// </summary>
        public void SetData(byte[] NewData)
        {
            // The array is sent as given. If it is null, only ID, function and CRC are sent.
            Data = NewData;
        }

        /// <summary>
        /// This function generates the data to be sent with the command
        /// </summary>
        internal override byte[] GeneratePayload()
        {
            return Data;
        }

        /// <summary>
        /// This function overrides the received data from a device method.. and stores whether the flash was programmed correctly or not.
        /// </summary>
        internal override bool ReceiveData(byte NewByte)
        {
            // Any non-zero status counts as success. bCorrect is never cleared, so each page needs
            // a new instance.
            if (NewByte != 0) bCorrect = true;
            // The reply has exactly one data byte, so the data phase always ends here.
            return true;
        }

        /// <summary>
        /// This public method returns whether the flash was programmed correctly or not.
        /// </summary>
        public bool bFlashProgrammedCorrectly()
        {
            return bCorrect;
        }

    }
}
