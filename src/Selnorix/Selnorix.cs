/*
 * Holds the tab pages of a protocol test tool, DNP3 point types, and a Modbus TCP frame parser,
 * formatter and server that answer requests from in-memory point tables. Bytes from a CommChannel
 * reach ModbusTcpServer through DataReceivedEvent. The server parses them with
 * ModbusTcpDriver.Process, drops frames for other unit addresses, builds a reply from its
 * BindingLists and sends it with channel.Put. LineMonitorTab subscribes to the same channel's
 * receive and transmit events and marshals each buffer to the UI thread, where it is appended as a
 * hex or ASCII line. A shared DisplayOptions object restyles the monitor whenever it raises
 * PropertyChanged.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;


using System.Windows.Forms;

using System.Drawing;

using System.ComponentModel;

using Protocols.DNP3;
using Protocols;
using Protocols.ModbusTcp;

namespace Selnorix
{
    //implementats a tab for interpreting a dnp3 message from channel
    class DNP3InterpretedPanel:TabPage
    {
        /// <summary>
        /// The channel is only stored here; the tab shows nothing beyond its title.
        /// </summary>
        CommChannel channel;

        public DNP3InterpretedPanel(CommChannel physicalChannel)
        {
            channel=physicalChannel;
            this.Text="Interpeted Monitor";
        }

    }

    //implements a combination of all dnp3 panels. it serves as a differentiator
    // for higher level controlo over the responsibllities and behavior of the whole dnp3-specific tabs
    class DNP3AnalyzerMainPanel:TabPage
    {
        /// <summary>
        /// Stored from the constructor; the panel's own members never read it.
        /// </summary>
        CommChannel channel;

        TabControl innerTabControl;
        public DNP3AnalyzerMainPanel(CommChannel physicalChannel)
        {
            this.Text = "DNP3 Analyzer";

            channel=physicalChannel;

            // The inner tab control fills this page, so every panel passed to Add shows up as a
            // nested tab under "DNP3 Analyzer".
            innerTabControl = new TabControl();
            innerTabControl.Dock = DockStyle.Fill;

            this.Controls.Add(innerTabControl);
        }

        /// <summary>
        /// Each call appends one more nested tab, in call order; adding the same panel again goes
        /// through the control collection's own handling.
        /// </summary>
        public void Add(DNP3ServerMainPanel dnp3ServerMainPanel)
        {
            innerTabControl.Controls.Add(dnp3ServerMainPanel);
        }
    }
}
namespace Protocols.DNP3
{
    /// <summary>
    /// Responses and unsolicited responses use codes with the high bit set (0x81, 0x82), while
    /// requests stay below 0x80.
    /// </summary>
    public enum ApplFunctionCodes : int { Confirm = 0x0, Read = 0x1, Write = 0x2, Delay_Measurement = 0x17, Response = 0x81, UnsolicitedResponse = 0x82 }

    /// <summary>
    /// Values count up from zero in declaration order, so BinaryInputChangeWithTime is 1 and
    /// AnalogInputChange is 2.
    /// </summary>
    public enum EventTypes : int { BinaryInputChange = 0x0, BinaryInputChangeWithTime, AnalogInputChange }

    //event classes
    public enum EventClasses : int { Class0 = 0, Class1=1, Class2=2, Class3=4}

    //object field
    public enum ObjectTypes : int {
        //binary-input
        BinaryInput = 0x101,
        /// <summary>
        /// Each ObjectTypes value packs a DNP3 object group into its high byte and the variation
        /// into its low byte; for example 0x202 is group 2, variation 2, and 0x3c03 is group 0x3c,
        /// variation 3.
        /// </summary>
        BinaryInputWithStatus = 0x102,
        BinaryInputChange = 0x201,
        BinaryInputChangeWithTime = 0x202,
        BinaryInputChangeWithRelativeTime = 0x203,

        //analog inputs
        AnalogInput32WithFlag = 0x1e01,
        AnalogInput16WithFlag = 0x1e02,
        
        //class
        Class0 = 0x3c01,
        Class1 = 0x3c02,
        Class2 = 0x3c03,
        Class3 = 0x3c04,

        //internal indications
        InternalIndications = 0x5001
    }

    //qualifier field
    public enum QualifierTypes : int{All=0x0, Range=0x1, IdexedObjectsArray=0x2,Some=0x3}
}
namespace Protocols.DNP3
{
    /// <summary>
    /// One DNP3 binary input point whose whole status is kept in a single octet, with the state
    /// read from and written into bit 7.
    /// </summary>
    public class BinaryInput: INotifyPropertyChanged
    {
        uint id;
        string descriptor;
        byte octet;
        EventClasses eventClass;
        bool generateTimeStamp;

        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        //----

        public uint ID{get{return id;} }
        public string Descriptor{get {return descriptor;} set{descriptor=value;}}
        /// <summary>
        /// Bit 7 of the octet carries the state and the other seven bits are kept as they are. For
        /// example, octet 0x01 with State = 5 becomes 0x81, and setting State = 0 on 0x81 gives
        /// 0x01. Any nonzero value counts as on, and only this setter raises PropertyChanged.
        /// </summary>
        public int State { get { return ((octet & 0x80) == 0x80) ? 1 : 0; } set { if (value == 0) octet &= 0x7F; else octet |= 0x80; NotifyPropertyChanged("State"); } }
        /// <summary>
        /// Read-only view of the full status byte, state bit included, for code that needs the raw
        /// flags.
        /// </summary>
        public byte Octet { get { return octet; } }
        public EventClasses EventClass { get { return eventClass; } set { eventClass = value; } }
        
        public bool GenerateTimeStamp { get { return generateTimeStamp; } set { generateTimeStamp = value; } }

        /// <summary>
        /// Takes the raw status byte as given and defaults to event class 1 with no timestamp; the
        /// descriptor stays null.
        /// </summary>
        public BinaryInput(uint id, byte status)
        {
            this.id = id;
            octet = status;
            eventClass = EventClasses.Class1;
            generateTimeStamp = false;
        }

        public BinaryInput(uint id, string descriptor, bool initialValue, EventClasses eventClass)
        {
            this.id = id;
            this.descriptor = descriptor;
            // Bit 0 is set whichever value is chosen, and only bit 7 differs: true gives 0x81 and
            // false gives 0x01.
            if (initialValue) octet = 0x81; else octet = 0x01;
            this.eventClass = eventClass;
            generateTimeStamp = false;
        }
    }

    // implement the identical properties as above, but for datagrid binding 
    public class BinaryInputChange
    {
        /// <summary>
        /// Public fields rather than properties, so they are not picked up by property-based
        /// binding; only State is.
        /// </summary>
        public uint id;
        public byte octet;

        public BinaryInputChange(uint id, byte octet)
        {
            this.id = id;
            this.octet = octet;
        }

        /// <summary>
        /// Same bit-7 rule as BinaryInput.State, but without any change notification.
        /// </summary>
        public int State { get { return ((octet & 0x80) == 0x80) ? 1 : 0; } set { if (value == 0) octet &= 0x7F; else octet |= 0x80; } }
    }

    /// <summary>
    /// One 16-bit DNP3 analog input point with a flag byte, an event class and a timestamp option.
    /// Only the PropertyChanged plumbing is present, because none of the setters raises it.
    /// </summary>
    public class AnalogInput16: INotifyPropertyChanged
    {
        uint id;
        ushort value;
        string descriptor;
        byte flag;
        EventClasses eventClass;
        bool generateTimeStamp;

        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        //----

        public uint ID { get { return id; } }
        public string Descriptor { get { return descriptor; } set { descriptor = value; } }
        public ushort Value { get { return value; } set { this.value = value; } }
        public byte Flag { get { return flag; } }
        public EventClasses EventClass { get { return eventClass; } set { eventClass = value; } }
        public bool GenerateTimeStamp { get { return generateTimeStamp; } set { generateTimeStamp = value; } }

        public AnalogInput16(uint id, string descriptor)
        {
            this.id = id;
            this.descriptor = descriptor;
            // Every constructor starts the flag at 0x01 and the event class at Class0 unless a
            // flag is passed. The value defaults to 0 in this overload.
            flag = 0x01;
            eventClass = EventClasses.Class0;
            generateTimeStamp = false;
        }

        public AnalogInput16(uint id, string descriptor, ushort value)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.value = value;
            flag = 0x01;
            eventClass = EventClasses.Class0;
            generateTimeStamp = false;
        }

        public AnalogInput16(uint id, string descriptor, ushort value, byte flag)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.value = value;
            this.flag = flag;
            eventClass = EventClasses.Class0;
            generateTimeStamp = false;
        }
    }

}
namespace Protocols.ModbusTcp
{
    /// <summary>
    /// The MBAP header fields are kept as raw two-byte arrays, so the length field is stored but
    /// never decoded into a number.
    /// </summary>
    class ModbusTcpFrame
    {
        public byte[] TransactionId = new byte[2];
        public byte[] ProtocolId = new byte[2];
        public byte[] Length = new byte[2];
        public byte SlaveAddress, FunctionCode, ExceptionCode;
        public ushort StartPoint, PointsCount;
        /// <summary>
        /// For function 5 this holds a bool, for function 6 a ushort, and for every other code
        /// null. ModbusTcpServer casts it back to those types.
        /// </summary>
        public object data;
        
    }

    class ModbusTcpDriver
    {
        
        /// <summary>
        /// Decodes one request starting at offset and returns null when the bytes are too short or
        /// a single-coil value is malformed. The count argument plays no part in the bounds;
        /// running off the array ends the parse instead.
        /// </summary>
        public static ModbusTcpFrame Process(byte[] buffer, int offset, int count)
        {
            ModbusTcpFrame frame = new ModbusTcpFrame();

            int next = offset;
            // Each read goes straight through the array index, so any read past the end throws,
            // and the catch below turns that into a null result.
            try
            {
                frame.TransactionId[0] = buffer[next++];
                frame.TransactionId[1] = buffer[next++];
                frame.ProtocolId[0] = buffer[next++];
                frame.ProtocolId[1] = buffer[next++];
                frame.Length[0] = buffer[next++];
                frame.Length[1] = buffer[next++];
                frame.SlaveAddress = buffer[next++];
                frame.FunctionCode = buffer[next++];

                //for function code 5 and 6 the reply is an echo of the received command
                if (frame.FunctionCode == 5)
                {
                    // The 16-bit fields are big-endian. The bytes 0x00 0x0A give StartPoint 10,
                    // and 0x01 0x00 give 256.
                    frame.StartPoint = (ushort)(buffer[next++] << 8);
                    frame.StartPoint |= buffer[next++];
                    // A single-coil write value must be 0x00 (off) or 0xFF (on); any other first
                    // byte rejects the frame. Either way the frame's PointsCount stays 0.
                    if (buffer[next] == 0) frame.data = false;
                    else if (buffer[next] == 0xff) frame.data = true;
                    else return null;
                    next++;
                    // The byte after 0x00 or 0xFF must be zero, so only FF 00 and 00 00 are
                    // accepted as coil values.
                    if (buffer[next] != 0) return null;
                }
                else if (frame.FunctionCode == 6)
                {
                    frame.StartPoint = (ushort)(buffer[next++] << 8);
                    frame.StartPoint |= buffer[next++];
                    frame.PointsCount = 1;
                    // The register value is assembled big-endian like the address. For example,
                    // 0x12 0x34 gives 0x1234, and it is boxed into data as a ushort.
                    ushort x = (ushort)(buffer[next++] << 8);
                    x |= buffer[next++];
                    frame.data = x;
                }
                else
                {
                    // All other function codes are read as a start address plus a quantity. Frames
                    // of other layouts still parse as long as four bytes follow the function code.
                    frame.StartPoint = (ushort)(buffer[next++] << 8);
                    frame.StartPoint |= buffer[next++];
                    frame.PointsCount = (ushort)(buffer[next++] << 8);
                    frame.PointsCount |= buffer[next++];
                    frame.data = null;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A truncated frame yields null instead of a partial frame, and both callers treat
                // null as "ignore".
                return null;
            }
           
            return frame;
        }
    }
    internal class ModbusTcpAnalyzer
    {
        /// <summary>
        /// Indexed directly by function code 0 to 16. Codes 8 to 15 and 0 have only their number as
        /// the name.
        /// </summary>
        readonly string[] function_codes = 
            {"0",                  //00
             "Read Coil Status",    //01
             "Read Discrete Inputs",    //02
             "Read Holding Registers",    //03
             "Read Input Registers",    //04
             "Write Single Coil",    //05
             "Write Single Register",    //06
             "Read Exception Status",    //07
             "8","9","10","11","12","13","14","15",
             "Write Multiple Registers"};  //16

        //SLAVE ADDRESS
        public Color SlaveAddressColor = Color.Aqua;
        //FUNCTION CODE
        public Color FunctionCodeColor = Color.Green;
        //RANGE
        public Color RangeColor = Color.Yellow;

        /// <summary>
        /// Turns one frame into three coloured text pieces (unit address, function name, start and
        /// count) for display. It returns null when Process rejects the bytes.
        /// </summary>
        public FrameFormatter Parse(byte[] buffer, int offset, int count)
        {
            ModbusTcpFrame frame = ModbusTcpDriver.Process(buffer, offset, count);
            if (frame == null) return null;

            FrameFormatter ff = new FrameFormatter();

            //compose text

            //SLAVE ADDRESS
            ff.Add(new FrameComponentFormatter("Slave=" + frame.SlaveAddress + ",", 1, SlaveAddressColor, Color.Black));
            //FUNCTION CODE
            string fc_string = "FC=";
            // Codes up to 16 look up their name, so 3 gives "FC=Read Holding Registers,". Larger
            // codes, such as an exception reply with 0x83, print the number: "FC=131,".
            if (frame.FunctionCode <= 16) fc_string += function_codes[frame.FunctionCode] + ",";
            else fc_string += frame.FunctionCode.ToString() + ",";
            ff.Add(new FrameComponentFormatter(fc_string, 1, FunctionCodeColor, Color.Black));
            //RANGE
            ff.Add(new FrameComponentFormatter("from " + frame.StartPoint.ToString() + ",count=" + frame.PointsCount.ToString(), 4, RangeColor, Color.Black));

            return ff;
        }
    }
    //only one server at a time per channel
    class ModbusTcpServer
    {
        /// <summary>
        /// The unit address this server answers to; requests carrying any other address are ignored
        /// without a reply.
        /// </summary>
        byte address;
        string name;


        /// <summary>
        /// The four Modbus tables are addressed by list index, so the protocol address N is simply
        /// the Nth entry, whatever the item's own ID holds.
        /// </summary>
        BindingList<Coil> coilMap;
        BindingList<DiscreteInput> discreteInputMap;
        BindingList<HoldingRegister> holdingRegisterMap;
        BindingList<InputRegister> inputRegisterMap;

        TCPIPCommChannel channel;

        /// <summary>
        /// Subscribing in the constructor means the server starts answering as soon as it is
        /// created, on whichever thread raises the channel's receive event.
        /// </summary>
        public ModbusTcpServer(byte address, string name,TCPIPCommChannel channel)
        {
            this.address = address;
            this.name = name;

            coilMap = new BindingList<Coil>();
            discreteInputMap = new BindingList<DiscreteInput>();
            holdingRegisterMap = new BindingList<HoldingRegister>();
            inputRegisterMap = new BindingList<InputRegister>();

            this.channel = channel;

            //subscribe to channel events
            this.channel.DataReceivedEvent += new CommChannel.DataReceivedEventHandler(channel_DataReceivedEvent);

        }


        //exposed properties
        public byte Address { get { return address; } set { address = value; } }
        public string Name { get { return name; } set { name = value; } }
        public BindingList<Coil> CoilMap { get { return coilMap; } }
        public BindingList<DiscreteInput> DiscreteInputMap { get { return discreteInputMap; } }
        public BindingList<HoldingRegister> HoldingRegisterMap { get { return holdingRegisterMap; } }
        public BindingList<InputRegister> InputRegisterMap { get { return inputRegisterMap; } }

        //channel event handler
        void channel_DataReceivedEvent(object sender, byte[] data)
        {

            // Each event buffer is parsed as one whole request starting at index 0.
            ModbusTcpFrame frame = ModbusTcpDriver.Process(data, 0, data.Length);
            if (frame == null) return;

            //if not direct to the server get out
            if (frame.SlaveAddress != address) return;

            // 262 bytes covers the largest reply built below: the 9-byte header plus 252 data
            // bytes for 126 registers or 2016 coils, which is 261.
            byte[] response = new byte[262];
            response[0] = frame.TransactionId[0];
            response[1] = frame.TransactionId[1];
            response[2] = frame.ProtocolId[0];
            response[3] = frame.ProtocolId[1];
            // Byte 4 is the high byte of the MBAP length and stays zero, since every reply here is
            // under 256 bytes. Each case fills byte 5, which counts the unit id, function code and
            // everything after them.
            response[4] = 0;
            response[6] = address;
            response[7] = frame.FunctionCode;

            int n;
            int c;
            int i;

            switch (frame.FunctionCode)
            {
                // Read coils: the reply packs one bit per coil, least significant bit first, into
                // bytes from index 9 onward.
                case 1:
                    // The request is rejected with exception 0x02 when it asks for more than 2016
                    // coils or runs past the table's end. For example, with 20 coils, start 15 and
                    // count 6 fails because 6 > 20 - 15.
                    if (frame.PointsCount > 2016 || frame.PointsCount > coilMap.Count - frame.StartPoint)
                    {
                        // An exception reply sets the high bit of the echoed function code and
                        // carries one exception byte, so the length field is 3 and nine bytes go
                        // out.
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        // The byte count rounds up to whole bytes. For example, 10 coils give (10
                        // + 7) / 8 = 2.
                        response[8] = (byte)((frame.PointsCount + 7) / 8);
                        n = frame.StartPoint;
                        c = 0;
                        for (; n < frame.StartPoint + frame.PointsCount; n++, c++)
                        {
                            // Coil c lands in byte 9 + c / 8 at bit c % 8, so the tenth coil (c =
                            // 9) sets bit 1 of response[10]. The array starts zeroed, so only ON
                            // bits need writing.
                            if (coilMap[n].State) response[9 + (c / 8)] |= (byte)(1 << (c % 8));
                        }
                        // The length field adds 3 for unit id, function code and byte count. With
                        // 10 coils it is 5, and 9 + 2 = 11 bytes are sent.
                        response[5] = (byte)(3 + (frame.PointsCount + 7) / 8);
                        channel.Put(response, 0, 9 + (frame.PointsCount + 7) / 8);
                    }
                    break;
                case 2:
                    // Read discrete inputs mirrors the coil case, with the same 2016 limit and bit
                    // packing but reading discreteInputMap.
                    if (frame.PointsCount > 2016 || frame.PointsCount > discreteInputMap.Count - frame.StartPoint)
                    {
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        response[8] = (byte)((frame.PointsCount + 7) / 8);
                        n = frame.StartPoint;
                        c = 0;
                        for (; n < frame.StartPoint + frame.PointsCount; n++, c++)
                        {
                            if (discreteInputMap[n].State) response[9 + (c / 8)] |= (byte)(1 << (c % 8));
                        }
                        response[5] = (byte)(3 + (frame.PointsCount + 7) / 8);
                        channel.Put(response, 0, 9 + (frame.PointsCount + 7) / 8);
                    }
                    break;
                case 3:
                    // Read holding registers is limited to 126 registers and to the table's end,
                    // using the same exception path as the coil reads.
                    if (frame.PointsCount > 126 || frame.PointsCount > holdingRegisterMap.Count-frame.StartPoint)
                    {
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        // Two bytes per register. For example, 3 registers give byte count 6,
                        // length field 9, and 15 bytes sent.
                        response[8] = (byte)(frame.PointsCount * 2);
                        n = frame.StartPoint;
                        i = 9;
                        for (; n < frame.StartPoint + frame.PointsCount; n++)
                        {
                            // Each register is written high byte first, so the value 0x1234 goes
                            // out as 0x12 then 0x34.
                            response[i++] = (byte)((holdingRegisterMap[n].Value & 0xFF00) >> 8);
                            response[i++] = (byte)(holdingRegisterMap[n].Value & 0x00FF);
                            
                        }
                        response[5] = (byte)(3 + frame.PointsCount * 2);
                        channel.Put(response, 0, 9 + frame.PointsCount * 2);
                    }
                    break;
                case 4:
                    // Read input registers follows the holding register case exactly, reading
                    // inputRegisterMap instead.
                    if (frame.PointsCount > 126 || frame.PointsCount > inputRegisterMap.Count-frame.StartPoint)
                    {
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        response[8] = (byte)(frame.PointsCount * 2);
                        n = frame.StartPoint;
                        i = 9;
                        for (; n < frame.StartPoint + frame.PointsCount; n++)
                        {
                            response[i++] = (byte)((inputRegisterMap[n].Value & 0xFF00) >> 8);
                            response[i++] = (byte)(inputRegisterMap[n].Value & 0x00FF);
                            
                        }
                        response[5] = (byte)(3 + frame.PointsCount * 2);
                        channel.Put(response, 0, 9 + frame.PointsCount * 2);
                    }
                    break;
                case 5:
                    // Single-coil writes are checked only against the table size, and any start at
                    // or beyond Count gets exception 0x02.
                    if (frame.StartPoint >= coilMap.Count)
                    {
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        // Setting State through the property raises PropertyChanged, so a grid
                        // bound to coilMap shows the new value.
                        coilMap[frame.StartPoint].State = (bool)frame.data;
                        // A successful single write is answered by echoing the received bytes
                        // unchanged.
                        channel.Put(data, 0, data.Length);
                    }

                    break;
                case 6:
                    // A single-register write is bounded only by the holding register table size.
                    if (frame.StartPoint >= holdingRegisterMap.Count)
                    {
                        response[7] |= 0x80;
                        response[8] = 0x02;
                        response[5] = 3;
                        channel.Put(response, 0, 9);
                    }
                    else
                    {
                        // The unboxing cast relies on Process having stored a ushort in data for
                        // function 6.
                        holdingRegisterMap[frame.StartPoint].Value = (ushort)frame.data;
                        channel.Put(data, 0, data.Length);
                    }
                    break;
                default:
                    // Every other function code, including multi-register writes, is answered with
                    // exception 0x01 (illegal function).
                    response[7] |= 0x80;
                    response[8] = 0x01;
                    response[5] = 3;
                    channel.Put(response, 0, 9);
                    break;
            }
        }

        /// <summary>
        /// Builds the same nine-byte exception reply as the inline code above: protocol id zero,
        /// length 3, this server's address, then the given function code and exception byte. It
        /// sends the reply only when a channel is set.
        /// </summary>
        private void respond_exception(byte[] transaction_id, byte function_code,byte exception_code)
        {
            byte[] msg_buffer = new byte[2 + 2 + 2 + 1 + 1 + 1];

            msg_buffer[0] = transaction_id[0];
            msg_buffer[1] = transaction_id[1];
            msg_buffer[2] = 0;
            msg_buffer[3] = 0;
            msg_buffer[4] = 0;
            msg_buffer[5] = 3;
            msg_buffer[6] = address;
            msg_buffer[7] = function_code;
            msg_buffer[8] = exception_code;
            
            if(channel!=null) channel.Put(msg_buffer, 0, 9);
        }
    }

    class Coil: INotifyPropertyChanged
    {
        ushort id;
        string descriptor;
        bool state;

        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        //----

        public Coil(ushort id, string descriptor, bool state)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.state = state;
        }

        public ushort ID { get { return id; } }
        public string Descriptor { get { return descriptor; } set { descriptor = value; } }
        /// <summary>
        /// Only the state setter raises PropertyChanged, so bound views refresh on state changes
        /// but not on descriptor changes.
        /// </summary>
        public bool State { get { return state; } set { state = value; NotifyPropertyChanged("State"); } }
    }
    /// <summary>
    /// Declares a PropertyChanged event but does not implement INotifyPropertyChanged and never
    /// raises it, so edits to State are not pushed to bound views.
    /// </summary>
    class DiscreteInput
    {
        ushort id;
        string descriptor;
        bool state;

        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;

        public DiscreteInput(ushort id, string descriptor, bool state)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.state = state;
        }

        public ushort ID { get { return id; } }
        public string Descriptor { get { return descriptor; } set { descriptor = value; } }
        public bool State { get { return state; } set { state = value; } }
    }
    class HoldingRegister : INotifyPropertyChanged
    {
        ushort id;
        string descriptor;
        ushort value;

        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        public HoldingRegister(ushort id, string descriptor, ushort value)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.value = value;
        }

        public ushort ID { get { return id; } }
        public string Descriptor { get { return descriptor; } set { descriptor = value; } }
        /// <summary>
        /// Raises PropertyChanged for Value, which covers writes made by ModbusTcpServer on
        /// function 6.
        /// </summary>
        public ushort Value { get { return value; } set { this.value = value; NotifyPropertyChanged("Value"); } }
    }
    /// <summary>
    /// No change notification, so values changed here appear in a bound view only after it
    /// refreshes.
    /// </summary>
    class InputRegister
    {
        ushort id;
        string descriptor;
        ushort value;

        public InputRegister(ushort id, string descriptor, ushort value)
        {
            this.id = id;
            this.descriptor = descriptor;
            this.value = value;
        }

        public ushort ID { get { return id; } }
        public string Descriptor { get { return descriptor; } set { descriptor = value; } }
        public ushort Value { get { return value; } set { this.value = value; } }
    }
}
namespace Selnorix
{
    //implements the line monitor tab
    class LineMonitorTab : TabPage
    {
        /// <summary>
        /// The rich text box is both the display and the object locked by UpdateMonitors around
        /// each append.
        /// </summary>
        RichTextBox rawTextBox;
        DisplayOptions displayOptions;

        //raw monitor pop-up menu
        ContextMenuStrip rawMonitorPopUpMenu;
        //raw monitor pop-up menu items
        ToolStripMenuItem hexOption;
        ToolStripMenuItem asciiOption;
        ToolStripMenuItem clearOption;

        /// <summary>
        /// The current mode chooses how each buffer is rendered, and it applies to new lines only;
        /// text already shown is left as it was.
        /// </summary>
        enum DisplayModes : int {Hex,  Ascii };
        DisplayModes displayMode;


        /// <summary>
        /// One channel feeds both directions: receive events print "--&gt;" lines and transmit
        /// events print "&lt;--" lines.
        /// </summary>
        CommChannel channel;

        //---- c'tor -----------------------------------------
        public LineMonitorTab(CommChannel physicalChannel, DisplayOptions displayOptions)
        {
            this.Text = "Line Monitor";

            //construct the rich text box to display on
            rawTextBox = new RichTextBox();
            rawTextBox.Dock = DockStyle.Fill;
            rawTextBox.ReadOnly = true;

            // Hex mode is the starting mode, which matches the HEX menu item being checked below.
            displayMode = DisplayModes.Hex;

            //construct the right click pop-up menu
            //---c'tor
            hexOption = new ToolStripMenuItem("HEX");
            hexOption.Checked = true; hexOption.Click += new EventHandler(hexOption_Click);
            asciiOption = new ToolStripMenuItem("ASCII");
            asciiOption.Click += new EventHandler(asciiOption_Click);
            clearOption = new ToolStripMenuItem("Clear All messages");
            clearOption.Click += new EventHandler(clearOption_Click);

            //---
            rawMonitorPopUpMenu = new ContextMenuStrip();
            rawMonitorPopUpMenu.Items.Add(hexOption);
            rawMonitorPopUpMenu.Items.Add(asciiOption);
            rawMonitorPopUpMenu.Items.Add("-");
            rawMonitorPopUpMenu.Items.Add(clearOption);


            this.Controls.Add(rawTextBox);
            rawTextBox.ContextMenuStrip = rawMonitorPopUpMenu;

            this.displayOptions = displayOptions;
            // Any DisplayOptions change clears the monitor and reapplies the colours and font.
            this.displayOptions.PropertyChanged += new PropertyChangedEventHandler(displayOptions_PropertyChanged);

            channel = physicalChannel;
            //subscribe to phyiscal channel events
            channel.DataReceivedEvent += new CommChannel.DataReceivedEventHandler(channel_DataReceivedEvent);
            // Both handlers can be raised off the UI thread, which is why they go through Invoke
            // before touching the text box.
            channel.DataTransmittedEvent += new CommChannel.DataTransmittedEventHandler(channel_DataTransmittedEvent);

        }

        //---- display options handler --------
        void displayOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //chose a plausible behavior, clear out the controller when a change occures
            rawTextBox.Clear();
            // Only the background, font and font colour are applied here, after the text has been
            // cleared.
            rawTextBox.BackColor = displayOptions.back_color;
            rawTextBox.Font = displayOptions.font;
            rawTextBox.ForeColor = displayOptions.font_color;
        }
        

        //--- phyiscal channel event handlers ---

        void channel_DataTransmittedEvent(object sender, byte[] data)
        {
            //update the line monitor
            UpdateMonitorsDelegate d = new UpdateMonitorsDelegate(UpdateMonitors);
            // Invoke runs UpdateMonitors on the UI thread and blocks the channel's thread until
            // the line has been appended. The final false marks the line as transmitted.
            this.Invoke(d, new object[] { data, 0, data.Length, false });
        }
        
        //data received event
        void channel_DataReceivedEvent(object sender, byte[] data)
        {
            //update the line monitor
            UpdateMonitorsDelegate d = new UpdateMonitorsDelegate(UpdateMonitors);
            // The same path as transmit, except that true marks the line as received.
            this.Invoke(d, new object[] { data, 0, data.Length, true });
        }

        //----right click mouse menu item handlers ------
        void asciiOption_Click(object sender, EventArgs e)
        {
            // The two menu handlers keep exactly one of HEX and ASCII checked, matching
            // displayMode.
            displayMode = DisplayModes.Ascii;

            hexOption.Checked = false;
            asciiOption.Checked = true;
        }

        void hexOption_Click(object sender, EventArgs e)
        {
            displayMode = DisplayModes.Hex;

            asciiOption.Checked = false;
            hexOption.Checked = true;
        }

        void clearOption_Click(object sender, EventArgs e)
        {
            // This clears only the displayed text; the mode and styling stay as they are.
            rawTextBox.Clear();
        }

        //define a delegate to update the monitor (to permit cross-threads invokations)
        delegate void UpdateMonitorsDelegate(byte[] buffer, int offset, int count, bool received);
        /// <summary>
        /// Formats one buffer as a single line and appends it, then bolds the line when it was
        /// transmitted.
        /// </summary>
        private void UpdateMonitors(byte[] buffer, int offset, int count, bool received)
        {
            // Locks the text box so that appends from concurrent calls cannot interleave.
            Monitor.Enter(rawTextBox);

            string s = "";
            // Received data is prefixed with "--> " and transmitted data with "<-- ".
            if (received) s += "--> "; else s += "<-- ";
            switch (displayMode)
            {
                case DisplayModes.Hex:
                    // The loop runs until offset reaches count. Both callers pass 0 and the array
                    // length, so the whole buffer is printed. For example, bytes 0x01 0xAB give
                    // "--> 01 AB ".
                    for (; offset < count; offset++)
                    {
                        s += buffer[offset].ToString("X2")+" ";
                    }
                    break;
                case DisplayModes.Ascii:
                    for (; offset < count; offset++)
                    {
                        // Each byte is cast straight to a char, so 0x41 0x42 prints "AB", and
                        // control bytes such as 0x0D are inserted as they are.
                        s += (char)buffer[offset] + "";
                    }
                    break;
            }

            // One newline ends each buffer, so each event becomes exactly one line.
            s += '\n';
            rawTextBox.AppendText(s);


            if (!received)
            {
                //mark the text as grey
                int len = s.Length;
                // The line just appended is the last s.Length characters. The selection covers len
                // - 1 of them, leaving the newline unbolded.
                int start = rawTextBox.Text.Length - len;
                rawTextBox.Select(start, len - 1);
                rawTextBox.SelectionFont = new System.Drawing.Font(rawTextBox.SelectionFont, FontStyle.Bold);
            }

            // The lock is released only here, so an exception thrown between Enter and Exit would
            // leave it held.
            Monitor.Exit(rawTextBox);
        }

        /// <summary>
        /// Declared but not used by any code in this class.
        /// </summary>
        delegate void AppendTextDelegate(string s);
        
    }

}
namespace Selnorix
{
    /// <summary>
    /// Shared styling for monitor views. The fields are public and assigning them raises nothing,
    /// so a change reaches subscribers only when NotifyPropertyChanged is called afterwards.
    /// </summary>
    public class DisplayOptions:INotifyPropertyChanged
    {
        public Color back_color;
        public Font font;
        public Color font_color;
        public Color highlight_color;
        public Color transmitted_font_color;


        //---- propertychanged event implementation ----
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so that code which edits the fields can announce the change itself.
        /// LineMonitorTab reacts to any property name the same way.
        /// </summary>
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        
        //------ c'tor ----------
        public DisplayOptions(Color back_color,Font font,Color font_color, Color highlight_color, Color transmitted_font_color)
        {
            // The constructor only copies the five values; it does not raise PropertyChanged.
            this.back_color=back_color;
            this.font = font;
            this.font_color=font_color;
            this.highlight_color= highlight_color;
            this.transmitted_font_color = transmitted_font_color;

        }
    }
}
namespace SerialTunnel
{
    /// <summary>
    /// A DNP3 slave tab holding a nested tab control, which currently contains the binary inputs
    /// page.
    /// </summary>
    class Dnp3SlaveTabPage : TabPage
    {
        TabControl mainTabControl;
        Dnp3BinaryInputsTabPage binaryInputsTabPage;

        public Dnp3SlaveTabPage()
        {
            this.Text = "DNP3 Slave";

            mainTabControl = new TabControl();
            mainTabControl.Dock = DockStyle.Fill;

            // The binary inputs page becomes the first and only nested tab of the slave page.
            binaryInputsTabPage = new Dnp3BinaryInputsTabPage();
            mainTabControl.Controls.Add(binaryInputsTabPage);


            this.Controls.Add(mainTabControl);
        }
    }
}
