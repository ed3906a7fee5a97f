using System;
using System.Threading;
using System.IO.Ports;

namespace Protocols
{
    /// <summary>
    /// An abstraction of a serial port.
    /// </summary>
    public class SerialCommChannel : CommChannel
    {
        /// <summary>
        /// Bytes arriving close together are collected into one batch. The timer fires once the
        /// line has been quiet for char_timeout ms.
        /// </summary>
        private SerialPort port;
        private Timer timer;
        private uint char_timeout;
        private DateTime received_time;
        /// <summary>
        /// True from the first byte of a burst until TimeOut reads it. While true, received_time
        /// keeps the start of the burst.
        /// </summary>
        private bool buffering;

        /// <summary>
        /// Uses the first port the system reports, so at least one port must exist or the indexing
        /// throws. The default quiet period is 30 ms.
        /// </summary>
        public SerialCommChannel()
        {
            port = new SerialPort();
            port.PortName = SerialPort.GetPortNames()[0];
            timer = new Timer(TimeOut);
            char_timeout = 30;
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }
        /// <summary>
        /// Creates a serial port using the given port, and the other defaults.
        /// </summary>
        /// <param name="PortName">Name of the port to use.</param>
        public SerialCommChannel(String PortName)
        {
            port = new SerialPort(PortName);
            timer = new Timer(TimeOut);
            char_timeout = 30;
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }
        /// <summary>
        /// Creates a serial port with the given configuration options.
        /// </summary>
        /// <param name="portName">Name of the serial port.</param>
        /// <param name="baudRate">Baud rate for the port.</param>
        /// <param name="dataBits">Number of data bits for each character.</param>
        /// <param name="parity">Parity (none, even, odd, mark, space).</param>
        /// <param name="stopBits">Number of stop bits (one, one-half, two).</param>
        /// <param name="handshaking">Flow control method (none, RTS/CTS, etc.)</param>
        /// <param name="charTimeout">Time (in ms) to wait after each new character only buffering additional characters and accumulation and sending a batch (0 = no delay).</param>
        public SerialCommChannel(String portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake handshaking, uint charTimeout)
        {
            port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            port.Handshake = handshaking;
            timer = new Timer(TimeOut);
            char_timeout = charTimeout;
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }

        /// <summary>
        /// Gets and sets the port name.
        /// </summary>
        public string PortName
        {
            get { return port.PortName; }
            set { port.PortName = value; }
        }
        /// <summary>
        /// Gets and sets the baud rate.
        /// </summary>
        public int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }
        /// <summary>
        /// Gets and sets the number of data bits per character.
        /// </summary>
        public int DataBits
        {
            get { return port.DataBits; }
            set { port.DataBits = value; }
        }
        /// <summary>
        /// Gets and sets the parity.
        /// </summary>
        public Parity Parity
        {
            get { return port.Parity; }
            set { port.Parity = value; }
        }
        /// <summary>
        /// Gets and sets the number of stop bits.
        /// </summary>
        public StopBits StopBits {
            get { return port.StopBits; }
            set { port.StopBits = value; }
        }
        /// <summary>
        /// Gets and sets the handshaking mode.
        /// </summary>
        public Handshake Handshaking{
            get { return port.Handshake; }
            set { port.Handshake = value; }
        }
        /// <summary>
        /// Gets and sets the character timeout (in ms) (0 = no timeout).
        /// </summary>
        public uint CharTimeout {
            get { return char_timeout; }
            set { char_timeout = value; }
        }

        /// <summary>
        /// One-shot quiet-period handler. It reads everything buffered as one batch and ends the
        /// burst under the port lock, then hands the batch on. A port closed meanwhile is not read.
        /// </summary>
        private void TimeOut(object dummy) {
            timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            byte[] buffer;
            lock (port) {
                buffering = false;
                if (!port.IsOpen)
                    return;
                buffer = new byte[port.BytesToRead];
                port.Read(buffer, 0, buffer.Length);
            }
            base.raiseDataReceivedEvent(buffer);
        }

        /// <summary>
        /// Opens the serial port for communication.
        /// </summary>
        /// <returns>True on success.</returns>
        public override bool Connect() {
            // Errors from Open reach the caller; this never returns false.
            port.Open();
            return true;
        }

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        public override bool Disconnect() {
            lock (port) {
                try {
                    port.Close();
                }catch(Exception) {
                    return false;
                }
            }
            return true;
        }
        
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            // Stops any pending timeout, so every new byte restarts the quiet period.
            timer.Change(Timeout.Infinite, Timeout.Infinite);

            lock (port) {
                if (!buffering) {
                    received_time = DateTime.Now;
                    // Back-dates the stamp to when the waiting bytes began, allowing 10 bits per
                    // character: round(10000 / baud) ms per byte. At 9600 baud that is 1 ms per
                    // byte, so 8 waiting bytes shift it back 8 ms. At 1200 baud it is 8 ms per
                    // byte.
                    received_time = received_time.AddMilliseconds(-1.0 * port.BytesToRead * Math.Round(10000.0 / port.BaudRate));
                }
                
                if (char_timeout == 0) {
                    byte[] buffer = new byte[port.BytesToRead];
                    port.Read(buffer, 0, buffer.Length);
                    base.raiseDataReceivedEvent(buffer);
                } else if (char_timeout > 0) {
                    buffering = true;
                    timer.Change(char_timeout, System.Threading.Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Checks if the port is open or closed.
        /// </summary>
        public override bool IsActive{
            get { return port.IsOpen; }
        }

        /// <summary>
        /// Writes a sequence of values onto the serial port.
        /// </summary>
        /// <param name="buffer">An array of bytes to write.</param>
        /// <param name="offset">Offset for starting the write.</param>
        /// <param name="count">The maximum number of bytes to write.</param>
        /// <returns>True for success, false for failure.</returns>
        public override bool Put(byte[] buffer, int offset, int count) {
            lock (port) {
                try {
                    port.Write(buffer, offset, count);
                }
                catch (Exception)
                {
                    return false;
                }
                // Raised only after a successful write, and with only the written slice.
                base.raiseDataTransmittedEvent(buffer, offset, count);
            }
            return true;
        }
        /// <summary>
        /// Disposes the serial port by closing it.
        /// </summary>
        public void Dispose()
        {
            // Stops the quiet-period timer, then closes the port before releasing it.
            timer.Dispose();
            Disconnect();
            port.Dispose();
        }
    }
}
