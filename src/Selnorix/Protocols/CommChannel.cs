using System;

namespace Selnorix.Protocols {
    /// <summary>
    /// An abstract class for communication channels.
    /// </summary>
    public abstract class CommChannel {

        /// <summary>
        /// Fires when data has been received on the channel.
        /// </summary>
        public event DataReceivedEventHandler DataReceivedEvent;

        /// <summary>
        /// Fires when data has been transmitted on the channel.
        /// </summary>
        public event DataTransmittedEventHandler DataTransmittedEvent;

        /// <summary>
        /// Checks if a connection has been appropriately made.
        /// </summary>
        public abstract bool IsActive { get; }
        /// <summary>
        /// Connects the device to the communication channel.
        /// </summary>
        /// <returns>True for success, false for failure.</returns>
        public abstract bool Connect();
        /// <summary>
        /// Disconnects the device from the communication channel.
        /// </summary>
        /// <returns>True for success, false for failure.</returns>
        public abstract bool Disconnect();

        /// <summary>
        /// Disposes, and releases the unmanaged resources, of the object.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Writes a byte array with a given length onto the communication channel.
        /// </summary>
        /// <param name="buffer">Bytes to write.</param>
        /// <param name="offset">Offset of the first byte to write.</param>
        /// <param name="count">The number of bytes to be written.</param>
        /// <returns>True for success, false for failure.</returns>
        public abstract bool Put(byte[] buffer, int offset, int count);

        /// <summary>
        /// Raises a DataReceivedEvent with the given data and received time.
        /// </summary>
        /// <param name="data">Array of received data.</param>
        /// <param name="received_time">Received time.</param>
        protected virtual void raiseDataReceivedEvent(byte[] data, DateTime received_time) {
            // The event is null when no handler is subscribed, and invoking it then would throw.
            if (DataReceivedEvent != null)
                DataReceivedEvent(this, data, received_time);
        }

        /// <summary>
        /// Raises a DataReceivedEvent with the given data and received time.
        /// </summary>
        /// <param name="data">Array of received data.</param>
        /// <param name="offset">Offset of the first byte to read.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <param name="received_time">Received time.</param>
        protected virtual void raiseDataReceivedEvent(byte[] data, int offset, int count, DateTime received_time) {
            // Hands handlers a new array holding just the slice. For example, offset 2 and count 3
            // give data[2], data[3], data[4] at indexes 0 to 2. Nothing is copied when nobody is
            // subscribed.
            if (DataReceivedEvent != null)
            {
                byte[] newData = new byte[count];
                for (int i = 0; i < count; i++)
                    newData[i] = data[i + offset];
                DataReceivedEvent(this, newData, received_time);
            }
        }

        /// <summary>
        /// Raises a DataTransmittedEvent with the given data and transmitted time.
        /// </summary>
        /// <param name="data">Array of sent data.</param>
        /// <param name="transmitted_time">Transmitted time.</param>
        protected virtual void raiseDataTransmittedEvent(byte[] data, DateTime transmitted_time) {
            if (DataTransmittedEvent != null)
                DataTransmittedEvent(this, data, transmitted_time);
        }
        /// <summary>
        /// Raises a DataTransmittedEvent with the given data and transmitted time.
        /// </summary>
        /// <param name="data">Array of sent data.</param>
        /// <param name="offset">Offset of the first byte to write.</param>
        /// <param name="count">Number of bytes to write.</param>
        /// <param name="transmitted_time">Transmitted time.</param>
        protected virtual void raiseDataTransmittedEvent(byte[] data, int offset, int count, DateTime transmitted_time)
        {
            // Same slice copy as for received data: handlers see only the bytes written, starting
            // at index 0.
            if (DataTransmittedEvent != null)
            {
                byte[] newData = new byte[count];
                for (int i = 0; i < count; i++)
                    newData[i] = data[i + offset];
                DataTransmittedEvent(this, newData, transmitted_time);
            }
        }

        /// <summary>
        /// Delegate for a DataReceivedEvent.
        /// </summary>
        public delegate void DataReceivedEventHandler(object sender, byte[] data, DateTime received_time);
        /// <summary>
        /// Delegate for a DataTransmittedEvent.
        /// </summary>
        public delegate void DataTransmittedEventHandler(object sender, byte[] data, DateTime transmitted_time);
    }
}
