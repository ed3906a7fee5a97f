/*
 * Turns a decoded DNP3 application message into a sequence of green-on-black text pieces for a
 * frame formatter. It also holds name tables for link-layer function codes and internal
 * indications, a pool of preallocated link frames and the fields for receive state.
 * processUserData reads the frame selected by current_frame and passes its user data to
 * ApplicationLayer.Process. It then appends, in this order, the function code, the indications
 * that are set, each object header and any binary or analog values. A thread timer callback stops
 * the timer and sets the receive state back to zero.
 */
using System;
using System.Threading;
using System.Drawing;

namespace Protocols.DNP3
{
    public class Dnp3Analyzer 
    {
        /// <summary>
        /// Shared by both function-code tables for the positions that have no name.
        /// </summary>
        static string invalid = "invalid function code";

        /// <summary>
        /// Ten entries for positions 0 to 9; entries 5 through 8 all hold the shared invalid text.
        /// </summary>
        public readonly string[] PRIMARY_FUNCTION_CODES = new string[] {
            "Reset Link",
            "Reset User Process",
            "Test Link",
            "CONFIRMED User Data",
            "Unconfirmed User Data",
            invalid,
            invalid,
            invalid,
            invalid,
            "Request Link Status"
        };

        /// <summary>
        /// processUserData tests response.iin at each position i, so the order here is the bit
        /// order. Position 7 is "Restart", which matches mask 0x80 in InternalIndications.
        /// </summary>
        public readonly string[] INTERNAL_INDICATIONS = new string[]{
         "All Stations",
         "Class 1",
         "Class 2",
         "Class 3",
         "Need Time",
         "Local",
         "Device Trouble",
         "Restart",
         "Bad Function",
         "Object Unknown",
         "Out of Range",
         "Buffer Overflow",
         "Already Executed",
         "Bad Config"
        };

        /// <summary>
        /// Only positions 0, 1 and 11 have names; positions 2 to 10 share the invalid text.
        /// </summary>
        public readonly string[] SECONDARY_FUNCTION_CODES = new string[] {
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

        /// <summary>
        /// All ten frames are created here, so frames[current_frame] is never null for an index
        /// from 0 to 9.
        /// </summary>
        public Dnp3Analyzer(int charTimeout)
        {
            this.charTimeout = charTimeout;
            // A System.Threading.Timer built with only a callback has no due time, so it stays
            // idle until Change is called.
            charTimeoutTimer = new Timer(resetRecvState);
            in_buff = new byte[258];
            in_buff_ptr = 0;
            frames = new DataLinkFrame[10];
            frameFormatter = new FrameFormatter();
            for (int i = 0; i < frames.Length; i++)
                frames[i] = new DataLinkFrame();

            current_frame = 0;
            recv_state = 0;
        }

        int charTimeout;
        Timer charTimeoutTimer;

        /// <summary>
        /// Runs on a thread-pool thread. It stops the timer first so the callback does not repeat,
        /// then sets recv_state to 0, the same start value the constructor uses.
        /// </summary>
        private void resetRecvState(object dummy)
        {
            charTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite); // stop timer
            recv_state = 0;
        }


        byte[] in_buff;
        int in_buff_ptr;

        DataLinkFrame[] frames;
        FrameFormatter frameFormatter;
        int current_frame;
        int recv_state;
        int user_data_length;
        int user_data_ptr;
        int user_data_bytes_left;
        int crc_start_index;
        int crc_byte_count;
        CRC crc = new CRC();

        /// <summary>
        /// The pieces go into frameFormatter in the order FC, IIN, objects. A null iin or null
        /// objects from ApplicationLayer.Process skips that section.
        /// </summary>
        void processUserData()
        {
            TransportHeader tHeader = new TransportHeader(frames[current_frame].user_data[1]);
            ApplicationMessage response = ApplicationLayer.Process(frames[current_frame].user_data, 1, frames[current_frame].header.Length - 6);

            // application layer function code
            frameFormatter.Add(new FrameComponentFormatter("FC=" + response.fc.ToString() + ", ", 0, Color.Green, Color.Black));

            // internal indications
            if (response.iin != null) {
                string iinStr = "IIN: ";
                // Only the named indications are checked.
                for (int i = 0; i < INTERNAL_INDICATIONS.Length; i++) {
                    if (response.iin[i]) {
                        iinStr += INTERNAL_INDICATIONS[i] + ", ";
                    }
                }
                // "IIN: " is five characters long, so a longer string means at least one
                // indication was added. For example, set bits 1 and 7 give "IIN: Class 1, Restart,
                // ". With no bits set, nothing is added.
                if (iinStr.Length > 5)
                    frameFormatter.Add(new FrameComponentFormatter(iinStr, 0, Color.Green, Color.Black));
            }

            // objects
            if (response.objects != null) {
                foreach (Dnp3Object obj in response.objects) {
                    // Only the All and Range qualifier types add a header piece; other qualifiers
                    // add none, but the object's data is still printed below.
                    switch (obj.QualifierType) {
                        case QualifierTypes.All:
                            frameFormatter.Add(new FrameComponentFormatter(
                                "All " + obj.Type + ", ", 0, Color.Green, Color.Black));
                            break;

                        case QualifierTypes.Range:
                            frameFormatter.Add(new FrameComponentFormatter(
                                obj.Type + " " + obj.StartIndex + " to " + obj.LastIndex + ", ", 
                                0, Color.Green, Color.Black));
                            break;
                    }

                    if (obj.Data != null) {
                        switch (obj.Type) {
                            case ObjectTypes.BinaryInputWithStatus:
                                // This ctr is in scope for the whole switch, so the analog case
                                // reassigns it. It starts again at 0 for each object, so a range
                                // of 5 to 7 prints BI0, BI1 and BI2, not BI5 to BI7.
                                int ctr = 0;
                                
                                // The cast expects Data to hold a BinaryInput array whenever Type
                                // is BinaryInputWithStatus.
                                foreach (BinaryInput binaryInput in (BinaryInput[]) obj.Data) {
                                    frameFormatter.Add(new FrameComponentFormatter(
                                            "BI" + ctr + "=" + binaryInput.State + ", ",
                                            0, Color.Green, Color.Black));

                                    ctr++;
                                }
                                break;

                            case ObjectTypes.AnalogInput16WithFlag:
                                ctr = 0;

                                foreach (AnalogInput16 analogInput in (AnalogInput16[]) obj.Data) {
                                    frameFormatter.Add(new FrameComponentFormatter(
                                            "AI" + ctr + "=" + analogInput.Value + ", ",
                                            0, Color.Green, Color.Black));

                                    ctr++;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
