/*
 * Answers DNP3 master requests as an outstation over a TransportLayer built on the given channel.
 * Each reassembled application message is parsed by ApplicationLayer.Process, and respond writes a
 * reply into the shared 2048-octet outBuffer and sends it back to the message's source address.
 * Binary and 16-bit analog points live in two BindingLists; their ListChanged handlers set the
 * Restart indication when points are added or removed and, for binary inputs, queue change events
 * into eventList. A Class 0 read returns the current values of up to the first 256 points of each
 * kind, while Class 1–3 reads drain matching queued events. The unknown-object and bad-function
 * indications are reported in one response and then cleared.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Protocols.DNP3
{
    public class Server
    {
        /// <summary>
        /// Replaced by the control of each incoming request in dataReceivedEvent, so the response's
        /// control octet starts from the request's and changes only when CON is set because events
        /// are sent.
        /// </summary>
        private ApplControl applCtrl;
        private InternalIndications internal_indications;

        private bool confirmationRequired;
        private string name;

        /// <summary>
        /// Sequence number of the last request, read by respond_internal_indications to build its
        /// control octet.
        /// </summary>
        private int received_sequence;

        /// <summary>
        /// Response staging area reused for every reply; octets 0–3 are the application header,
        /// filled in last.
        /// </summary>
        private byte[] outBuffer;

        private TransportLayer transportAgent;

        private BindingList<BinaryInput> binaryInputsMap;
        public BindingList<BinaryInput> BinaryInputsMap { get { return binaryInputsMap; } }

        private BindingList<AnalogInput16> analogInputs16Map;
        public BindingList<AnalogInput16> AnalogInputs16Map { get { return analogInputs16Map; } }

        /// <summary>
        /// Queue of pending change events, oldest first; putEventsOnOutBuffer removes each event
        /// once it is written into a response.
        /// </summary>
        private ArrayList eventList;
        public ArrayList EventList { get { return eventList; } }

        /// <summary>
        /// Passes through to the transport layer, which passes it on to its data link layer.
        /// </summary>
        public ushort Addr
        {
            get { return transportAgent.Addr; }
            set { transportAgent.Addr = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Server(ushort dnp3Addr, CommChannel physicalChannel)
        {
            transportAgent = new TransportLayer(dnp3Addr, physicalChannel);

            binaryInputsMap = new BindingList<BinaryInput>();
            analogInputs16Map = new BindingList<AnalogInput16>();
            InitializeCommonComponents();
        }

        /// <summary>
        /// Uses the caller's list as is rather than a new one, so changes made by any other holder
        /// of that list fire the handlers attached in InitializeCommonComponents.
        /// </summary>
        public Server(ushort dnp3Addr, CommChannel physicalChannel, BindingList<BinaryInput> binaryInputsMap)
        {
            transportAgent = new TransportLayer(dnp3Addr, physicalChannel);

            this.binaryInputsMap = binaryInputsMap;
            analogInputs16Map = new BindingList<AnalogInput16>();
            InitializeCommonComponents();
        }

        /// <summary>
        /// Shared constructor tail; binaryInputsMap and analogInputs16Map must already be set,
        /// because the ListChanged handlers are attached to them here.
        /// </summary>
        private void InitializeCommonComponents()
        {
            applCtrl = new ApplControl();
            internal_indications = new InternalIndications();

            eventList = new ArrayList();

            binaryInputsMap.ListChanged += new ListChangedEventHandler(binaryInputsList_ListChanged);
            analogInputs16Map.ListChanged += new ListChangedEventHandler(analogInputsList_ListChanged);

            outBuffer = new byte[2048];

            transportAgent.DataReceivedFromTransportLayerEvent += new TransportLayer.DataReceivedFromTransportLayerEventHandler(dataReceivedEvent);
        }

        /// <summary>
        /// Only adding or removing analog points matters here: it sets Restart. Analog value
        /// changes queue no events.
        /// </summary>
        private void analogInputsList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted)
            {
                internal_indications.Restart = true;
            }   
        }

        /// <summary>
        /// An added or deleted point sets Restart. A changed point queues one event in its own
        /// class, using its list position as the point ID, unless it is in Class 0, which produces
        /// no events.
        /// </summary>
        private void binaryInputsList_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        internal_indications.Restart = true;
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        // e.NewIndex is the list position, so a point's reported ID follows its
                        // position rather than its own ID value.
                        BinaryInput bi = binaryInputsMap[e.NewIndex];
                        if (bi.EventClass != EventClasses.Class0)
                        {
                            if (bi.GenerateTimeStamp == true)
                                eventList.Add(new BinaryInputChangeWithTimeEvent(bi.EventClass, (uint)e.NewIndex, bi.Octet));
                            else
                                eventList.Add(new BinaryInputChangeEvent(bi.EventClass, (uint)e.NewIndex, bi.Octet));
                        }

                        break;
                    }
                case ListChangedType.ItemDeleted:
                    {
                        internal_indications.Restart = true;
                        break;
                    }
            }

        }

        /// <summary>
        /// Runs once per reassembled application message. It keeps the request's control and
        /// sequence for the reply, then answers at once on the thread that raised the transport
        /// event.
        /// </summary>
        private void dataReceivedEvent(object sender, TransportLayer.DataReceivedFromTransportLayerEventArgs e)
        {
            ApplicationMessage request = ApplicationLayer.Process(e.Data, 0, e.Data.Length);
            applCtrl = request.applCtrl;
            received_sequence = applCtrl.SEQ;

            respond(request, e.Source);
        }

        /// <summary>
        /// Builds the object data first, from offset 4, while the switch may set indication flags;
        /// the header is written afterwards so those flags reach this very response. A Confirm
        /// returns before anything is written or sent, so pending ObjectUnknown or BadFunction
        /// flags stay set for the next reply.
        /// </summary>
        private void respond(ApplicationMessage message, ushort remote_addr)
        {
            int outBuffer_index = 4; //space for Application header: control, function code and two internal indications octets

            switch (message.fc)
            {
                case ApplFunctionCodes.Read:
                    {
                        for (int m_index = 0; m_index < message.objects.Count; ++m_index)
                        {
                            Dnp3Object dnp3_object = message.objects[m_index];

                            switch (dnp3_object.Type)
                            {
                                // One Class 0 object adds at most (5 + 256) + (5 + 3 × 256) = 1034
                                // octets after the 4-octet header, 1038 in all, which fits in the
                                // 2048-octet outBuffer.
                                case ObjectTypes.Class0: //Class 0
                                    {
                                        // 8-bit indices reach points 0 to 255 only, so no more are sent.
                                        int binaryInputsCount = Math.Min(binaryInputsMap.Count, 256);
                                        if (binaryInputsCount > 0)
                                        {
                                            /* Binary Inputs */
                                            outBuffer[outBuffer_index++] = 1; /* Object - Binary Input */
                                            outBuffer[outBuffer_index++] = 2; /* Variation - 1 Bit grouped with status bit */
                                            outBuffer[outBuffer_index++] = 0; /* Qualifier - start-stop (8-bit indices) */
                                            outBuffer[outBuffer_index++] = 0; /* start index */
                                            outBuffer[outBuffer_index++] = (byte)(binaryInputsCount - 1); /* stop index */

                                            // One status octet per point, points 0 to count−1 in
                                            // list order; for example, 3 points give stop index 2
                                            // and three octets.
                                            for (int p = 0; p < binaryInputsCount; ++p)
                                                outBuffer[outBuffer_index++] = binaryInputsMap[p].Octet;
                                        }

                                        /* Analog Inputs */
                                        int analogInputsCount = Math.Min(analogInputs16Map.Count, 256);
                                        if (analogInputsCount > 0)
                                        {
                                            outBuffer[outBuffer_index++] = 30; /* Object - Analog Input */
                                            outBuffer[outBuffer_index++] = 2; /* Variation - 16-bit with flag */
                                            outBuffer[outBuffer_index++] = 0; /* Qualifier - start-stop (8-bit indices) */
                                            outBuffer[outBuffer_index++] = 0; /* start index */
                                            outBuffer[outBuffer_index++] = (byte)(analogInputsCount - 1); /* stop index */

                                            for (int p = 0; p < analogInputsCount; ++p)
                                            {
                                                AnalogInput16 a = analogInputs16Map[p];
                                                // Flag octet, then the 16-bit value low octet first:
                                                // a value of 0x1234 is written as 0x34, 0x12.
                                                outBuffer[outBuffer_index++] = a.Flag;
                                                outBuffer[outBuffer_index++] = (byte)((a.Value) & 0xFF);
                                                outBuffer[outBuffer_index++] = (byte)((a.Value & 0xFF00) >> 8);
                                            }
                                        }
                                        
                                        break;
                                    }
                                case ObjectTypes.Class1: //Class 1
                                    {
                                        // With events queued, Class 1 is merged with any Class 2
                                        // or 3 objects later in the same request, so one object
                                        // header covers all of them; earlier class objects are not
                                        // merged. For example, objects [Class1, Class3] give
                                        // Class1 | Class3 here, so Class 3 events are already
                                        // drained when the Class3 object is reached.
                                        if (eventList.Count > 0)
                                        {
                                            EventClasses requestedClasses = EventClasses.Class1;
                                            for (int u_index = m_index + 1; u_index < message.objects.Count; ++u_index)
                                            {
                                                if (message.objects[u_index].Type == ObjectTypes.Class2)
                                                    requestedClasses |= EventClasses.Class2;
                                                else if (message.objects[u_index].Type == ObjectTypes.Class3)
                                                    requestedClasses |= EventClasses.Class3;
                                            }

                                            outBuffer_index = putEventsOnOutBuffer(outBuffer_index, requestedClasses);
                                            applCtrl.CON = true; //Confirmation requested
                                        }

                                        break;
                                    }
                                // Same as Class 1, with later Class 1 and 3 objects merged in.
                                case ObjectTypes.Class2: //Class 2
                                    {
                                        if (eventList.Count > 0)
                                        {
                                            EventClasses requestedClasses = EventClasses.Class2;
                                            for (int u_index = m_index + 1; u_index < message.objects.Count; ++u_index)
                                            {
                                                if (message.objects[u_index].Type == ObjectTypes.Class1)
                                                    requestedClasses |= EventClasses.Class1;
                                                else if (message.objects[u_index].Type == ObjectTypes.Class3)
                                                    requestedClasses |= EventClasses.Class3;
                                            }

                                            outBuffer_index = putEventsOnOutBuffer(outBuffer_index, requestedClasses);
                                            applCtrl.CON = true; //Confirmation requested
                                        }

                                        break;
                                    }
                                // Same again, merging later Class 1 and 2 objects.
                                case ObjectTypes.Class3: //Class 3
                                    {
                                        if (eventList.Count > 0)
                                        {
                                            EventClasses requestedClasses = EventClasses.Class3;
                                            for (int u_index = m_index + 1; u_index < message.objects.Count; ++u_index)
                                            {
                                                if (message.objects[u_index].Type == ObjectTypes.Class1)
                                                    requestedClasses |= EventClasses.Class1;
                                                else if (message.objects[u_index].Type == ObjectTypes.Class2)
                                                    requestedClasses |= EventClasses.Class2;
                                            }

                                            outBuffer_index = putEventsOnOutBuffer(outBuffer_index, requestedClasses);
                                            applCtrl.CON = true; //Confirmation requested
                                        }

                                        break;
                                    }

                                // Any other object type in a read is skipped and flagged as
                                // unknown; the rest of the request is still answered.
                                default:
                                    {
                                        internal_indications.ObjectUnknown = true;
                                        break;
                                    }
                            }
                        }

                        break;
                    }
                case ApplFunctionCodes.Write:
                    {
                        foreach (Dnp3Object o in message.objects)
                        {
                            switch (o.Type)
                            {
                                case ObjectTypes.InternalIndications: //IIN
                                    {
                                        // Only a write to IIN index 7 alone, with a start-stop
                                        // range, is acted on: a zero data value clears Restart and
                                        // any other value sets it. Other IIN writes are accepted
                                        // silently.
                                        if (o.QualifierType == QualifierTypes.Range && o.StartIndex == 7 && o.LastIndex == 7)
                                        {
                                            if ((byte)o.Data == 0)
                                                internal_indications.Restart = false;
                                            else
                                                internal_indications.Restart = true;
                                        }

                                        break;
                                    }
                                default:
                                    {
                                        internal_indications.ObjectUnknown = true;
                                        break;
                                    }
                            }
                        }

                        break;
                    }
                case ApplFunctionCodes.Confirm:
                    // A confirm of our response gets no answer.
                    return;
                default:
                    {
                        internal_indications.BadFunction = true;
                        break;
                    }
            }

            outBuffer[0] = applCtrl.Octet; /* Application Control */
            outBuffer[1] = (byte)ApplFunctionCodes.Response;
            outBuffer[2] = internal_indications.FirstOctet;
            outBuffer[3] = internal_indications.SecondOctet;

            // Sent with no link-layer confirmation; the transport layer splits the outBuffer_index
            // octets into segments.
            transportAgent.send(outBuffer, 0, outBuffer_index, remote_addr, false);

            // ObjectUnknown and BadFunction describe only this request, so they are cleared once
            // reported; Restart stays set until the master writes it back to zero.
            internal_indications.ObjectUnknown = false;
            internal_indications.BadFunction = false;
        }

        /// <summary>
        /// Appends one binary-input change object holding every queued event whose class lies
        /// inside requestedClasses, up to 255 events and the end of the buffer, and returns the new
        /// write index. Matching events are removed from eventList in queue order, and the others
        /// keep their places. For example, starting at index 4 with three matching events, the
        /// object header takes octets 4–6, the count 3 goes in octet 7, the events fill 8–13, and
        /// 14 is returned. With no match, nothing is written and the index comes back unchanged.
        /// </summary>
        private int putEventsOnOutBuffer(int outBuffer_index, EventClasses requestedClasses)
        {
            int eventsLeft = eventList.Count;
            int numberOfEvents = 0;

            int start_of_events_number = outBuffer_index + 3; /* Obj + Var + Qualifier */

            for (int i = 0; i < eventList.Count; ++i)
            {
                // Events with a time stamp are reported too, without their time.
                if (eventList[i] is BinaryInputChangeEvent)
                {
                    BinaryInputChangeEvent e = (BinaryInputChangeEvent)eventList[i];

                    // The count is one octet, and the header and this event must fit in outBuffer;
                    // events left over stay queued for the next read.
                    if ((e.EventClass & requestedClasses) == e.EventClass && numberOfEvents < 255 && outBuffer_index + 6 <= outBuffer.Length)
                    {
                        // The 6 in the test above covers the four header octets plus one event's
                        // index and status octets. The header is written only before the first
                        // event, so a call with no match adds no octets.
                        if (numberOfEvents == 0)
                        {
                            outBuffer[outBuffer_index++] = 2; /* Object - Binary Input Change Event */
                            outBuffer[outBuffer_index++] = 1; /* Variation */
                            outBuffer[outBuffer_index] = 23; /* Qualifier - 8-bit count with 8-bit index prefix */

                            outBuffer_index += 2; //leave a space for number of events, will be added after enumeration
                        }

                        ++numberOfEvents;

                        outBuffer[outBuffer_index++] = (byte)e.PointID;
                        outBuffer[outBuffer_index++] = e.Status;

                        // Removing shifts later items down, so i is stepped back to revisit this
                        // position.
                        eventList.Remove(e);
                        --eventsLeft;
                        --i;
                    }
                }
            }

            // The count octet reserved at start_of_events_number is filled only once the total is
            // known.
            if (numberOfEvents > 0)
            {
                //Number Of events
                outBuffer[start_of_events_number] = (byte)numberOfEvents;
            }
            return outBuffer_index;
        }

        /// <summary>
        /// Sends a bare four-octet response holding only the current indications to destination,
        /// using the sequence of the last request received. It clears ObjectUnknown but, unlike
        /// respond, leaves BadFunction set.
        /// </summary>
        public void respond_internal_indications(ushort destination)
        {
            byte[] message = new byte[4];

            message[0] = 0xC0; //First transport function header, FIN bit is 1, FIR bit is 1
            message[0] |= (byte)(received_sequence); //add squence number
            message[1] = (byte)ApplFunctionCodes.Response;
            message[2] = internal_indications.FirstOctet;
            message[3] = internal_indications.SecondOctet;

            transportAgent.send(message, 0, 4, destination, false);

            internal_indications.ObjectUnknown = false;
        }
    }
}
