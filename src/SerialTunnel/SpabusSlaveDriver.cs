/*
 * Simulates a set of slave devices that answer text request frames arriving on a serial port. Each
 * chunk the port delivers is fed one character at a time through a staged parser in
 * serialPort_DataReceived. The parser fills one shared SpabusRequest and, when a frame ends with a
 * carriage return, calls respondSpabusRequest, which looks up the slave, channel and inputs and
 * writes a reply ending in an XOR checksum. Parser state lives in instance fields, so a frame may
 * span several chunks; a timer armed after a chunk that leaves a frame open clears that state
 * through timeOut, and both methods hold the instance lock. A second timer calls autoSim every
 * second to give simulated inputs random values, while callers build slaves, channels and address
 * ranges with addSlave, addChannel and the add...Range methods.
 */
using System;

using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;

using System.IO.Ports;

namespace SerialTunnel
{
    public class SpabusSlaveDriver
    {

        #region public fields
        /// <summary>
        /// SpabusSlave objects searched by respondSpabusRequest and walked by autoSim. addSlave
        /// keeps their Ids unique, but the list is public and can also be edited directly.
        /// </summary>
        public ArrayList slaves;

        /// <summary>
        /// The constructor configures it for 9600 baud, even parity, 7 data bits and one stop bit
        /// on the first port name the system reports, but does not call Open, so it must be opened
        /// through this field before frames can arrive.
        /// </summary>
        public SerialPort serialPort;
        /// <summary>
        /// When true, each received chunk is written back to the port after it has been parsed, so
        /// a reply triggered by that chunk goes out before its echo. The echo is the whole raw
        /// chunk, including characters outside any frame.
        /// </summary>
        public bool echoEnabled;

        /// <summary>
        /// Milliseconds of silence allowed after a chunk that leaves a frame unfinished. It is the
        /// due time used when charTimeoutTimer is armed at the end of serialPort_DataReceived, so a
        /// change takes effect from the next arming.
        /// </summary>
        public int charTimeout = 5000;
        public char[] buffer = new char[128];
        #endregion
        #region private fields
        /// <summary>
        /// Kept in a field so the periodic simulation timer stays referenced for the life of the
        /// driver.
        /// </summary>
        private Timer autoSimTimer;

        /// <summary>
        /// Dormant until serialPort_DataReceived arms it; timeOut disarms it again after it fires.
        /// </summary>
        private Timer charTimeoutTimer;

        /// <summary>
        /// Source of the random values autoSim writes into inputs.
        /// </summary>
        private Random autoSimRandomValuesGenerator;

        /// <summary>
        /// The single request object the parser fills field by field and respondSpabusRequest
        /// reads. It is reused for every frame: resetRequestProcessingVariables clears only
        /// dataItems, and the other fields keep their last values until the next frame overwrites
        /// them.
        /// </summary>
        private SpabusRequest spabusRequest;

        /// <summary>
        /// Raw text of every chunk received while a frame was open, appended at the end of
        /// serialPort_DataReceived and cleared on each reset.
        /// </summary>
        private string requestString = "";
        /// <summary>
        /// Parser position: 0 waits for '&gt;', 1 reads the slave number, 2 expects R or W after a
        /// three-digit number, 3 reads the first channel, 4 the last channel, 5 expects a data-type
        /// letter after a three-digit last channel, 6 reads the first data address, 7 the last one,
        /// 8 the data items of a W frame, 9 the two checksum characters and 10 the closing carriage
        /// return.
        /// </summary>
        private int requestStage = 0;

        /// <summary>
        /// Each pair below holds the characters collected so far for one part of the frame and how
        /// many were taken; the count decides whether a character is the first, a middle or a
        /// full-length one, and when the text is converted.
        /// </summary>
        private string slaveNumber = "";
        private int slaveNumberCharsCount = 0;

        private string firstChannel = "";
        private int firstChannelCharsCount = 0;

        private string lastChannel = "";
        private int lastChannelCharsCount = 0;

        private string firstData = "";
        private int firstDataCharsCount = 0;

        private string lastData = "";
        private int lastDataCharsCount = 0;

        private string dataItem = "";
        private int dataItemCharsCount = 0;

        private string checksum = "";
        private int checksumCharsCount = 0;
        #endregion
        #region delegates
        /// <summary>
        /// Both delegates carry text in SerialDataEventArgs: received chunks go through
        /// DataReceived and written replies through DataTransmitted.
        /// </summary>
        public delegate void DataReceivedEventHandler(Object sender, SerialDataEventArgs e);
        public delegate void DataTransmittedEventHandler(Object sender, SerialDataEventArgs e);
        #endregion 
        #region event handlers
        /// <summary>
        /// Kept so the same delegate instance stays attached to serialPort.DataReceived.
        /// </summary>
        SerialDataReceivedEventHandler serialDataReceivedEventHandler;
        #endregion
        #region events
        public event DataReceivedEventHandler DataReceived;
        /// <summary>
        /// Raised with each chunk exactly as read, before any parsing, and once from the
        /// constructor with port diagnostics. With no subscriber nothing happens.
        /// </summary>
        protected virtual void raiseDataReceivedEvent(SerialDataEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }
        public event DataTransmittedEventHandler DataTransmitted;
        /// <summary>
        /// Raised after each write with exactly the text passed to serialPort.Write.
        /// </summary>
        protected virtual void raiseDataTransmittedEvent(SerialDataEventArgs e)
        {
            if (DataTransmitted != null)
                DataTransmitted(this, e);
        }
        #endregion
        
        /// <summary>
        /// Builds an empty slave list and a blank request, configures the port and starts the
        /// simulation timer. SerialPort.GetPortNames()[0] throws IndexOutOfRangeException when the
        /// machine reports no serial ports, so construction fails there.
        /// </summary>
        public SpabusSlaveDriver()
        {
            
            slaves = new ArrayList();

            // Placeholder values only: every field the responder reads is set by the parser on
            // each path that reaches stage 10.
            spabusRequest = new SpabusRequest(0, '\0', 0, 0, '\0', 0, 0, new object[0]);
            
            serialPort = new SerialPort(SerialPort.GetPortNames()[0], 9600, Parity.Even, 7, StopBits.One);
            // SerialPort raises DataReceived on a secondary thread; the Synchronized attribute on
            // the handler makes each call hold the instance lock, so chunks are parsed one at a
            // time and never alongside timeOut.
            serialDataReceivedEventHandler = new SerialDataReceivedEventHandler(serialPort_DataReceived);
            serialPort.DataReceived += serialDataReceivedEventHandler;
            
            //simulation
            autoSimRandomValuesGenerator = new Random();
            // Simulation starts immediately and ticks every 1000 ms for as long as the driver
            // exists. It walks a copy of the slaves list that the caller edits.
            autoSimTimer = new Timer(new TimerCallback(autoSim), slaves, 0, 1000);

            // Created with no due time, so it does not fire until serialPort_DataReceived calls
            // Change.
            charTimeoutTimer = new Timer(new TimerCallback(timeOut));

            raiseDataReceivedEvent(new SerialDataEventArgs("serialPort.ReadTimeout: "+serialPort.ReadTimeout+", serialPort.ReadBufferSize: "+serialPort.ReadBufferSize));
        }

        /// <summary>
        /// Timer callback for an incomplete frame. It throws away partial state so the next '&gt;'
        /// starts fresh. It runs one at a time with serialPort_DataReceived, so it never resets a
        /// chunk being parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void timeOut(Object dummy)
        {
            // Resetting sets requestStage to 0, so characters arriving later are ignored until a
            // new '>'.
            resetRequestProcessingVariables();
            

            // An infinite due time disables the timer. It is armed again only by the next chunk that
            // leaves a frame open.
            charTimeoutTimer.Change(Timeout.Infinite, charTimeout);
            Console.WriteLine("TimeOut");
        }
        
        /// <summary>
        /// Parses one chunk of received text. ReadExisting returns whatever is buffered, so a chunk
        /// may hold part of a frame, a whole frame or several; all progress is kept in the stage
        /// and accumulator fields, so parsing resumes where the previous chunk stopped. Example:
        /// "&gt;12R1I1:XX\r" arriving as "&gt;12R" and then "1I1:XX\r" leaves requestStage at 3
        /// after the first call and completes the frame, with a reply, in the second.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Stops the timeout while this chunk is handled; it is armed again at the end only if
            // a frame is still open, so the allowed silence is measured from the last chunk.
            charTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            
            string receivedData = serialPort.ReadExisting();
            raiseDataReceivedEvent( new SerialDataEventArgs(receivedData));
            
                        
            for (int i = 0; i < receivedData.Length; i++)
            {
                switch (requestStage)
                {
                    // Everything before '>' is skipped, including the rest of a chunk after any
                    // reset below.
                    case 0:
                        if (receivedData[i] == '>')
                        {
                            requestStage = 1;
                            Console.WriteLine("\nSTAGE 1: GET SLAVE NUMBER");
                        }
                        break;

                    // Slave number: one to three digits. A third digit moves to stage 2, which
                    // then needs R or W; with one or two digits, R or W ends the number directly
                    // and jumps to stage 3. Example: ">7W" gives slaveId 7 and stage 3, while
                    // ">123R" reaches stage 2 on '3' and stage 3 on 'R'.
                    case 1:
                        if (slaveNumberCharsCount == 0)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                slaveNumber += receivedData[i];
                                slaveNumberCharsCount++;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                // A rejected character is not examined again after the reset, so a
                                // '>' that causes a reset does not itself start a new frame; only
                                // a later '>' does.
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                slaveNumber += receivedData[i];
                                slaveNumberCharsCount++;
                                if (slaveNumberCharsCount == 3)
                                {
                                    // At most three digits give 0 to 999, so the cast to uint
                                    // keeps the value.
                                    spabusRequest.slaveId = (uint)Convert.ToInt32(slaveNumber);
                                    requestStage = 2;
                                    Console.WriteLine("\nslave number = {0}\nSTAGE 2: GET MESSAGE TYPE", slaveNumber);
                                }
                            }
                            else if (receivedData[i] == 'R' || receivedData[i] == 'W')
                            {
                                // Digits already read are converted before the type letter is
                                // stored, so the slave number is complete when stage 3 begins.
                                spabusRequest.slaveId = (uint)Convert.ToInt32(slaveNumber);
                                spabusRequest.messageType = receivedData[i];
                                requestStage = 3;
                                Console.WriteLine("\nSLAVE NUMBER = {0}\nMESSAGE TYPE = {1}\nSTAGE 3: GET CHANNEL NUMBER", slaveNumber, spabusRequest.messageType);
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // Reached only after a three-digit slave number; any other character resets
                    // without a console message.
                    case 2:
                        if (receivedData[i] == 'R' || receivedData[i] == 'W')
                        {
                            spabusRequest.messageType = receivedData[i];
                            Console.WriteLine("\nmessage type = {0}", spabusRequest.messageType);
                            requestStage = 3;
                        }
                        else
                            resetRequestProcessingVariables();
                        break;
                    // Channel field: zero to three digits, then either '/' to give a range or one
                    // of the data-type letters I, O, S, V or F. A letter with no digits before it
                    // means channel 0, and a '/' with no digits is rejected.
                    case 3:
                        if (firstChannelCharsCount == 0)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                firstChannel += receivedData[i];
                                firstChannelCharsCount++;
                            }
                            else if (receivedData[i] == 'I' || receivedData[i] == 'O' || receivedData[i] == 'S' || receivedData[i] == 'V' || receivedData[i] == 'F')
                            {
                                // Example: ">5RI:XX\r" sets both channel ends to 0 and data type
                                // I.
                                spabusRequest.firstChannel = spabusRequest.lastChannel = 0;
                                spabusRequest.dataType = receivedData[i];
                                requestStage = 6;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else if (firstChannelCharsCount < 3)
                        {
                            // One or two digits already read: a further digit extends the number
                            // and converts it once three are in, while '/' or a letter converts
                            // what is there.
                            if (Char.IsDigit(receivedData[i]))
                            {
                                firstChannel += receivedData[i];
                                firstChannelCharsCount++;
                                if (firstChannelCharsCount == 3)
                                {
                                    spabusRequest.firstChannel = (uint)Convert.ToInt32(firstChannel);
                                }
                            }
                            else if (receivedData[i] == '/')
                            {
                                spabusRequest.firstChannel = (uint)Convert.ToInt32(firstChannel);
                                requestStage = 4;
                            }
                            else if (receivedData[i] == 'I' || receivedData[i] == 'O' || receivedData[i] == 'S' || receivedData[i] == 'V' || receivedData[i] == 'F')
                            {
                                spabusRequest.lastChannel = spabusRequest.firstChannel = (uint)Convert.ToInt32(firstChannel);
                                spabusRequest.dataType = receivedData[i];
                                requestStage = 6;
                                Console.WriteLine("\nfirst channel={0}\ndata type={1}", spabusRequest.firstChannel, spabusRequest.dataType);
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            // Three digits already read and converted, so only '/' or a letter may
                            // follow.
                            if (receivedData[i] == '/')
                            {
                                requestStage = 4;
                            }
                            else if (receivedData[i] == 'I' || receivedData[i] == 'O' || receivedData[i] == 'S' || receivedData[i] == 'V' || receivedData[i] == 'F')
                            {
                                // A single channel is stored as a range whose two ends are equal;
                                // respondSpabusRequest treats unequal ends as a multi-channel
                                // request.
                                spabusRequest.lastChannel = spabusRequest.firstChannel;
                                spabusRequest.dataType = receivedData[i];
                                requestStage = 6;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // Last channel: one to three digits. Three digits lead to stage 5 for the
                    // letter; fewer are ended by the letter itself. A '/' with no digit after it
                    // resets. Example: "1/12V" gives channels 1 to 12, type V and stage 6.
                    case 4:
                        if (lastChannelCharsCount == 0)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                lastChannel += receivedData[i];
                                lastChannelCharsCount++;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                lastChannel += receivedData[i];
                                lastChannelCharsCount++;
                                if (lastChannelCharsCount == 3)
                                {
                                    spabusRequest.lastChannel = (uint)Convert.ToInt32(lastChannel);
                                    requestStage = 5;
                                }
                            }
                            else if (receivedData[i] == 'I' || receivedData[i] == 'O' || receivedData[i] == 'S' || receivedData[i] == 'V' || receivedData[i] == 'F')
                            {
                                spabusRequest.lastChannel = (uint)Convert.ToInt32(lastChannel);
                                spabusRequest.dataType = receivedData[i];
                                requestStage = 6;
                                Console.WriteLine("\nlast channel = {0}\ndata type = {1}\nSTAGE 6: GET FIRST DATA", spabusRequest.lastChannel, spabusRequest.dataType);
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // Entered after a three-digit last channel; anything but a data-type letter
                    // resets silently.
                    case 5:
                        if (receivedData[i] == 'I' || receivedData[i] == 'O' || receivedData[i] == 'S' || receivedData[i] == 'V' || receivedData[i] == 'F')
                        {
                            spabusRequest.dataType = receivedData[i];
                            requestStage = 6;
                            Console.WriteLine("\ndata type = {0}\nSTAGE 5: GET FIRST DATA", spabusRequest.dataType);
                        }
                        else
                        {
                            resetRequestProcessingVariables();
                        }
                        break;
                    // First data address: a bare ':' asks for the whole range; otherwise one to
                    // six digits, then '/' for a range or ':' for a single address. After ':' a W
                    // frame goes on to its data items in stage 8 and any other type to the
                    // checksum in stage 9.
                    case 6:
                        if (firstDataCharsCount == 0)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                firstData += receivedData[i];
                                firstDataCharsCount++;
                            }
                            else if (receivedData[i] == ':')
                            {
                                // AllData is -1, which no digit string can produce, so it cannot
                                // be mistaken for a real address.
                                spabusRequest.lastData = spabusRequest.firstData = (int)SpabusRequest.DataRange.AllData;
                                if (spabusRequest.messageType == 'W')
                                    requestStage = 8;
                                else
                                    requestStage = 9;
                                Console.WriteLine("\nfirst data=AllData");
                            }
                            else
                            {
                                resetRequestProcessingVariables();
                            }
                        }
                        else if (firstDataCharsCount < 6)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                firstData += receivedData[i];
                                firstDataCharsCount++;
                                // Six digits are converted at once, but the stage stays 6 until
                                // '/' or ':' arrives, so a seventh digit is rejected by the branch
                                // below.
                                if (firstDataCharsCount == 6)
                                    spabusRequest.firstData = Convert.ToInt32(firstData);
                            }
                            else if (receivedData[i] == '/')
                            {
                                spabusRequest.firstData = Convert.ToInt32(firstData);
                                requestStage = 7;
                            }
                            else if (receivedData[i] == ':')
                            {
                                spabusRequest.lastData = spabusRequest.firstData = Convert.ToInt32(firstData);
                                if (spabusRequest.messageType == 'W')
                                    requestStage = 8;
                                else
                                    requestStage = 9;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            if (receivedData[i] == '/')
                            {
                                spabusRequest.firstData = Convert.ToInt32(firstData);
                                requestStage = 7;
                            }
                            else if (receivedData[i] == ':')
                            {
                                spabusRequest.lastData = spabusRequest.firstData = Convert.ToInt32(firstData);
                                if (spabusRequest.messageType == 'W')
                                    requestStage = 8;
                                else
                                    requestStage = 9;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // Last data address: one to six digits closed by ':'; a range end needs at
                    // least one digit. Example: "3/10:" gives firstData 3 and lastData 10.
                    case 7:
                        if (lastDataCharsCount == 0)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                lastData += receivedData[i];
                                lastDataCharsCount++;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else if (lastDataCharsCount < 6)
                        {
                            if (Char.IsDigit(receivedData[i]))
                            {
                                lastData += receivedData[i];
                                lastDataCharsCount++;
                                if (lastDataCharsCount == 6)
                                    spabusRequest.lastData = Convert.ToInt32(lastData);
                            }
                            else if (receivedData[i] == ':')
                            {
                                spabusRequest.lastData = Convert.ToInt32(lastData);
                                if (spabusRequest.messageType == 'W')
                                    requestStage = 8;
                                else
                                    requestStage = 9;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            // After six digits only ':' may close the range.
                            if (receivedData[i] == ':')
                            {
                                spabusRequest.lastData = Convert.ToInt32(lastData);
                                if (spabusRequest.messageType == 'W')
                                    requestStage = 8;
                                else
                                    requestStage = 9;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // W frames only: one or more values separated by '/' and ended by ':'. Each
                    // value starts with a digit and may contain one '.', with no length limit.
                    // Example: "12.5/3:" adds 12.5 and 3 to dataItems and moves to stage 9.
                    case 8:
                        if (dataItemCharsCount == 0)
                        {
                            // The count is back to 0 after every '/', so a value may not begin
                            // with '.', and a '/' or ':' straight after a '/' is rejected here.
                            if (Char.IsDigit(receivedData[i]))
                            {
                                dataItem += receivedData[i];
                                dataItemCharsCount++;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        else
                        {
                            if (Char.IsDigit(receivedData[i]) || receivedData[i] == '.')
                            {
                                if (receivedData[i] == '.')
                                {
                                    if (dataItem.Contains("."))
                                    {
                                        Console.WriteLine("\ntrama mal formateada");
                                        resetRequestProcessingVariables();
                                        // This break only leaves the switch; the loop goes on with
                                        // the next character, now in stage 0.
                                        break;
                                    }
                                    else
                                        dataItem += '.';
                                }
                                else
                                {
                                    dataItem += receivedData[i];
                                }
                                dataItemCharsCount++;
                            }
                            else if (receivedData[i] == '/')
                            {
                                // The protocol's decimal point, whatever the machine's culture.
                                spabusRequest.dataItems.Add(Convert.ToDouble(dataItem, CultureInfo.InvariantCulture));
                                // The item text and count are cleared so the next value is read
                                // from its first digit.
                                dataItemCharsCount = 0;
                                dataItem = "";
                            }
                            else if (receivedData[i] == ':')
                            {
                                spabusRequest.dataItems.Add(Convert.ToDouble(dataItem, CultureInfo.InvariantCulture));
                                requestStage = 9;
                            }
                            else
                            {
                                Console.WriteLine("\ntrama mal formateada");
                                resetRequestProcessingVariables();
                            }
                        }
                        break;
                    // Checksum: two characters from 0-9, upper-case A-F or X. The pair is checked
                    // for form: two hex digits or the pair XX move to stage 10, while one X beside
                    // a hex digit resets. Lower-case hex letters reset at once.
                    case 9:
                        if ((receivedData[i] >= '0' && receivedData[i] <= '9') || (receivedData[i] >= 'A' && receivedData[i] <= 'F') || receivedData[i] == 'X')
                        {
                            checksum += receivedData[i];
                            checksumCharsCount++;
                            if(checksumCharsCount == 2)
                            {
                                // Example: "3F" and "XX" pass; "X3" and "3X" reset.
                                if ((checksum[0] == 'X' && checksum[1] != 'X') || (checksum[1] == 'X' && checksum[0] != 'X'))
                                {
                                    resetRequestProcessingVariables();
                                }
                                else
                                {
                                    requestStage = 10;
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine("\ntrama mal formateada");
                            resetRequestProcessingVariables();
                        }
                        break;

                    // The frame must end with a carriage return right after the checksum. The
                    // reply is written before the state is cleared because respondSpabusRequest
                    // reads spabusRequest, including dataItems, which the reset empties.
                    case 10:
                        if (receivedData[i] == '\r')
                        {
                            Console.WriteLine("\nTRAMA CORRECTA!!!");
                            respondSpabusRequest();
                            resetRequestProcessingVariables();
                        }
                        else
                        {   
                            resetRequestProcessingVariables();
                        }
                        break;

                }
            }

            if (echoEnabled)
                serialPort.Write(receivedData);

            // A frame still open after this chunk arms the timeout for charTimeout ms; timeOut
            // then sets an infinite due time so it fires once. A frame finished or rejected within
            // this chunk leaves the timer stopped.
            if (requestStage > 0)
            {
                requestString += receivedData;
                charTimeoutTimer.Change(charTimeout, charTimeout);
            }

        }

        /// <summary>
        /// Answers the parsed request for each slave in the list whose Id equals slaveId; with no
        /// match nothing is written. For R requests a reversed channel range gets an N:5 reply and
        /// a range of several channels an N:3 reply, while a single channel is looked up in the
        /// slave's channel list, where a missing channel gives N:6. Each reply is written to the
        /// port and then passed to DataTransmitted.
        /// </summary>
        private void respondSpabusRequest()
        {
            string response="";
            bool channelNotFound, inputNotFound, someInputDataNotFound;
            
            foreach(SpabusSlave currentSlave in slaves)
            {
                // Id is int and slaveId is uint; the comparison widens both to long, so it is a
                // plain numeric match.
                if(currentSlave.Id == spabusRequest.slaveId)
                {
                    response = "";
                    switch (spabusRequest.messageType)
                    { 
                        case 'R':
                            if (spabusRequest.firstChannel > spabusRequest.lastChannel)
                            {
                                // Replies that compute a checksum take it over the text from '<'
                                // through the last ':', leaving out the leading newline and the
                                // trailing CR LF.
                                response = "\n<" + currentSlave.Id + "N:5:" + calculateCheckSum("<" + currentSlave.Id + "N:5:") + "\r\n";
                            }
                            else if (spabusRequest.firstChannel != spabusRequest.lastChannel)
                            {
                                // This reply carries XX in the checksum place instead of a
                                // computed value.
                                response = "\n<" + currentSlave.Id + "N:3:XX" + "\r\n";
                                
                            }    
                            else
                            {
                                channelNotFound = true;
                                // Channels are matched by number, and the first match ends the
                                // search through the break after the inner switch.
                                foreach (SpabusChannel currentChannel in currentSlave.channels)
                                {
                                    if (currentChannel.number == spabusRequest.firstChannel)
                                    {
                                        channelNotFound = false;
                                        switch (spabusRequest.dataType)
                                        {
                                            // Identification reply with a fixed text.
                                            case 'F':
                                                response = "\n<" + currentSlave.Id + "D:Arthas v01:" + calculateCheckSum("<" + currentSlave.Id + "D:Arthas v01:") +"\r\n";
                                                break;
                                            case 'I':
                                                // A channel with no inputs gets an N:6 reply with
                                                // XX.
                                                if (currentChannel.inputs.Count == 0)
                                                    response = "\n<" + currentSlave.Id + "N:6:XX" + "\r\n";
                                                else
                                                {
                                                    // A bare ':' asks for the whole range: every input
                                                    // of the channel, kept in address order.
                                                    if (spabusRequest.firstData == (int)SpabusRequest.DataRange.AllData)
                                                    {
                                                        // addInputRange keeps the list sorted by address, so
                                                        // its first and last entries bound the whole set.
                                                        // The request object is changed in place; the parser
                                                        // sets these fields again for every frame.
                                                        spabusRequest.firstData = (int)((Input)currentChannel.inputs[0]).Address;
                                                        spabusRequest.lastData = (int)((Input)currentChannel.inputs[currentChannel.inputs.Count - 1]).Address;
                                                    }
                                                    // Every address in the requested range must exist.
                                                    // The first missing one stops the check, and the
                                                    // whole request then gets an N:6 reply with a
                                                    // computed checksum. Example: with inputs 1 to 3, a
                                                    // request for 2/5 fails at address 4.
                                                    someInputDataNotFound = false;
                                                    for (int iter = spabusRequest.firstData; iter <= spabusRequest.lastData; iter++)
                                                    {
                                                        inputNotFound = true;
                                                        foreach (Input input in currentChannel.inputs)
                                                        {
                                                            if (input.Address == (uint)iter)
                                                            {
                                                                inputNotFound = false;
                                                                break;
                                                            }
                                                        }
                                                        if (inputNotFound)
                                                        {
                                                            someInputDataNotFound = true;
                                                            break;
                                                        }
                                                    }

                                                    if (someInputDataNotFound)
                                                    {
                                                        response = "\n<" + currentSlave.Id + "N:6:" + calculateCheckSum("<" + currentSlave.Id + "N:6:") + "\r\n";
                                                    }
                                                    else
                                                    {
                                                        // Builds "<id D:" followed by each value in address
                                                        // order, separated by '/' with none after the last,
                                                        // then ':' and the checksum. Example: slave 5 with
                                                        // inputs 1 to 3 holding 1, 2 and 3 and a request for
                                                        // 1/3 gives "<5D:1/2/3:" plus its checksum.
                                                        response = "<"+currentSlave.Id+"D:"; 
                                                        for (int iter = spabusRequest.firstData; iter <= spabusRequest.lastData; iter++)
                                                        {
                                                            foreach (Input input in currentChannel.inputs)
                                                            {
                                                                if (input.Address == (uint)iter)
                                                                {
                                                                    // Format "0." plus one '#' per decPoints shows at
                                                                    // most that many decimals and drops trailing zeros:
                                                                    // with decPoints 2, 7.5 prints as "7.5" and 7 as
                                                                    // "7". The invariant culture keeps '.' as the
                                                                    // separator.
                                                                    string decPointFormat = "0.";
                                                                    for (int decsFormatCounter = 0; decsFormatCounter < input.decPoints; decsFormatCounter++)
                                                                        decPointFormat += '#';
                                                                    response += input.Value.ToString(decPointFormat, CultureInfo.InvariantCulture);
                                                                    // The separator test uses the address, so the value
                                                                    // at lastData gets no trailing '/'.
                                                                    if (iter < spabusRequest.lastData)
                                                                        response += '/';
                                                                }
                                                            }
                                                        }
                                                        response += ":";
                                                        // The leading newline is added only after the
                                                        // checksum is computed, so it is not part of it.
                                                        response = "\n" + response + calculateCheckSum(response) + "\r\n";
                                                    }
                                                }
                                                break;
                                            case 'O':
                                                response = "dummy";
                                                break;
                                        }
                                        break;
                                    }
                                }
                                if (channelNotFound)
                                    response = "\n<" + currentSlave.Id + "N:6:XX" + "\r\n";
                               
                            }
                            break;
                        case 'W':
                            break;
                    }
                    // Written inside the slave loop, so each matching slave produces its own write
                    // and event.
                    serialPort.Write(response);
                    raiseDataTransmittedEvent(new SerialDataEventArgs(response));
                }
            }
        }

        /// <summary>
        /// XOR of the low byte of every character, returned as two upper-case hex digits. Example:
        /// "AB" gives 0x41 ^ 0x42 = 0x03, shown as "3" and padded to "03". The message must not be
        /// empty, because message[0] is read first.
        /// </summary>
        private string calculateCheckSum(string message)
        {
            byte result = (byte)message[0];
            for (int i=1; i<message.Length; i++)
                result ^= (byte)message[i];
            
            string hexCheckSum = result.ToString("X");
            if (hexCheckSum.Length == 1)
                hexCheckSum = '0' + hexCheckSum;
            return hexCheckSum;
        }

        /// <summary>
        /// Returns the parser to stage 0 and empties every accumulator and count, along with the
        /// request's data items. The other request fields are left as they are; the next frame sets
        /// them again before they are read.
        /// </summary>
        private void resetRequestProcessingVariables()
        {
            requestStage = 0;
            requestString = "";
            slaveNumber = "";
            slaveNumberCharsCount = 0;
            firstChannel = "";
            firstChannelCharsCount = 0;
            lastChannel = "";
            lastChannelCharsCount = 0;
            firstData = "";
            firstDataCharsCount = 0;
            lastData = "";
            lastDataCharsCount = 0;
            dataItem = "";
            dataItemCharsCount = 0;
            checksum = "";
            checksumCharsCount = 0;
            spabusRequest.dataItems.Clear();
        }

        /// <summary>
        /// Adds a slave with the given Id unless one already exists. Returns true when the Id was
        /// already present and nothing was added, and false after adding.
        /// </summary>
        public bool addSlave(int newSlaveId)
        {
            foreach (SpabusSlave child in slaves)
            {
                if (newSlaveId == child.Id)
                {
                    return true;
                }
            }

            slaves.Add(new SpabusSlave(newSlaveId));

            return false;
        }
        
        /// <summary>
        /// Timer callback run every second on a timer thread without the instance lock. Each input
        /// with autoSimEnabled counts down one tick; on reaching 0 it gets a random value from
        /// minValue up to but not including maxValue, and the countdown restarts from
        /// autoSimPeriod. Example: with period 3 an input changes every third second.
        /// </summary>
        public void autoSim(Object dummy)
        {
            bool anyDataLogged;
            
            // Copies of the lists are walked, so a caller may add slaves, channels or inputs meanwhile.
            foreach (SpabusSlave s in slaves.ToArray())
            {
                foreach (SpabusChannel c in s.channels.ToArray())
                {
                    anyDataLogged = false;
                    foreach (Input i in c.inputs.ToArray())
                    {
                        if (i.autoSimEnabled)
                        {
                            // A new input starts with a countdown of 1 and is counted down only
                            // while enabled, so it changes on the first tick after being enabled.
                            i.autoSimCountdown--;
                            if (i.autoSimCountdown == 0)
                            {
                                // Assigning Value raises that input's InputChanged.
                                i.Value = autoSimRandomValuesGenerator.NextDouble() * (i.maxValue - i.minValue) + i.minValue;
                                i.autoSimCountdown = i.autoSimPeriod;
                                anyDataLogged = true;
                            }

                            
                        }
                    }

                    // The channel's DataChanged is raised at most once per tick, however many of
                    // its inputs changed.
                    if (anyDataLogged)
                        c.raiseDataChangedEvent(new EventArgs());
                }
            }
        }
        
    }



    /// <summary>
    /// Carries one piece of text for DataReceived and DataTransmitted: a raw received chunk, a
    /// written reply or a diagnostic line.
    /// </summary>
    public class SerialDataEventArgs : EventArgs
    {
        private string receivedData;
        public string ReceivedData
        {
            get { return receivedData; }
        }
        public SerialDataEventArgs(string data)
        {
            this.receivedData = data;
        }
    }






    /// <summary>
    /// Holds one parsed request frame. Channel and data fields hold ranges, and a single item is
    /// stored with equal ends.
    /// </summary>
    public class SpabusRequest
    {
        /// <summary>
        /// AllData marks a request made with a bare ':' instead of data addresses;
        /// respondSpabusRequest replaces it with the channel's real input address range.
        /// </summary>
        public enum DataRange
        {
            AllData = -1
        }

        public uint slaveId;
        public char messageType;        
        public uint firstChannel;
        public uint lastChannel;
        public char dataType;
        public int firstData;
        public int lastData;
        /// <summary>
        /// Values parsed from a W frame, in the order received.
        /// </summary>
        public ArrayList dataItems = new ArrayList();
        public char[] checkSum = new char[2];

        /// <summary>
        /// Copies the given items into the list; a null array throws NullReferenceException in the
        /// foreach.
        /// </summary>
        public SpabusRequest(uint SlaveId, char MessageType, uint FirstChannel, uint LastChannel, char DataType, int FirstData, int LastData, object[] DataItems)
        {
            slaveId = SlaveId;
            messageType = MessageType;
            firstChannel = FirstChannel;
            lastChannel = LastChannel;
            dataType = DataType;
            firstData = FirstData;
            lastData = LastData;
            foreach (object o in DataItems)
                dataItems.Add(o);

            
        }
    }






    /// <summary>
    /// A simulated slave with a fixed Id and its list of SpabusChannel objects.
    /// </summary>
    public class SpabusSlave
    {
        private int id;
        public int Id
        {
            get { return id;}
        }

        
        public ArrayList channels;

        public SpabusSlave(int id)
        {   
            this.id = id;
            channels = new ArrayList();
        }

        /// <summary>
        /// Adds a channel with the given number unless one already exists; like addSlave, it
        /// returns true on a duplicate and false after adding.
        /// </summary>
        public bool addChannel(int newChannelNumber)
        {
            foreach (SpabusChannel child in channels)
            {
                if (newChannelNumber == child.Number)
                {
                    return true;
                }
            }

            channels.Add(new SpabusChannel(newChannelNumber));

            return false;
        }
    }


    /// <summary>
    /// A channel holding four lists kept in address order, one each of Input, Output, Setting and
    /// Variable objects.
    /// </summary>
    public class SpabusChannel
    {
        public delegate void DataChangedEventHandler(Object sender, EventArgs e);
        /// <summary>
        /// Raised by autoSim once per tick in which any of this channel's inputs got a new value.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        public virtual void raiseDataChangedEvent(EventArgs e)
        {
            if (DataChanged != null)
                DataChanged(this, e);
        }

        /// <summary>
        /// Public field read directly by respondSpabusRequest; Number returns the same value.
        /// </summary>
        public int number;
        public int Number
        {
            get { return number; }
        }

        public ArrayList inputs;
        public ArrayList outputs;
        public ArrayList settings;
        public ArrayList variables;

        public SpabusChannel(int number)
        {
            this.number = number;
            inputs = new ArrayList();
            outputs = new ArrayList();
            settings = new ArrayList();
            variables = new ArrayList();

        }

        /// <summary>
        /// Adds one Input for each address from start to end inclusive, then sorts the list. If any
        /// existing input already has an address in that range, nothing is added and true is
        /// returned. Example: with inputs 1 to 3, addInputRange(3, 5) returns true and adds none,
        /// while addInputRange(4, 5) adds 4 and 5. A start above end adds nothing and returns
        /// false.
        /// </summary>
        public bool addInputRange(uint start, uint end)
        {
            foreach (Input i in inputs)
            {
                if (i.Address >= start && i.Address <= end)
                    return true;
            }

            for (uint i = start; i <= end; i++)
            {
                inputs.Add(new Input(i));
            }

            // Ascending order is what respondSpabusRequest relies on when it takes the first and
            // last inputs for an AllData request.
            inputs.Sort(new InputComparer());

            return false;
        }

        /// <summary>
        /// Same rules as addInputRange, applied to outputs.
        /// </summary>
        public bool addOutputRange(uint start, uint end)
        {
            foreach (Output o in outputs)
            {
                if (o.Address >= start && o.Address <= end)
                    return true;
            }

            for (uint i = start; i <= end; i++)
            {
                outputs.Add(new Output(i));
            }

            outputs.Sort(new OutputComparer());

            return false;
        }

        /// <summary>
        /// Same rules as addInputRange, applied to settings.
        /// </summary>
        public bool addSettingRange(uint start, uint end)
        {
            foreach (Setting s in settings)
            {
                if (s.Address >= start && s.Address <= end)
                    return true;
            }

            for (uint i = start; i <= end; i++)
            {
                settings.Add(new Setting(i));
            }

            settings.Sort(new SettingComparer());

            return false;
        }

        /// <summary>
        /// Same rules as addInputRange, applied to variables.
        /// </summary>
        public bool addVariablesRange(uint start, uint end)
        {
            foreach (Variable v in variables)
            {
                if (v.Address >= start && v.Address <= end)
                    return true;
            }

            for (uint i = start; i <= end; i++)
            {
                variables.Add(new Variable(i));
            }

            variables.Sort(new VariableComparer());

            return false;
        }        
    }



    /// <summary>
    /// One input point: a fixed address, a value, the bounds used by autoSim and the number of
    /// decimals shown in replies.
    /// </summary>
    public class Input
    {
        uint address;
        public uint Address
        {
            get { return address; }
        }

        double currentValue = 0;
        public double Value
        {
            get { return currentValue; }
            // Every assignment raises InputChanged, even when the value is unchanged.
            set 
            {
                currentValue = value;
                if (this.InputChanged != null)
                    this.InputChanged(this, new EventArgs());
            }
        }
        public double maxValue = 100;
        public double minValue = 0;
        /// <summary>
        /// Largest number of decimals printed for this input in a read reply.
        /// </summary>
        public uint decPoints = 0;

        /// <summary>
        /// When true, autoSim updates this input every autoSimPeriod one-second ticks;
        /// autoSimCountdown holds the ticks left before the next update.
        /// </summary>
        public bool autoSimEnabled = false;
        public uint autoSimPeriod = 1;
        public uint autoSimCountdown = 1;

        public delegate void InputChangedEventHandler(Object sender, EventArgs e);
        public event InputChangedEventHandler InputChanged;

        public Input(uint address)
        {
            this.address = address;
            currentValue = 0;
        }

        /// <summary>
        /// Writes the field directly, so setting the starting value here raises no InputChanged.
        /// </summary>
        public Input(uint address, double value)
        {
            this.address = address;
            currentValue = value;
        }

        
    }

    /// <summary>
    /// Output, Setting and Variable are plain address-and-value records; their float constructors
    /// widen the value to double.
    /// </summary>
    class Output 
    {
        uint address;
        public uint Address
        {
            get { return address; }
        }

        public double currentValue;


        public Output(uint address)
        {
            this.address = address;
            currentValue = 0;
        }

        public Output(uint address, float value)
        {
            this.address = address;
            currentValue = value;
        }
    }

    class Setting
    {
        uint address;
        public uint Address
        {
            get { return address; }
        }

        public double currentValue;

        public Setting(uint address)
        {
            this.address = address;
            currentValue = 0;
        }

        public Setting(uint address, float value)
        {
            this.address = address;
            currentValue = value;
        }
    }

    class Variable
    {
        uint address;
        public uint Address
        {
            get { return address; }
        }

        public double currentValue;

        public Variable(uint address)
        {
            this.address = address;
            currentValue = 0;
        }

        public Variable(uint address, float value)
        {
            this.address = address;
            currentValue = value;
        }
    }



    /// <summary>
    /// Orders inputs by ascending address through the sign of the difference: addresses 3 and 7
    /// give -4, so 3 sorts first.
    /// </summary>
    class InputComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            return ((int)((Input)x).Address - (int)((Input)y).Address);
        }
    }

    /// <summary>
    /// Same ascending address order for outputs.
    /// </summary>
    class OutputComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            return ((int)((Output)x).Address - (int)((Output)y).Address);
        }
    }

    /// <summary>
    /// Same ascending address order for settings.
    /// </summary>
    class SettingComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            return ((int)((Setting)x).Address - (int)((Setting)y).Address);
        }
    }

    /// <summary>
    /// Same ascending address order for variables.
    /// </summary>
    class VariableComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            return ((int)((Variable)x).Address - (int)((Variable)y).Address);
        }
    }
}
