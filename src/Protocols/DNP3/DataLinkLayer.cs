/*
 * Receives and sends DNP3 data link frames over a CommChannel. Bytes from the channel's
 * DataReceivedEvent go into process, a byte-at-a-time state machine that keeps its state and
 * partial frame in fields, so a frame may arrive split across several calls. A frame addressed to
 * local_addr whose header and block CRCs all match reaches respond, which reads the control byte,
 * replies through ack where the function code calls for it and hands user data to
 * MessageReceivedEvent subscribers. send builds outgoing frames in outBuffer, with a CRC after the
 * header and after each user data block of up to 16 bytes.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO.Ports;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Protocols.DNP3
{
    public class DataLinkLayer
    {
        // Public members

        public class MessageReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// The payload copy made by raiseMessageReceivedEvent, so it stays valid after the
            /// receiver reuses user_data for the next frame.
            /// </summary>
            byte[] message;
            /// <summary>
            /// Link address of the station that sent the frame, taken from the frame's source
            /// field.
            /// </summary>
            ushort source;

            public byte[] Message { get { return message; } }
            public ushort Source { get { return source; } }

            public MessageReceivedEventArgs(byte[] message, ushort source)
            {
                this.message = message;
                this.source = source;
            }
        }
        public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
        /// <summary>
        /// A new value applies from the next frame header: incoming frames whose destination
        /// differs are dropped in STATE_WAIT_DLL1, and ack and send put it in the source field.
        /// </summary>
        public ushort Addr
        {
            get { return local_addr; }
            set { local_addr = value; }
        }
        public event MessageReceivedEventHandler MessageReceivedEvent;
        /// <summary>
        /// Copies count bytes from offset into a fresh array before raising the event, because
        /// user_data is overwritten by the next frame. With no subscribers nothing is copied.
        /// </summary>
        protected virtual void raiseMessageReceivedEvent(byte[] buffer, int offset, int count, ushort source)
        {
            if (MessageReceivedEvent != null)
            {
                byte[] data = new byte[count];
                for (int i = 0; i < count; i++) data[i] = buffer[i + offset];
                MessageReceivedEvent(this, new MessageReceivedEventArgs(data, source));
            }
        }

        private static string invalid = "invalid";
        /// <summary>
        /// Names indexed by the primary function code, the low four bits of the control byte: index
        /// 3 is User Data/CONFIRM and index 9 Request Link Status; unused codes map to invalid.
        /// </summary>
        private string[] PRIMARY_FUNCTION_CODES = {
												"Reset Link",
                                                "Reset User Process",
                                                "Test Link",
                                                "User Data/CONFIRM",
                                                "User Data/No confirm",
                                                invalid,
                                                invalid,
                                                invalid,
                                                invalid,
                                                "Request Link Status",
                                             };
        /// <summary>
        /// Names indexed by the secondary function code: 0 ACK, 1 NACK, 11 Link Status, the rest
        /// invalid.
        /// </summary>
        private string[] SECONDARY_FUNCTION_CODES = {
                                                  "ACK",
                                                  "NACK",
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  invalid,
                                                  "Link Status"
                                              };
        // Receiver states
        private const int STATE_INITIAL = 0;
        /// <summary>
        /// Each state names the next byte expected. For one frame they run in ascending order from
        /// the start bytes through the header CRC, then data blocks alternate with their CRC
        /// states.
        /// </summary>
        private const int STATE_WAIT_START1 = 1;
        private const int STATE_WAIT_LENGTH = 2;
        private const int STATE_WAIT_FCTRL = 3;
        private const int STATE_WAIT_DLL0 = 4;
        private const int STATE_WAIT_DLL1 = 5;
        private const int STATE_WAIT_SLL0 = 6;
        private const int STATE_WAIT_SLL1 = 7;
        /// <summary>
        /// Header CRC bytes, high byte first.
        /// </summary>
        private const int STATE_WAIT_CRC1 = 8;
        private const int STATE_WAIT_CRC2 = 9;
        /// <summary>
        /// A user data block holds up to 16 bytes and is followed by two CRC bytes, handled by the
        /// next two states.
        /// </summary>
        private const int STATE_READ_USER_DATA_BLOCK = 10;
        private const int STATE_WAIT_DATA_CRC1 = 11;
        private const int STATE_WAIT_DATA_CRC2 = 12;

        // Private members

        public DataLinkLayer(ushort addr, CommChannel physicalChannel)
        {
            // Holds the eight header bytes (start bytes, length, control, destination, source)
            // that the header CRC covers.
            this.header = new byte[8];
            this.local_addr = addr;
            this.physicalChannel = physicalChannel;
            // Subscribe to PortAdaptor.DataReceivedEvent event.
            this.physicalChannel.DataReceivedEvent += new CommChannel.DataReceivedEventHandler(physicalChannel_MessageArrivedEvent);

            // Created with no due time, so it does not fire until Change gives it one; its
            // callback returns the receiver to STATE_INITIAL.
            this.charTimeoutTimer = new System.Threading.Timer(
                new TimerCallback(goToInitialState));
            this.Consola = new Mutex();
            this.User = new Mutex();
            this.Data = new Mutex();
            this.RemoteDataLinkConfirm = new Mutex();
            this.DATA_LINK_CONFIRM_TIMEOUT = 1000;
            // 512 bytes covers the largest frame send builds: 10 header bytes, 250 data bytes and
            // 16 block CRCs of 2 bytes, 292 in all.
            outBuffer = new byte[512];

            // A Mutex belongs to the thread that acquired it, so Data stays held by the
            // constructing thread until that same thread releases it.
            Data.WaitOne(); // INICIALMENTE CERRADO

            state = STATE_INITIAL;
            // 250 is the most user data a length byte allows: 255 minus the 5 bytes of control and
            // addresses.
            user_data = new byte[250];
        }

        private byte[] header;
        private int buffer_index;
        private CommChannel physicalChannel;
        private int charTimeout;
        private System.Threading.Timer charTimeoutTimer;
        private byte[] outBuffer;

        private ushort local_addr;
        /// <summary>
        /// Length field of the frame being received; it counts control, both addresses and user
        /// data, but not start bytes or CRCs.
        /// </summary>
        private byte length;
        private byte control;
        private ushort destination_addr;
        private ushort source_addr;
        private ushort remote_address;
        /// <summary>
        /// Gets only the user data of the current frame, with block CRCs left out, so the payload
        /// is contiguous from index 0.
        /// </summary>
        private byte[] user_data;
        private int user_data_length;
        private int user_data_index;

        /// <summary>
        /// Data bytes of the current frame still to read; zero once the last block is in.
        /// </summary>
        private int user_data_bytes_left;
        /// <summary>
        /// Where in user_data the current block starts and how many of its bytes have arrived;
        /// together they give the range the block CRC covers.
        /// </summary>
        private int crc_start_index;
        private int crc_byte_count;

        /// <summary>
        /// Milliseconds; the constructor sets it to 1000.
        /// </summary>
        public int DATA_LINK_CONFIRM_TIMEOUT;

        /// <summary>
        /// FCB that the next primary frame with FCV set must carry to count as new; respond
        /// compares and toggles it, and Reset Link sets it to true.
        /// </summary>
        private bool expected_fcb;
        /// <summary>
        /// FCB of the last confirmed frame sent; send toggles it before each one.
        /// </summary>
        private bool current_fcb;

        /// <summary>
        /// Received CRC, built high byte first across the two CRC states.
        /// </summary>
        private ushort crc;

        private Mutex Consola;
        private Mutex User;
        private Mutex Data;
        private Mutex RemoteDataLinkConfirm;

        private int expected_appl_sequence;
        private int state;

        /// <summary>
        /// Timer callback: stops the timer and drops any partial frame by going back to
        /// STATE_INITIAL.
        /// </summary>
        private void goToInitialState(object dummy)
        {
            // An infinite due time stops the timer. The period argument has no effect while it is stopped.
            charTimeoutTimer.Change(Timeout.Infinite, charTimeout);
            state = STATE_INITIAL;
        }
        /// <summary>
        /// Handler for the channel's DataReceivedEvent; passes the whole chunk to process.
        /// </summary>
        private void physicalChannel_MessageArrivedEvent(object sender, byte[] data)
        {
            process(data, 0, data.Length);
        }
        
        /// <summary>
        /// Feeds bytes through the receive state machine. A byte that breaks the frame format sends
        /// the machine back to STATE_INITIAL, where bytes are skipped until the next 0x05. A frame
        /// is acted on only when every CRC matches, through respond, which runs on the calling
        /// thread before the next byte is read.
        /// </summary>
        public void process(byte[] data, int offset, int count)
        {
            charTimeoutTimer.Change(Timeout.Infinite, charTimeout);

            byte b;

            for (int i = offset; i < offset + count; i++)
            {
                b = data[i];
                switch (state)
                {
                    case STATE_INITIAL:
                        // First start byte; 0x05 followed by 0x64 marks a frame.
                        if (b == 0x05) // First start byte
                        {
                            header[0] = b;
                            state = STATE_WAIT_START1;
                        }
                        break;
                    case STATE_WAIT_START1:
                        if (b == 0x64) // Second start byte
                        {
                            header[1] = b;
                            state = STATE_WAIT_LENGTH;
                        }
                        else
                        {
                            state = STATE_INITIAL;
                        }
                        break;
                    case STATE_WAIT_LENGTH:
                        // Lengths below 5 cannot hold control and addresses. Example: length 0x1A
                        // (26) leaves 21 user data bytes, read as a 16-byte block and a 5-byte
                        // block.
                        if (b >= 5)
                        {
                            header[2] = b;
                            length = b;
                            user_data_length = user_data_bytes_left = b - 5;
                            state = STATE_WAIT_FCTRL;
                        }
                        else
                        {
                            state = STATE_INITIAL;
                        }
                        break;
                    case STATE_WAIT_FCTRL:
                        header[3] = b;
                        control = b;
                        state = STATE_WAIT_DLL0;
                        break;

                    case STATE_WAIT_DLL0:
                        header[4] = b;
                        destination_addr = b;
                        state = STATE_WAIT_DLL1;
                        break;
                    case STATE_WAIT_DLL1:
                        header[5] = b;
                        // Addresses arrive low byte first: 0x03 then 0x00 gives 3. A frame for
                        // another address is dropped here, before its source and CRC are read.
                        destination_addr = (ushort)((b << 8) | destination_addr);
                        if (destination_addr != local_addr)
                            state = STATE_INITIAL;
                        else
                            state = STATE_WAIT_SLL0;
                        break;
                    case STATE_WAIT_SLL0:
                        header[6] = b;
                        source_addr = b;
                        state = STATE_WAIT_SLL1;
                        break;
                    case STATE_WAIT_SLL1:
                        header[7] = b;
                        source_addr = (ushort)((b << 8) | source_addr);
                        // The header CRC covers header[0..8), all eight bytes before it.
                        crc_start_index = 0;
                        crc_byte_count = 8;
                        state = STATE_WAIT_CRC1;
                        break;
                    case STATE_WAIT_CRC1:
                        crc = (ushort)(b << 8);
                        state = STATE_WAIT_CRC2;
                        break;
                    case STATE_WAIT_CRC2:
                        crc |= b;
                        if (crc == CrcCalculator.crc(header, 0, 8))
                        {
                            // A header-only frame (length 5) is complete here.
                            if (user_data_bytes_left == 0)
                            {
                                //Wait For User Process TPDU
                                respond(); //Respond Here
                                // Going back after respond means the next byte starts a new search
                                // for start bytes.
                                state = STATE_INITIAL; // OJO IMPORTANTE
                            }
                            else
                            {
                                // Block tracking starts from the beginning of user_data.
                                state = STATE_READ_USER_DATA_BLOCK;
                                user_data_index = 0;
                                crc_start_index = 0;
                                crc_byte_count = 0;
                            }
                        }
                        else
                        {
                            // A frame with a bad header CRC is dropped with no reply.
                            Console.BackgroundColor = ConsoleColor.Red;
                            Console.Write("CRC ERROR");
                            Console.BackgroundColor = ConsoleColor.Black;
                            state = STATE_INITIAL;
                        }
                        break;

                    case STATE_READ_USER_DATA_BLOCK:
                        // Data bytes are stored back to back; CRC bytes go to the CRC states
                        // instead, so user_data ends up holding only the payload.
                        user_data[user_data_index] = b;
                        user_data_index++;
                        crc_byte_count++;
                        user_data_bytes_left--;
                        // A block ends at 16 bytes or at the last data byte, whichever comes
                        // first. With 21 data bytes the first block ends by count at 16, the
                        // second by bytes left after 5.
                        if (crc_byte_count == 16)   // If User Data Block is Complete
                        {
                            state = STATE_WAIT_DATA_CRC1;
                        }
                        if (user_data_bytes_left == 0)
                        {
                            state = STATE_WAIT_DATA_CRC1;
                        }
                        break;
                    case STATE_WAIT_DATA_CRC1:
                        crc = (ushort)(b << 8);
                        state = STATE_WAIT_DATA_CRC2;
                        break;
                    case STATE_WAIT_DATA_CRC2:
                        crc |= b;
                        // Checks the block just read, user_data from crc_start_index for
                        // crc_byte_count bytes. In the 21-byte example the second check covers
                        // indexes 16 to 20.
                        if (crc == CrcCalculator.crc(user_data, crc_start_index, crc_byte_count))
                        {
                            if (user_data_bytes_left == 0)
                            {
                                //Wait For User Process TPDU
                                respond(); //Respond Here
                                state = STATE_INITIAL;
                            }
                            else
                            {
                                state = STATE_READ_USER_DATA_BLOCK;
                                // The next block starts where this one ended.
                                crc_start_index += crc_byte_count;
                                crc_byte_count = 0;
                            }
                        }
                        else
                        {
                            // A bad block CRC drops the whole frame, including blocks that already
                            // passed.
                            state = STATE_INITIAL; ; // OJO IMPORTANTE
                        }
                        break;
               }
                if (state > STATE_INITIAL)
                    buffer_index++;
            }
        }
        private void respond()
        {
            // Check Control's PRM, FCB and FCV bits and the function code
            bool PRMBit = 0x40 == (control & 0x40);
            // Control byte bits: 0x40 PRM marks a primary frame, 0x20 is the FCB, 0x10 FCV says
            // the FCB must be checked, and the low four bits are the function code. For example
            // 0x73 decodes to PRM, FCB, FCV and code 3.
            bool FCB = 0x20 == (control & 0x20);
            bool FCV = 0x10 == (control & 0x10);
            byte functionCode = (byte)(control & 0x0F);

            // Secondary frames (PRM clear), such as an ACK from the other station, get no reply
            // and raise no event.
            if (PRMBit)
            {
                // With FCV set, a frame whose FCB does not match the expected value is treated as
                // a repeat: its data is dropped, but the ACK is sent again, as the first one may
                // have been lost. A matching frame toggles the expectation.
                if (FCV) // FCV bit is set
                {
                    if (FCB != expected_fcb)
                    {
                        ack(source_addr);
                        return; // The frame count bit is not the expected one.
                    }
                    else
                        expected_fcb = !expected_fcb;
                }
                // Function codes outside 0 to 4 fall through with no reply.
                switch (functionCode) // Primary message function code
                {
                    case 0: // Reset Link
                        // Reset Link restarts the FCB sequence: the next frame with FCV set must
                        // carry the FCB set.
                        expected_fcb = true;
                        ack(source_addr);
                        break;
                    case 1: // Reset User Process
                        ack(source_addr);
                        break;
                    case 2: // Test Link
                        ack(source_addr);
                        break;
                    case 3: // User Data/CONFIRM
                        // The ACK goes out before subscribers run, so the reply does not wait for
                        // their handlers.
                        ack(source_addr);
                        raiseMessageReceivedEvent(user_data, 0, user_data_length, source_addr);
                        break;
                    case 4: // User Data/No confirm
                        // Unconfirmed user data gets no ACK.
                        raiseMessageReceivedEvent(user_data, 0, user_data_length, source_addr);
                        break;
                }
            }
        }
        /// <summary>
        /// Builds a header-only ACK frame (length 5) with function code 0, secondary and from this
        /// station, then sends its 10 bytes. It shares outBuffer with send, so the two run one at
        /// a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ack(ushort destination)
        {
            // Prepare header
            outBuffer[0] = 0x05;
            outBuffer[1] = 0x64;
            outBuffer[2] = 5; // length
            outBuffer[3] = 0x00; // Secondary ACK
            // Addresses go out low byte first, the order process reads them in.
            outBuffer[4] = (byte)(destination & 0xFF);
            outBuffer[5] = (byte)((destination & 0xFF00) >> 8);
            outBuffer[6] = (byte)(local_addr & 0xFF);
            outBuffer[7] = (byte)((local_addr & 0xFF00) >> 8);
            ushort crc = CrcCalculator.crc(outBuffer, 0, 8);
            // The CRC goes out high byte first, the order STATE_WAIT_CRC1 expects.
            outBuffer[8] = (byte)((crc & 0xFF00) >> 8);
            outBuffer[9] = (byte)(crc & 0xFF);

            // Ten bytes: the header and its CRC, with no data.
            physicalChannel.Put(outBuffer, 0, 10);
        }
        /// <summary>
        /// Sends count bytes of data to destination in one frame, or returns false without sending
        /// when count exceeds 250. It is locked on this instance like ack, and it returns once the
        /// bytes are handed to Put, without waiting for an ACK.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool send(byte[] data, int offset, int count, ushort destination, bool confirm_required)
        {
            if(count > 250) return false; // Data too long for datalink layer

            // Prepare header
            outBuffer[0] = 0x05;
            outBuffer[1] = 0x64;

            // count is at most 250 here, so count + 5 fits in the byte.
            outBuffer[2] = (byte)(count + 5); // length

            if(confirm_required) 
            {
                // The frame count bit toggles with each confirmed frame, so the receiver can tell
                // a new frame from a repeat.
                current_fcb = !current_fcb;
                // 0x73 and 0x53 both mean primary, FCV set, function 3 (User Data/CONFIRM); they
                // differ only in the 0x20 FCB bit.
                outBuffer[3] = (byte)(current_fcb ? 0x73 : 0x53); // User data, confirm required
            }
            else
                outBuffer[3] = 0x44; // User data, no confirm
                
            outBuffer[4] = (byte)(destination & 0xFF);
            outBuffer[5] = (byte)((destination & 0xFF00) >> 8);
            outBuffer[6] = (byte)(local_addr & 0xFF);
            outBuffer[7] = (byte)((local_addr & 0xFF00) >> 8);
            ushort crc = CrcCalculator.crc(outBuffer, 0, 8);
            outBuffer[8] = (byte)((crc & 0xFF00) >> 8);
            outBuffer[9] = (byte)(crc & 0xFF);

            // Data blocks start right after the header CRC, at index 10.
            int cursor = 10;
            int index = 0;
            int blocksize = 0;
            while (index < count)
            {
                outBuffer[cursor++] = data[offset + index++];
                blocksize++;
                // A block closes at 16 bytes or at the last byte. With count 20, bytes 10 to 25
                // hold the first block and 26 to 27 its CRC; 28 to 31 hold the last 4 bytes and 32
                // to 33 their CRC, so cursor ends at 34.
                if (index == count || blocksize == 16)
                {
                    // The CRC covers only the block's data, the blocksize bytes just written.
                    crc = CrcCalculator.crc(outBuffer, cursor - blocksize, blocksize);
                    outBuffer[cursor++] = (byte)((crc & 0xFF00) >> 8);
                    outBuffer[cursor++] = (byte)(crc & 0xFF);
                    blocksize = 0;
                }
            }

            // With count 0 no block is written, and the frame is just the 10 header bytes.
            physicalChannel.Put(outBuffer, 0, cursor);

            return true;
        }
    }
}
