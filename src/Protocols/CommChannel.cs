/*
 * Abstract base for a byte-stream channel: subclasses implement Connect, Disconnect and Put, and
 * report traffic by calling the protected raise methods. Those methods pass the bytes to
 * DataReceivedEvent and DataTransmittedEvent subscribers. Each raise method does nothing when no
 * handler is attached. The offset/count overloads first copy the slice into a new array of exactly
 * count octets, so handlers get an array that does not share the channel's own buffer. For
 * example, data of length 10 with offset 2 and count 3 hands handlers a 3-octet array holding
 * data[2..4].
 */
using System;

namespace Protocols
{
    public abstract class CommChannel
    {
        public delegate void DataReceivedEventHandler(object sender, byte[] data);
        public delegate void DataTransmittedEventHandler(object sender, byte[] data);

        public abstract bool IsActive { get; }

        private event DataReceivedEventHandler dataReceived;
        public event DataReceivedEventHandler DataReceivedEvent
        {
            add
            {
                dataReceived = (DataReceivedEventHandler)System.Delegate.Combine(dataReceived, value);
            }
            remove
            {
                dataReceived = (DataReceivedEventHandler)System.Delegate.Remove(dataReceived, value);
            }
        }

        private event DataTransmittedEventHandler dataTransmitted;
        public event DataTransmittedEventHandler DataTransmittedEvent
        {
            add
            {
                dataTransmitted = (DataTransmittedEventHandler)System.Delegate.Combine(dataTransmitted, value);
            }
            remove
            {
                dataTransmitted = (DataTransmittedEventHandler)System.Delegate.Remove(dataTransmitted, value);
            }
        }

        protected virtual void raiseDataReceivedEvent(byte[] data)
        {
            if (dataReceived != null)
                dataReceived(this, data);
        }

        /// <summary>
        /// There is no bounds check: offset + count past the end of data throws
        /// IndexOutOfRangeException from the copy loop, and count 0 delivers an empty array.
        /// </summary>
        protected virtual void raiseDataReceivedEvent(byte[] data, int offset, int count)
        {
            if (dataReceived != null)
            {
                byte[] tmp = new byte[count];
                for (int i = 0; i < count; i++)
                    tmp[i] = data[i + offset];
                dataReceived(this, tmp);
            }
        }

        protected virtual void raiseDataTransmittedEvent(byte[] data)
        {
            if (dataTransmitted != null)
                dataTransmitted(this, data);
        }

        protected virtual void raiseDataTransmittedEvent(byte[] data, int offset, int count)
        {
            if (dataTransmitted != null)
            {
                byte[] tmp = new byte[count];
                for (int i = 0; i < count; i++)
                    tmp[i] = data[i + offset];
                dataTransmitted(this, tmp);
            }
        }

        public abstract bool Connect();
        public abstract bool Disconnect();
        public abstract bool Put(byte[] buffer, int offset, int count);
    }
}
