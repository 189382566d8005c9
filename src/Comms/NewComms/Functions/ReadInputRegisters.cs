using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace Magnetic_Encoder_Programmer.Comms.Functions
{
    class ReadInputRegisters : ModbusFunctionPrototype
    {
        /// <summary>
        /// Needed for RTU Modbus Function..
        /// </summary>
        private const byte ReadInputRegistersNumber = 4;

        /// <summary>
        /// Public variables used by the function..
        /// </summary>
        public ushort StartingAddress;
        public ushort RegisterQuantity;

        /// <summary>
        /// Local class variables
        /// </summary>
        int BytesRead;
        int MaxBytes;
        ushort CurrentRegister;
        bool bUpperByte = true;
        public List<ushort> RegList;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReadInputRegisters(SerialPort MySerialPort, byte ID)
            : base(MySerialPort, ID)
        {
            ModbusFunctionNumber = ReadInputRegistersNumber;    // Store function number needed
            bReceivesData = true;                               // Function receives data a device   
            RegList = new List<ushort>();
        }

        /// <summary>
        /// Overriden to generate two bytes on the function payload, starting register and total register quantity to receive
        /// </summary>
        internal override byte[] GeneratePayload()
        {
            // Start address and quantity, each high byte first. For example, start 0x0010 with
            // quantity 2 sends 0x00, 0x10, 0x00, 0x02.
            byte[] SendThisData = new byte[4];

            SendThisData[0] = (byte)(StartingAddress >> 8);
            SendThisData[1] = (byte)(StartingAddress & 0xFF);
            SendThisData[2] = (byte)(RegisterQuantity >> 8);
            SendThisData[3] = (byte)(RegisterQuantity & 0xFF);

            BytesRead = 0;                                              // Initialise number bytes read for next receive
            // Cleared on every send, so RegList only ever holds the registers of the latest reply.
            RegList.Clear();

            // Reset so that a reply cut short earlier cannot leave the pairing off by one byte.
            bUpperByte = true;

            return SendThisData;
        }
        /// <summary>
        /// Overriden to handle data received back from device, return false until finished, then return true for transaction finished.
        /// </summary>
        internal override bool ReceiveData(byte NewByte)
        {
            // The first data byte is the byte count. The data phase ends once that many more bytes
            // have arrived. For example, a count of 4 reads two registers and ends when BytesRead
            // reaches 5. A count of 0 ends at once with an empty list.
            if (BytesRead == 0) MaxBytes = NewByte; 
            else
            {
                if (bUpperByte == true)
                {
                    // Each register arrives high byte first. A register is added only when its low
                    // byte arrives.
                    CurrentRegister = (ushort)(NewByte << 8);
                    bUpperByte = false;
                }
                else
                {
                    CurrentRegister += NewByte;
                    RegList.Add(CurrentRegister);
                    bUpperByte = true;
                }
            }

            BytesRead++;
            if (BytesRead > MaxBytes) return true;
            
            return false;
        }
    }
}
