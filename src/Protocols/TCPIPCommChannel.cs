/*
 * Carries channel bytes over TCP. In ServerSocket mode, the default, Connect opens a listener on
 * ListeningPort and starts a background thread. That thread accepts one client at a time, reads
 * its stream into a 512-byte buffer and raises the data received event for each read, then goes
 * back to listening when the client goes away. Put writes to the current client's stream. Every
 * status change goes through raiseConnectionStatusChangedEvent, which stores the status and
 * notifies subscribers. In ClientSocket mode, Connect and Disconnect do no socket work.
 */
using System;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Net;
using System.IO.Ports;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Protocols
{
    public class TCPIPCommChannel : CommChannel
    {
        public enum ConnectionStatus
        {
            Inactive,
            Listening,
            Connecting,
            Connected
        }
        public delegate void ConnectionStatusChangedEventHandler(object sender, ConnectionStatus currentStatus);
        public event ConnectionStatusChangedEventHandler ConnectionStatusChangedEvent;
        /// <summary>
        /// The status is stored before subscribers run, so a handler that reads Status sees the new
        /// value. The event fires on whichever thread changed the status, which is often the
        /// listening thread.
        /// </summary>
        private void raiseConnectionStatusChangedEvent(ConnectionStatus status)
        {
            this.status = status;
            if (ConnectionStatusChangedEvent != null)
                ConnectionStatusChangedEvent(this, status);
        }

        public enum TcpIpCommChannelTypes
        {
            ClientSocket,
            ServerSocket
        };
        public TcpIpCommChannelTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        public string LocalIpAddress
        {
            get { return localIpAddr.ToString(); }
        }
        public string RemoteIpAddress
        {
            // Null until an address is parsed in client mode.
            get { return remoteIpAddr == null ? null : remoteIpAddr.ToString(); }
            // Takes effect only in ClientSocket mode; a string that does not parse is ignored and
            // the previous address stays.
            set
            {
                if (type == TcpIpCommChannelTypes.ClientSocket)
                {
                    try
                    {
                        remoteIpAddr = IPAddress.Parse(value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Read by Connect when the listener is created, so a change applies from the next Connect.
        /// </summary>
        public int ListeningPort
        {
            get { return listeningPort; }
            set { listeningPort = value; }
        }
        public ConnectionStatus Status
        {
            get { return status; }
        }


        private TcpIpCommChannelTypes type;
        private TcpListener listener;
        private SocketPermission permission;
        private TcpClient client;
        private NetworkStream stream;
        private IPAddress localIpAddr;
        private IPAddress remoteIpAddr;
        int listeningPort;
        private ConnectionStatus status;
        /// <summary>
        /// Runs listeningThreadMain, which reads and writes client, stream and status, fields that
        /// calls from other threads also use.
        /// </summary>
        Thread listeningThread;

        public TCPIPCommChannel()
        {
            // Ask for permission to access TCP sockets
            permission = new SocketPermission(PermissionState.Unrestricted);

            // Initialization
            localIpAddr = Dns.GetHostAddresses(Dns.GetHostName())[0]; // First Local IP address
            status = ConnectionStatus.Inactive;
            type = TcpIpCommChannelTypes.ServerSocket;
            // The port DNP3 over TCP commonly uses; ListeningPort can change it before Connect.
            listeningPort = 20000;

            permission.Demand();
        }
        /// <summary>
        /// Returns false after showing a message box when the listener cannot start, for example
        /// when the port is already in use.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                switch (type)
                {
                    case TcpIpCommChannelTypes.ServerSocket:
                        // Listens on every IPv4 address of the host, the first one the host name
                        // resolves to (shown as LocalIpAddress) among them.
                        listener = new TcpListener(IPAddress.Any, listeningPort);
                        listener.Start(1); // Start listening with a backlog of one
                        raiseConnectionStatusChangedEvent(ConnectionStatus.Listening);
                        // The thread loops while status is Listening, which was set just above;
                        // started before that, it would end at once.
                        listeningThread = new Thread(new ThreadStart(listeningThreadMain));
                        listeningThread.IsBackground = true; // It does not keep the program alive.
                        listeningThread.Start();
                        break;
                    case TcpIpCommChannelTypes.ClientSocket:
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("TcpCommCHannel Exception: " + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Releases whatever the server side holds in its current status, then reports Inactive.
        /// Stopping the listener makes a pending AcceptTcpClient throw, which the listening
        /// thread's outer catch also turns into Inactive.
        /// </summary>
        public override bool Disconnect()
        {
            if (status == ConnectionStatus.Inactive)
                return true;

            switch (type)
            {
                case TcpIpCommChannelTypes.ServerSocket:
                    switch (status)
                    {
                        case ConnectionStatus.Listening:
                            listener.Stop();
                            break;
                        case ConnectionStatus.Connected:
                            client.Close();
                            listener.Stop();
                            stream.Dispose();
                            break;
                    }
                    break;
                case TcpIpCommChannelTypes.ClientSocket:
                    break;
            }

            raiseConnectionStatusChangedEvent(ConnectionStatus.Inactive);

            return true;
        }
        public override bool Put(byte[] buffer, int offset, int count)
        {
            // No client has connected yet, so nothing is sent.
            if (stream == null)
                return false;
            try { stream.Write(buffer, offset, count); }
            catch (Exception) { return false; }

            // Raised only after a successful write, so monitors see only bytes that were written.
            raiseDataTransmittedEvent(buffer, offset, count);

            return true;
        }
        public override bool IsActive
        {
            get
            {
                // Listening counts as active even with no client connected.
                return !(status == ConnectionStatus.Inactive);
            }
        }

        // State handling

        private void listeningThreadMain()
        {
            // The same buffer is refilled by every read, for every client.
            byte[] buffer = new byte[512]; // Allocate receiving buffer

            try
            {
                while (status == ConnectionStatus.Listening) // While still listening for a client connection request
                {
                    // Block and wait for a connection request
                    client = listener.AcceptTcpClient();
                    raiseConnectionStatusChangedEvent(ConnectionStatus.Connected);

                    // Try to obtain the network stream
                    stream = client.GetStream();

                    int length = 0;

                    // Block and wait for incoming data
                    try
                    {
                        // Read returns 0 when the client closes its end, which ends the loop just
                        // as an error does.
                        while ((length = stream.Read(buffer, 0, 512)) != 0)
                            raiseDataReceivedEvent(buffer, 0, length);
                    }

                    // If the client suffers an error it's probably disconnected. Go back to listening.
                    catch (Exception) { }

                    // Going back to Listening keeps the outer loop alive for the next master. The
                    // old client and its stream are closed first.
                    client.Close();
                    raiseConnectionStatusChangedEvent(ConnectionStatus.Listening);
                }
            }
            catch (Exception)
            {
                // Reached when the listener fails, as it does after Stop; the thread then ends.
                raiseConnectionStatusChangedEvent(ConnectionStatus.Inactive);
            }
        }
    }
}
