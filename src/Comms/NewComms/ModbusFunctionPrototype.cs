using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;
using System.Timers;

namespace Magnetic_Encoder_Programmer.Comms
{
    /// <summary>
    /// This is the base class inherited by all functions that transact with a modbus device.
    /// The unique parts of the functions will over-ride methods within this class.
    /// </summary>
    class ModbusFunctionPrototype
    {
        // Public members
        internal int TimeOutPeriod = 1000;          // Default time out period for every transaction

        // Private Members
        SerialPort SP;                              // Serialport used for communications. Passed in when object is created
        byte DeviceID;                              // Device identifier. Passed in when object is created
        internal byte ModbusFunctionNumber;         // This number is defined in the Modbus RTU Specifications and depends on the function being executed
        internal bool bReceivesData = false;        // Function will override as true if it will receive data back from device.
        byte ReceivedID;                            // Device ID number received from device during a response. Ensures that responses are corrct
        ushort ReceivedCRC;                         // Received CRC value from device.
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so bTimedOut is set from
        /// another thread while SendBlocking polls it.
        /// </summary>
        System.Timers.Timer TimeOut;                // Time out timer object
        bool bTimedOut;                             // Status flag for whether a transaction has timedout or not.

        /// <summary>
        /// Reply order is ID, function, optional data, CRC low byte, CRC high byte.
        /// </summary>
        enum ReceiveState
        {
            NotReceiving        = 0,
            WaitingForID        = 1,                // In this state, the Modbus function prototype is waiting for an ID byte to be received from the device
            WaitingForFunction  = 2,                // In this state, the Modbus function prototype is waiting for the function number to be echoed back from the device
            WaitingForData      = 3,                // If a function expects data from the device, this state waits for each byte to be received
            WaitingForChecksum1 = 4,                // In this state, the Modbus function prototype is waiting for the first checksum byte to be received
            WaitingForChecksum2 = 5                 // In this state, the Modbus function prototype is waiting for the second (and last) checksum byte to be received
        }
        ReceiveState MyReceiveState;

        /// <summary>
        /// Base class constructor. Accepts a serial port object and the device int ID number 
        /// </summary>
        public ModbusFunctionPrototype(SerialPort MySerialPort, byte ID)
        {
            SP = MySerialPort;                          // Store local copy of serial port object
            TimeOut = new System.Timers.Timer();
            // The timer is created once per instance, and each SendBlocking call re-arms it.
            TimeOut.Elapsed += new ElapsedEventHandler(TimeOutElapsed);
            DeviceID = ID;                              // Store ID for transactions
        }

        /// <summary>
        /// This method is user called to send a function command to a device, and wait for a response or a timeout.
        /// The method is blocking so the application will be waiting until the method completes.
        /// Returns true if the operation was successful, false If a time out occurred, or the wrong data was received back
        /// </summary>
        public bool SendBlocking()
        {
            try
            {
                // With no port, or a closed one, nothing is sent and the call returns false.
                if ((SP != null) && (SP.IsOpen))
                {
                    List<byte> SendData = new List<byte>();     // List to store all the data to send in

                    // Request frame: device ID, function number, payload, then the CRC low byte
                    // and high byte.
                    SendData.Add(DeviceID);                     // Add device ID
                    SendData.Add(ModbusFunctionNumber);         // Add function number

                    // Called before any reply is read, so overrides use it to reset their receive
                    // state.
                    byte[] Payload = GeneratePayload();         // Generate any unique payload data

                    if (Payload != null)                        // If payload returns something, add to list
                    {
                        for (int i = 0; i < Payload.Length; i++)
                        {
                            SendData.Add(Payload[i]);
                        }
                    }
                    // The CRC covers ID, function and payload, but not itself.
                    ushort ChecksumValue = Modbus_CRC(SendData);    // Now calculate the checksum value
                    // The CRC goes low byte first, unlike register values, which go high byte
                    // first.
                    SendData.Add((byte)(ChecksumValue & 0xFF));     // Add lower byte of checksum
                    SendData.Add((byte)(ChecksumValue >> 8));       // Add upper byte of checksum

                    SP.Write(SendData.ToArray(), 0, SendData.Count); // Write all buffer data to serial port.

                    // Reply bytes that arrive before this point stay in the port's input buffer,
                    // so none are missed.
                    MyReceiveState = ReceiveState.WaitingForID;     // Set the receive state machine state
                    bTimedOut = false;                              // Clear the timeout flag
                    // The period covers the whole reply, not each byte.
                    TimeOut.Interval = TimeOutPeriod;               // Set the timeout timer interval to the function specific timeout
                    TimeOut.Enabled = true;                         // Starts the time out timer counting down

                    bool Finished = false;                          // Flag to prevent the still to check after completed transaction

                    List<byte> ChecksumList = new List<byte>();     // List to accumulate data that will be used to calculate the checksum

                    // The loop ends on a matching CRC, on timeout, or on an exception. A CRC
                    // mismatch does not end it.
                    while ((!Finished) && (!bTimedOut))             // Loop until the transaction is finished or times out
                    {
                        if (SP.BytesToRead > 0)                     // If we have a byte to read do the following
                        {
                            byte NewByte = (byte)SP.ReadByte();     // Read the new byte from the serial port

                            switch (MyReceiveState)                 // Choose the current receive state to operate in
                            {
                                case ReceiveState.WaitingForID:     // If we are waiting for an ID..

                                    ReceivedID = NewByte;                   // Store the received ID
                                    // Bytes that do not match the device ID are dropped, so stray
                                    // bytes before a reply are skipped.
                                    if (ReceivedID == DeviceID)             // If the device ID is correct, then move to waiting for function number
                                    {
                                        MyReceiveState = ReceiveState.WaitingForFunction;
                                        ChecksumList.Add(NewByte);
                                    }
                                    else                                    // If not correct, stay waiting for correct ID
                                    {
                                        MyReceiveState = ReceiveState.WaitingForID;
                                        ChecksumList.Clear();
                                    }
                                    break;

                                case ReceiveState.WaitingForFunction:   // If we are waiting for the function number..

                                    // Any other function byte restarts the search for the ID. A
                                    // Modbus exception reply (function with the high bit set)
                                    // therefore ends in a timeout, not in an immediate false.
                                    if (NewByte == ModbusFunctionNumber)// If correct function number
                                    {
                                        if (bReceivesData) MyReceiveState = ReceiveState.WaitingForData; // If the Function expects data back from device
                                        else MyReceiveState = ReceiveState.WaitingForChecksum1;
                                        ChecksumList.Add(NewByte);
                                    }
                                    else                                // If not correct, wait for new ID number
                                    {
                                        MyReceiveState = ReceiveState.WaitingForID;
                                        ChecksumList.Clear();
                                    }
                                    break;

                                case ReceiveState.WaitingForData:       // If we are waiting for data to be received

                                    // The override returns true on its last data byte. The byte
                                    // still joins ChecksumList before the state moves on.
                                    if (ReceiveData(NewByte) == true) MyReceiveState = ReceiveState.WaitingForChecksum1;
                                    ChecksumList.Add(NewByte);
                                    break;
                                case ReceiveState.WaitingForChecksum1:

                                    // CRC bytes are not added to ChecksumList, so the check covers
                                    // only ID, function and data.
                                    ReceivedCRC = NewByte;                                  // Set low byte of ReceivedCRC to value
                                    MyReceiveState = ReceiveState.WaitingForChecksum2;      // Move to next state
                                    break;

                                case ReceiveState.WaitingForChecksum2:

                                    ushort TestChecksum = Modbus_CRC(ChecksumList);             // Calculate checksum to expect
                                    // Low byte first. For example, 0x34 then 0x12 gives 0x1234.
                                    ReceivedCRC = (ushort)((NewByte << 8) + ReceivedCRC);       // Update received CRC value

                                    if (ReceivedCRC == TestChecksum)                            // Transaction success
                                    {   
                                        // ProcessData runs only after the CRC matches.
                                        ProcessData();                                          // Process Data
                                        return true;
                                    }
                           
                                    // On a mismatch the state stays at WaitingForChecksum2, so the
                                    // call ends on a later match or on timeout.
                                    break;

                            }

                        }
                        // Keeps the WinForms message loop running during the blocking wait, so UI
                        // events can run from inside this call.
                        Application.DoEvents();
                        
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Errors from the port, for example one closed during a transaction, are shown to
                // the user and reported as false.
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        // Method executed on time out.. Sets the timed out flag and stops the timer
        private void TimeOutElapsed(Object sender, EventArgs e)
        {
            // Runs on a timer thread. The polling loop picks up the flag on its next pass.
            bTimedOut = true;
            TimeOut.Stop();
            TimeOut.Enabled = false;
        }

        // This method is overriden by other classes to generate the correct outbound data for that function
        internal virtual byte[] GeneratePayload()
        {
            // A null payload means the request is only ID, function and CRC.
            return null;
        }

        // This method is overriden by other classes to receive the data back from a device
        internal virtual bool ReceiveData(byte NewByte)
        {
            // By default the data phase ends on the first data byte.
            return true;
        }
        
        // This method is overriden by other classes to Process data from device
        internal virtual void ProcessData()
        {

        }

        // This method is used to calculate the Modbus CRC16 checksum algorithm
        private ushort Modbus_CRC(List<byte> Buffer)
        {
            // Modbus CRC-16: start value 0xFFFF and reflected polynomial 0xA001, processed bit by
            // bit, least significant first. The ASCII input "123456789" gives 0x4B37.
            ushort wCRCWord = 0xFFFF;

            foreach (byte CurrentByte in Buffer)
            {
                
                wCRCWord ^= CurrentByte;

                for (int SHIFT_Cnt = 8; SHIFT_Cnt != 0; SHIFT_Cnt--)
                {
                    if ((wCRCWord & 1) != 0) { wCRCWord >>= 1; wCRCWord ^= 0xA001; }
                    else wCRCWord >>= 1;
                }

            }
            return wCRCWord;
        }
    }
}
