/*
 * Sits between the application code and DataLinkLayer as the DNP3 transport function. Outgoing
 * messages are cut into segments of at most 250 octets, each with a one-octet header. Incoming
 * segments are rebuilt in a 2048-octet buffer, and the whole message is raised through
 * DataReceivedFromTransportLayerEvent together with its source address. In each header 0x40 marks
 * the first segment, 0x80 the final one, and the low six bits carry a sequence number counting
 * modulo 64. Reassembly state lives in waiting_for_more_fragments, expected_transport_sequence and
 * the buffer index, and holds one message at a time.
 */
using System;
using System.Collections.Generic;

namespace Protocols.DNP3
{
    public class TransportLayer
    {
        public delegate void DataReceivedFromTransportLayerEventHandler(object sender, DataReceivedFromTransportLayerEventArgs e);

        private DataLinkLayer dataLinkLayer;

        private bool waiting_for_more_fragments;
        private int expected_transport_sequence;

        private byte[] appl_data_buffer;
        private int appl_data_buffer_index;

        public ushort Addr
        {
            get { return dataLinkLayer.Addr; }
            set { dataLinkLayer.Addr = value; }
        }

        public class DataReceivedFromTransportLayerEventArgs : EventArgs
        {
            private byte[] data;
            private ushort source;

            public byte[] Data
            {
                get { return data; }
            }

            public ushort Source
            {
                get { return source; }
            }

            public DataReceivedFromTransportLayerEventArgs(byte[] data, ushort source)
            {
                this.data = data;
                this.source = source;
            }
        }

        private event DataReceivedFromTransportLayerEventHandler dataReceivedFromTransportLayer;
        public event DataReceivedFromTransportLayerEventHandler DataReceivedFromTransportLayerEvent
        {
            add
            {
                dataReceivedFromTransportLayer = (DataReceivedFromTransportLayerEventHandler)System.Delegate.Combine(dataReceivedFromTransportLayer, value);
            }
            remove
            {
                dataReceivedFromTransportLayer = (DataReceivedFromTransportLayerEventHandler)System.Delegate.Remove(dataReceivedFromTransportLayer, value);
            }
        }

        /// <summary>
        /// Copies the range out so handlers keep their own array while appl_data_buffer is reused
        /// for the next message.
        /// </summary>
        protected virtual void raiseDataReceivedEventFromTransportLayer(byte[] buffer, int offset, int count, ushort source)
        {
            if (dataReceivedFromTransportLayer != null)
            {
                byte[] application_data = new byte[count];

                for (int i = 0; i < count; i++)
                    application_data[i] = buffer[i + offset];

                dataReceivedFromTransportLayer(this, new DataReceivedFromTransportLayerEventArgs(application_data, source));
            }
        }

        /// <summary>
        /// Uses data link address 0; set Addr afterwards to use another.
        /// </summary>
        public TransportLayer(CommChannel physicalChannel)
        {
            waiting_for_more_fragments = false;
            appl_data_buffer = new byte[2048];
            appl_data_buffer_index = 0;

            dataLinkLayer = new DataLinkLayer(0, physicalChannel);
            dataLinkLayer.MessageReceivedEvent += new DataLinkLayer.MessageReceivedEventHandler(dataLinkLayer_MessageReceivedEvent);
        }

        public TransportLayer(DataLinkLayer dataLinkLayer)
        {
            waiting_for_more_fragments = false;
            appl_data_buffer = new byte[2048];
            appl_data_buffer_index = 0;

            this.dataLinkLayer = dataLinkLayer;
            dataLinkLayer.MessageReceivedEvent += new DataLinkLayer.MessageReceivedEventHandler(dataLinkLayer_MessageReceivedEvent);
        }

        public TransportLayer(ushort dataLinkAddr, CommChannel physicalChannel)
        {
            waiting_for_more_fragments = false;
            appl_data_buffer = new byte[2048];
            appl_data_buffer_index = 0;

            dataLinkLayer = new DataLinkLayer(dataLinkAddr, physicalChannel);
            dataLinkLayer.MessageReceivedEvent += new DataLinkLayer.MessageReceivedEventHandler(dataLinkLayer_MessageReceivedEvent);
        }

        /// <summary>
        /// For example, a header of 0xC3 has both flags set and sequence 3, so the octets after it
        /// are raised at once; 0x45 starts a reassembly and expects sequence 6 next.
        /// </summary>
        private void dataLinkLayer_MessageReceivedEvent(object sender, DataLinkLayer.MessageReceivedEventArgs e)
        {
            if (e.Message == null || e.Message.Length == 0)
                return;

            byte data_header = e.Message[0];

            bool first = ((data_header & 0x40) == 0x40);
            bool fin = ((data_header & 0x80) == 0x80);
            int transport_sequence = data_header & 0x3F;

            if (first == true)
            {
                if (fin == true)
                {
                    //Full Message
                    raiseDataReceivedEventFromTransportLayer(e.Message, 1, e.Message.Length - 1, e.Source);
                }
                else
                {
                    // A new first segment discards any partial message, whether or not the earlier
                    // one finished.
                    appl_data_buffer_index = 0;

                    // Octets beyond the 2048-octet buffer are dropped without error.
                    while (appl_data_buffer_index < e.Message.Length - 1 && appl_data_buffer_index < appl_data_buffer.Length)
                    {
                        appl_data_buffer[appl_data_buffer_index] = e.Message[appl_data_buffer_index + 1];
                        ++appl_data_buffer_index;
                    }

                    waiting_for_more_fragments = true;
                    // Wraps like the header field: after 63 comes 0.
                    expected_transport_sequence = (transport_sequence + 1) % 64;
                }
            }
            else
            {
                // A segment out of sequence (a repeat, or one after a lost segment) is not appended.
                if (waiting_for_more_fragments == true && transport_sequence == expected_transport_sequence) //is this a subsequent segment of a multi-segment message?
                {
                    int message_index = 1;
                    while (message_index < e.Message.Length && appl_data_buffer_index < appl_data_buffer.Length)
                    {
                        appl_data_buffer[appl_data_buffer_index] = e.Message[message_index];
                        ++appl_data_buffer_index;
                        ++message_index;
                    }

                    // The final segment ends the wait and raises the assembled octets; later
                    // non-first segments are ignored until a new first segment arrives.
                    if (fin == true) //is it the end of the message?
                    {
                        waiting_for_more_fragments = false;
                        raiseDataReceivedEventFromTransportLayer(appl_data_buffer, 0, appl_data_buffer_index, e.Source);
                    }
                    else
                    {
                        expected_transport_sequence = (transport_sequence + 1) % 64;
                    }
                }
            }
        }

        /// <summary>
        /// Splits count octets from data into segments of up to 249 data octets and hands each to
        /// the data link layer in order, numbering them from 0. For example, 600 octets go out as
        /// 249, 249 and 102 octets with headers 0x40, 0x01 and 0x82. Returns false without sending
        /// for more than 2048 octets, and stops with false at the first segment the link layer
        /// refuses, leaving later ones unsent. A count of 0 sends nothing and returns true.
        /// </summary>
        public bool send(byte[] data, int offset, int count, ushort destination, bool confirm_required)
        {
            if (count > 2048)
                return false;

            // One array is reused for every segment; its first octet is rewritten after each send.
            byte[] message = new byte[250];

            message[0] = 0x40;

            int app_data_buffer_client_index = 0;
            int message_index = 1;
            int segment_sequence_number = 0;

            while (app_data_buffer_client_index < count)
            {
                message[message_index] = data[offset + app_data_buffer_client_index];
                ++app_data_buffer_client_index;
                ++message_index;

                if (app_data_buffer_client_index == count || message_index == 250)
                {
                    if (app_data_buffer_client_index == count)
                        message[0] |= 0x80;

                    message[0] |= (byte)(segment_sequence_number & 0x3F); //adjust sequence number per Figure 8-2

                    if (dataLinkLayer.send(message, 0, message_index, destination, confirm_required) == false)
                        return false;

                    ++segment_sequence_number;
                    message[0] = 0x00;
                    message_index = 1;
                }

            }
            return true;
        }
    }
}
