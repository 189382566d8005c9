/*
 * Builds the write-single-register request and reads back the device's echo of it. SendBlocking
 * calls GeneratePayload, which packs the register address and value and resets the byte count,
 * then passes each reply data byte to ReceiveData until it returns true.
 */
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    class PresetSingleRegister : ModbusFunctionPrototype
    {
        /// <summary>
        /// Needed for RTU Modbus Function..
        /// </summary>
        private const byte WriteSingleRegisterNumber = 6;

        public ushort RegAddress;
        public ushort WriteDataValue;

        private const int MaxBytes = 4;
        private int BytesRead;

        private ushort ReturnedRegAddress;
        private ushort ReturnedDataValue;

        public PresetSingleRegister(SerialPort MySerialPort, byte ID) : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = WriteSingleRegisterNumber;    // Store function number needed
            bReceivesData = true;   // Function receives data a device   
        }

        internal override byte[] GeneratePayload()
        {
            // Both fields go out high byte first; for example RegAddress 0x1234 with
            // WriteDataValue 0x00FF gives 0x12, 0x34, 0x00, 0xFF.
            byte[] SendThisData = new byte[4];

            SendThisData[0] = (byte)((RegAddress) >> 8);
            SendThisData[1] = (byte)((RegAddress) & 0xff);
            SendThisData[2] = (byte)((WriteDataValue) >> 8);
            SendThisData[3] = (byte)((WriteDataValue) & 0xff);
            
            // Reset on every send so a reused object counts the reply bytes from zero again.
            BytesRead = 0;

            return SendThisData;
        }


        internal override bool ReceiveData(byte NewByte)
        {
            // The counter is bumped before the switch, so the cases see 1 to 4; the fourth byte
            // completes the echoed value and ends the data phase.
            BytesRead++;

            switch (BytesRead)
            {
                case 1: ReturnedRegAddress = (ushort)(NewByte << 8);
                    break;
                case 2: ReturnedRegAddress += NewByte;
                    break;
                case 3: ReturnedDataValue = (ushort)(NewByte << 8);
                    break;
                case 4: ReturnedDataValue += NewByte;
                    return true;
            }

            if (BytesRead >= MaxBytes) return true;

            return false;
        }

    }

}
