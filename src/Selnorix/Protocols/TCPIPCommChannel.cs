namespace Selnorix.Protocols
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Canal de comunicação baseada em um socket TCP/IP.
    /// </summary>
    public class TCPIPCommChannel : CommChannel
    {
        /// <summary>
        /// Possíveis estados da conexão.
        /// </summary>
        public enum ConnectionStatus
        {
            /// <summary>
            /// Conexão inativa (socket fechado).
            /// </summary>
            Inactive,

            /// <summary>
            /// Escutando.
            /// </summary>
            Listening,

            /// <summary>
            /// Conectando.
            /// </summary>
            Connecting,

            /// <summary>
            /// Conectado.
            /// </summary>
            Connected
        }

        /// <summary>
        /// Possíveis protocolos para este canal de comunicação.
        /// </summary>
        public enum TcpIpCommChannelTypes
        {
            /// <summary>
            /// Utiliza o protocol como cliente.
            /// </summary>
            ClientSocket,

            /// <summary>
            /// Usa o protocolo como servidor.
            /// </summary>
            ServerSocket
        }

        public delegate void ConnectionStatusChangedEventHandler(object sender, ConnectionStatus currentStatus);

        public event ConnectionStatusChangedEventHandler ConnectionStatusChangedEvent;

        /// <summary>
        /// Updates the stored status before notifying, so handlers reading Status see the new
        /// value; handlers run on the calling thread, which may be the listening thread.
        /// </summary>
        private void raiseConnectionStatusChangedEvent(ConnectionStatus status)
        {
            this.status = status;
            if (ConnectionStatusChangedEvent != null)
                ConnectionStatusChangedEvent(this, status);
        }

        /// <summary>
        /// Tipo atual da conexão TCP/IP.
        /// </summary>
        private TcpIpCommChannelTypes type;

        /// <summary>
        /// Tipo atual da conexão TCP/IP.
        /// </summary>
        public TcpIpCommChannelTypes Type { get { return type; } set { type = value; } }

        /// <summary>
        /// TCP Listener utilizado quando o protocolo for operar como servidor.
        /// </summary>
        private TcpListener listener;

        /// <summary>
        /// TCP Client usado para transmitir os dados.
        /// </summary>
        private TcpClient client;

        /// <summary>
        /// Fluxo de dados do TCP Client.
        /// </summary>
        private NetworkStream stream;

        /// <summary>
        /// Endereço IP local (array - usado apenas para serviços de nome por causa do IPv6, senão seria apenas um).
        /// </summary>
        private IPAddress[] localIpAddresses;

        /// <summary>
        /// Endereço IP local (array - usado apenas para serviços de nome por causa do IPv6, senão seria apenas um).
        /// </summary>
        public IPAddress[] LocalIpAddresses { get { return localIpAddresses; } }

        /// <summary>
        /// Endereço local (onde o protocolo escutará).
        /// </summary>
        private IPAddress serverAddr;

        /// <summary>
        /// Endereço local (onde o protocolo escutará).
        /// </summary>
        public IPAddress ServerIpAddress { get { return serverAddr; } set { serverAddr = value; } }

        /// <summary>
        /// Endereço remoto (devices que conectaram).
        /// </summary>
        private IPAddress remoteIpAddr;

        /// <summary>
        /// Endereço remoto (devices que conectaram).
        /// </summary>
        public string RemoteIpAddress { get { return client.Client.RemoteEndPoint.ToString(); }
                                        // The setter only has an effect for client sockets, and
                                        // text that is not a valid address is ignored, leaving the
                                        // previous value.
                                        set { if (type == TcpIpCommChannelTypes.ClientSocket) try { remoteIpAddr = IPAddress.Parse(value); } catch (Exception) { } } }

        /// <summary>
        /// Porta TCP de escuta.
        /// </summary>
        private int listeningPort;

        /// <summary>
        /// Porta TCP de escuta.
        /// </summary>
        public int ListeningPort { get { return listeningPort; } set { listeningPort = value; } }

        /// <summary>
        /// Estado atual da conexão.
        /// </summary>
        private ConnectionStatus status;

        /// <summary>
        /// Estado atual da conexão.
        /// </summary>
        public ConnectionStatus Status { get { return status; } }

        /// <summary>
        /// Thread de fundo para processar as conexões de entrada caso o protocolo seja servidor.
        /// </summary>
        private Thread listeningThread;

        /// <summary>
        /// Construtor.
        /// Cria um novo objeto de canal de comunicação com base no protocolo TCP/IP.
        /// </summary>
        public TCPIPCommChannel()
        {
            // Guarda o endereço IP para caso seja necessário operar como servidor
            localIpAddresses = Dns.GetHostAddresses(Dns.GetHostName());

            // Inicia o socket TCP/IP
            status = ConnectionStatus.Inactive;
            // New channels default to server mode on port 20000, matching the fallback used when
            // the XML port is invalid.
            type = TcpIpCommChannelTypes.ServerSocket;
            listeningPort = 20000;
        }

        /// <summary>
        /// Implementação da classe abstrata do canal de comunicação.
        /// Abre o socket TCP/IP.
        /// </summary>
        /// <returns>Booleano indicando se a conexão foi bem sucedida ou não.</returns>
        public override bool Connect()
        {
            // Only server mode is handled; in client mode nothing is opened, yet true is still
            // returned.
            switch (type)
            {
                case TcpIpCommChannelTypes.ServerSocket:
                    listener = new TcpListener(serverAddr, listeningPort);
                    // A backlog of 1 because the listening thread serves one client at a time.
                    listener.Start(1);
                    // The status must be Listening before the thread starts, or its loop condition
                    // would be false and it would exit at once.
                    raiseConnectionStatusChangedEvent(ConnectionStatus.Listening);

                    // Inicia a thread que verificará novas conexões de entrada
                    listeningThread = new Thread(listeningThreadMain);
                    listeningThread.Start();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Implementação da classe abstrata do canal de comunicação.
        /// Fecha o socket TCP/IP.
        /// </summary>
        /// <returns>Booleano indicando se a desconexão foi bem sucedida ou não.</returns>
        public override bool Disconnect()
        {
            // Makes repeated calls harmless, for example Dispose after an earlier disconnect.
            if (status == ConnectionStatus.Inactive) return true;

            switch (type)
            {
                case TcpIpCommChannelTypes.ServerSocket:
                    switch (status)
                    {
                        case ConnectionStatus.Listening: // Apenas a thread main cria o objeto listener
                            // Stopping the listener makes the blocked AcceptTcpClient throw, which
                            // ends the listening thread.
                            listener.Stop();
                            break;

                        case ConnectionStatus.Connected: // Apenas a thread que recebe os dados cria o objeto client
                            // Closing the client ends the blocking Read with an exception; the
                            // thread then sets Listening and calls Accept on the stopped listener,
                            // which throws and sets Inactive.
                            client.Close();
                            listener.Stop();
                            stream.Dispose();
                            break;

                    }
                    break;
            }

            // Sets Inactive even if the listening thread has not yet exited, so the thread's own
            // status writes may follow this one.
            raiseConnectionStatusChangedEvent(ConnectionStatus.Inactive);
            return true;
        }

        public override bool IsActive { get { return status != ConnectionStatus.Inactive; } }

        /// <summary>
        /// Implementação da classe abstrata do canal de comunicação.
        /// Envia os dados através do socket TCP/IP.
        /// </summary>
        /// <param name="buffer">Buffer com os dados.</param>
        /// <param name="offset">Informação armazenda no buffer.</param>
        /// <param name="count">Tamanho da informação.</param>
        /// <returns>Booleano indicando se a escrita foi terminada com sucesso ou não.</returns>
        public override bool Put(byte[] buffer, int offset, int count)
        {
            // Null until a client has connected in server mode, so sending before that fails
            // without throwing.
            if (stream == null) return false;

            try
            {
                stream.Write(buffer, offset, count);
            }
            catch (Exception)
            {
                return false;
            }
            // Only raised after a successful write, so the monitor never shows bytes that did not
            // go out.
            raiseDataTransmittedEvent(buffer, offset, count, DateTime.Now);
            return true;
        }

        /// <summary>
        /// Método invocado na inicialização da thread que opera como servidor a espera de conexões de entrada.
        /// </summary>
        private void listeningThreadMain()
        {
            byte[] bytes = new byte[512];

            try
            {
                // Serves clients one after another: after a client disconnects the loop waits for
                // the next one while the status is still Listening.
                while (status == ConnectionStatus.Listening)
                {
                    client = listener.AcceptTcpClient();
                    // Status changes to Connected before the stream is assigned, so a Put from
                    // another thread in this short gap still sees no stream and returns false.
                    raiseConnectionStatusChangedEvent(ConnectionStatus.Connected);
                    stream = client.GetStream();
                    int i = 0;
                    try
                    {
                        // Read returns 0 when the peer closes the connection in an orderly way,
                        // which ends this client's session.
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            // The same 512-byte buffer is reused for every read, so handlers must
                            // copy the data before returning if they need it later.
                            raiseDataReceivedEvent(bytes, 0, i, DateTime.Now);
                        }
                    }
                    catch (IOException) { } // Desconexão forçada
                    catch (ObjectDisposedException) { } // Desconexão forçada
                    // The finished client and its stream are closed, and going back to Listening
                    // lets the outer loop accept another client.
                    client.Close();
                    raiseConnectionStatusChangedEvent(ConnectionStatus.Listening);
                }
            }
            catch (InvalidOperationException) { raiseConnectionStatusChangedEvent(ConnectionStatus.Inactive); } // Socket.Accept()
            catch (SocketException) { raiseConnectionStatusChangedEvent(ConnectionStatus.Inactive); } // Socket.Accept()
        }

        /// <summary>
        /// Implementação da classe abstrata do canal de comunicação.
        /// Destrói os dados da conexão TCP/IP.
        /// </summary>
        public override void Dispose()
        {
            // Apenas desconecta. O Windows Form irá descartar o objeto em Dispose()
            Disconnect();
        }
    }
}
