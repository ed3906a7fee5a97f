using System;
using System.Collections.Generic;
using Protocols.DNP3;

namespace Selnorix.Tests
{
    /// <summary>
    /// Builds the link frames a DNP3 master sends and takes the user data out of the frames it
    /// gets back: CRCs after the header and after each block of 16 user data bytes.
    /// </summary>
    static class Dnp3Master
    {
        public const byte ResetLink = 0xC0, TestLink = 0xD2, UnconfirmedUserData = 0xC4, Ack = 0x00, Response = 0x44;

        public static byte[] Frame(byte control, ushort destination, ushort source, params byte[] userData)
        {
            List<byte> frame = new List<byte> { 0x05, 0x64, (byte)(userData.Length + 5), control,
                (byte)destination, (byte)(destination >> 8), (byte)source, (byte)(source >> 8) };
            AddCrc(frame, 0, 8);
            for (int i = 0; i < userData.Length; i += 16)
            {
                int start = frame.Count, count = Math.Min(16, userData.Length - i);
                frame.AddRange(new ArraySegment<byte>(userData, i, count));
                AddCrc(frame, start, count);
            }
            return frame.ToArray();
        }

        static void AddCrc(List<byte> frame, int start, int count)
        {
            ushort crc = CrcCalculator.crc(frame.ToArray(), start, count);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
        }

        /// <summary>A request of one segment: transport header, then the application message.</summary>
        public static byte[] Request(ushort destination, params byte[] application)
        {
            byte[] segment = new byte[application.Length + 1];
            segment[0] = 0xC0; // FIN, FIR, sequence 0
            application.CopyTo(segment, 1);
            return Frame(UnconfirmedUserData, destination, 3, segment);
        }

        public static byte[] UserData(byte[] frame)
        {
            List<byte> data = new List<byte>();
            for (int i = 10; i < frame.Length; i += 18)
                for (int k = i; k < Math.Min(i + 16, frame.Length - 2); k++)
                    data.Add(frame[k]);
            return data.ToArray();
        }
    }
}
