using System;
using System.Collections.Generic;
using Protocols;

namespace Selnorix.Tests
{
    /// <summary>
    /// Test double of a TCP/IP channel: bytes handed to Receive reach the subscribers as from the
    /// line, and what the protocol code puts on the line is kept in Sent.
    /// </summary>
    class RecordingChannel : TCPIPCommChannel
    {
        public List<byte[]> Sent = new List<byte[]>();

        public override bool Put(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            Sent.Add(data);
            return true;
        }

        public void Receive(params byte[] data)
        {
            raiseDataReceivedEvent(data);
        }
    }
}
