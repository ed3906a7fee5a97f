using System.Linq;

namespace Protocols.DNP3
{
    /// <summary>
    /// Calculates a DNP3 CRC from a given array of bytes.
    /// <para>The CRC algorithm used is CRC-16/DNP3 which has the following properties:</para>
    /// <para>Width 16 bits.</para>
    /// <para>Polynomial 3D65h direct, 0A6BCh reversed</para>
    /// <para>Algorithm table driven</para>
    /// <para>Initial Value 00000h</para>
    /// <para>Final Value FFFFh</para>
    /// <para>Check Value EA82h</para>
    /// </summary>
    class CrcCalculator
    {
        /// <summary>
        /// The two CRC bytes, in the order received, actually constitute the result of applying the CRC-16 algorithm to the data with the
        /// starting value for the linear feedback shift register set to 0 and to the CRC contents after the NCRC bytes. The result is then 
        /// complemented and resequenced so that it may be transmitted serially. Bit number 15 (the Most Significant Bit (MSB) in a hardware 
        /// implementation of the CRC) is transmitted first.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static ushort crc(byte[] message)
        {
            // Starts from 0. With an empty message the loop is skipped and the result is 0xFFFF,
            // because complementing gives 0xFFFF and swapping its bytes leaves it unchanged.
            ushort crc = 0;

            foreach (byte octet in message)
            {
                // Masking a byte with 255 changes nothing; the result is the byte widened to 16
                // bits.
                ushort low_index = (ushort)((byte)255 & octet);
                ushort high_index = (ushort)(crc ^ low_index);
                // Reflected table step: the low byte of crc XOR the input byte picks the table
                // entry, and the register shifts right by 8.
                crc = (ushort)((crc >> 8) ^ table[high_index & 255]);
            }

            // DNP CRC is inverted and bytes must be swapped round
            crc ^= 0xFFFF;
            // Swaps the two bytes after the complement, for example 0x1234 becomes 0x3412, so the
            // value's low byte holds the byte sent first.
            ushort x = (ushort)((crc & 0xFF) << 8);
            crc = (ushort)(((crc & 0xFF00) >> 8) | x);
            return crc;
        }

        /// <summary>
        /// The two CRC bytes, in the order received, actually constitute the result of applying the CRC-16 algorithm to the data with the
        /// starting value for the linear feedback shift register set to 0 and to the CRC contents after the NCRC bytes. The result is then 
        /// complemented and resequenced so that it may be transmitted serially. Bit number 15 (the Most Significant Bit (MSB) in a hardware 
        /// implementation of the CRC) is transmitted first.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="index">The offset in the message to start the calculation of the crc at</param>
        /// <param name="count">The number of bytes from the message to use to calculate the crc.</param>
        /// <returns></returns>
        public static ushort crc(byte[] message, int index, int count)
        {
            // Same algorithm over message[index] to message[index + count - 1]; index + count must
            // not exceed message.Length, or indexing throws. A count of zero or less returns
            // 0xFFFF.
            ushort crc = 0;

            for (int i = index; i < index+count; i++)
            {
                ushort low_index = (ushort)((byte)255 & message[i]);
                ushort high_index = (ushort)(crc ^ low_index);
                crc = (ushort)((crc >> 8) ^ table[high_index & 255]);
            }

            // Complement and byte swap as in the whole-array overload; both must stay identical so
            // that their results match.
            crc ^= 0xFFFF;
            ushort x = (ushort)((crc & 0xFF) << 8);
            crc = (ushort)(((crc & 0xFF00) >> 8) | x);
            return crc;
        }

        #region Private Variables

        /// <summary>
        /// DNP3 CRC look up table, this is used as a fast way to calculate the CRC.
        /// </summary>
        private static ushort[] table =
         {
               0,13918,27836,23266,55672,61222,46532,33690,65417,51671,37685,42347,9969,
               4271,19021,31763,45675,33845,57047,59529,27411,23885,1967,12785,19938,31676,
               8542,5888,38042,41668,63526,52856,10671,8177,17683,29517,61655,50825,40043,
               43573,54822,57464,47770,36036,3934,14592,25570,21948,39876,44442,63352,49446,
               17084,29922,11776,6238,25677,21011,2289,16047,48437,35691,53641,59351,21342,
               25856,16354,2492,35366,48248,59034,53444,44247,39561,49259,63029,30127,17393,
               6419,12109,57653,55147,36233,48087,14413,3603,21745,25263,7868,10466,29184,
               17502,51140,61850,43896,40230,31473,19631,5709,8211,41865,38359,53045,63851,
               34168,45862,59844,57242,23552,27230,12476,1762,51354,65220,42022,37496,4578,
               10172,32094,19200,14099,333,23471,28145,61035,55349,33495,46217,42684,37090,
               51712,64606,32708,18842,4984,9510,22837,28523,13705,983,32845,46611,60657,
               55983,5335,8841,30827,20021,52655,64497,41235,38733,60254,56576,34786,45500,
               12838,1144,24218,26820,36627,47437,58287,54769,22123,24629,15063,3209,28826,
               18116,7206,10872,43490,40892,50526,62208,15736,2854,20932,26522,58368,53854,
               35004,48866,49905,62639,44621,38931,7049,11735,30517,16747,62946,50108,39262,
               44800,11418,6852,16422,30328,2667,15413,26327,20617,54035,58701,49071,35313,
               18313,29143,11061,7531,40689,43183,62029,50195,47104,36446,54460,58082,24952,
               22310,3524,15258,56397,59923,45297,34479,1333,13163,27017,24535,9156,5530,
               20344,31014,64188,52450,38400,41054,28198,22648,666,13508,46942,33024,56290,
               60860,37295,42993,64787,52045,18647,32393,9323,4661
         };

        #endregion
    }
}
