namespace Selnorix.GUI.CommChannels
{
    using Selnorix.Protocols;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Classe usada para controlar as conexões TCP/IP.
    /// </summary>
    class TcpIpConnectionController : ChannelNode
    {
        /// <summary>
        /// Canal de comunicação a ser controlado.
        /// </summary>
        private TCPIPCommChannel channel;

        /// <summary>
        /// Painel usado para exibir as opções do Canal de Comunicação.
        /// </summary>
        private TcpIpChannelPropertiesPanel propertiesPanel;

        /// <summary>
        /// Janela para visualizar o tráfego do Canal de Comunicação.
        /// </summary>
        private LineMonitor lineMonitor;

        /// <summary>
        /// Referência para o nó pai.
        /// </summary>
        private TreeNode myTreeNode;

        /// <summary>
        /// Menu usado para controlar o canal de conexão.
        /// </summary>
        private TcpIpCommChannelNodePopUpMenu popUpMenu;

        /// <summary>
        /// Desconecta o canal e libera os componentes deste controlador.
        /// </summary>
        public override void Dispose()
        {
            // The channel is created in both constructors, so a non-null channel means the other
            // components were built too; repeated calls disconnect an already inactive channel,
            // which returns at once.
            if (channel != null)
            {
                // Disconnecting first stops the listener, which ends the listening thread's
                // blocking accept, before the monitor window it reports to is disposed.
                channel.Disconnect();
                lineMonitor.Dispose();
                propertiesPanel.Dispose();
                popUpMenu.Dispose();
            }
        }

        public override Form Window { get { return lineMonitor; } }

        public override TableLayoutPanel PropertiesPanel { get { return propertiesPanel; } }

        /// <summary>
        /// Canal de Comunicação usado por este controlador.
        /// </summary>
        public Selnorix.Protocols.TCPIPCommChannel Channel { get { return channel; } }

        /// <summary>
        /// Construtor.
        /// Cria um novo objeto de controle de conexão TCP/IP.
        /// </summary>
        /// <param name="treeNode">Nó que representa esta conexão.</param>
        /// <param name="components">Componentes auxiliares.</param>
        public TcpIpConnectionController(TreeNode treeNode, System.ComponentModel.IContainer components)
        {
            // Inicia a conexão TCP/IP
            channel = new TCPIPCommChannel();
            // Must run before the properties panel is built, because it creates the line monitor
            // that the panel receives.
            InitializeComponents(treeNode);
            propertiesPanel = new TcpIpChannelPropertiesPanel(channel, treeNode, lineMonitor);
            // Only the interactive constructor shows the monitor; a channel restored from XML
            // keeps its window hidden.
            lineMonitor.Show();
        }

        /// <summary>
        /// Construtor.
        /// Configura um novo objeto de controle de conexão TCP/IP usando um XmlElement.
        /// </summary>
        /// <param name="treeNode">Nó que representa esta conexão.</param>
        /// <param name="components">Componentes auxiliares.</param>
        public TcpIpConnectionController(TreeNode treeNode, System.ComponentModel.IContainer components, XmlElement xmlConfig)
        {
            // Cria a conexão TCP/IP
            channel = new TCPIPCommChannel();
            // Child servers are added below and attach to this node, so the tree node and channel
            // must be set up first.
            InitializeComponents(treeNode);

            // Configura a porta de escuta
            try
            {
                // A missing or non-numeric attribute makes int.Parse throw, and the port falls
                // back to 20000, the same default the channel constructor sets.
                channel.ListeningPort = int.Parse(xmlConfig.GetAttribute("tcp_port"));
            }
            catch (Exception)
            {
                channel.ListeningPort = 20000;
            }
            // The socket type and server address written by CreateXmlConfiguration; a missing or
            // invalid one keeps the channel's default.
            try { channel.Type = (TCPIPCommChannel.TcpIpCommChannelTypes)Enum.Parse(typeof(TCPIPCommChannel.TcpIpCommChannelTypes), xmlConfig.GetAttribute("socket_type")); }
            catch (Exception) { }
            try { channel.ServerIpAddress = IPAddress.Parse(xmlConfig.GetAttribute("server_ip_addr")); }
            catch (Exception) { }

            // Adiciona os servidores existentes
            foreach (XmlElement xmlServer in xmlConfig.ChildNodes)
            {
                switch (xmlServer.Name)
                {
                    case "modbus_server":
                        AddModbusServer(xmlServer);
                        break;

                    case "dnp3_server":
                        AddDnp3Server(xmlServer);
                        break;

                    // Unrecognised children, such as the saved log element, are skipped without
                    // error.
                    default: // "log"
                        break;
                }
            }

            // Built after the servers and port are restored so the panel starts from the loaded
            // configuration.
            propertiesPanel = new TcpIpChannelPropertiesPanel(channel, treeNode, lineMonitor);

        }

        /// <summary>
        /// Inicializa os componentes adicionais da conexão.
        /// </summary>
        /// <param name="treeNode">Nó que representa a conexão.</param>
        private void InitializeComponents(TreeNode treeNode)
        {
            myTreeNode = treeNode;
            lineMonitor = new LineMonitor("TCP/IP Connection Line Monitor (Inactive)", channel);
            popUpMenu = new TcpIpCommChannelNodePopUpMenu();
            // The menu item order is fixed: 0 adds Modbus, 1 adds DNP3, 2 removes the channel.
            popUpMenu.Items[0].Click += new EventHandler(AddModbusServer);
            popUpMenu.Items[1].Click += new EventHandler(AddDnp3Server);
            popUpMenu.Items[2].Click += new EventHandler(RemoveChannel_Click);
            myTreeNode.ContextMenuStrip = popUpMenu;
        }

        /// <summary>
        /// Adiciona um novo servidor Modbus à conexão.
        /// </summary>
        /// <param name="sender">Remetente.</param>
        /// <param name="e">Argumento passado junto com o evento.</param>
        private void AddModbusServer(object sender, System.EventArgs e)
        {
            TreeNode node = new TreeNode("Modbus/TCP Slave");
            node.Name = "modbus_server";
            node.ImageIndex = 9;
            node.SelectedImageIndex = 9;
            // The controller is kept in Tag so the tree can reach it later from the node.
            node.Tag = new Selnorix.GUI.Servers.ModbusServerController(channel, node, Selnorix.Protocols.MODBUS.ModbusMode.TCP);
            myTreeNode.Nodes.Add(node);
            myTreeNode.ExpandAll();
            // Selecting the new node makes its properties show at once; the XML overloads skip
            // this so loading does not move the selection.
            myTreeNode.TreeView.SelectedNode = node;
        }

        /// <summary>
        /// Adiciona um novo servidor Modbus à conexão.
        /// </summary>
        /// <param name="xmlConfig">Configuração do servidor Modbus no formato XML.</param>
        private void AddModbusServer(XmlElement xmlConfig)
        {
            // No text is given here; the server controller is handed the node and the XML and may
            // set its label.
            TreeNode node = new TreeNode();

            node.Name = "modbus_server";
            node.ImageIndex = 9;
            node.SelectedImageIndex = 9;
            node.Tag = new Selnorix.GUI.Servers.ModbusServerController(channel, node, xmlConfig);

            myTreeNode.Nodes.Add(node);
            myTreeNode.ExpandAll();
        }

        /// <summary>
        /// Adiciona um novo servidor DNP3 à conexão.
        /// </summary>
        /// <param name="sender">Remetente.</param>
        /// <param name="e">Argumento passado junto com o evento.</param>
        private void AddDnp3Server(object sender, System.EventArgs e)
        {
            TreeNode node = new TreeNode("DNP3 Server");
            node.Name = "dnp3_server";
            node.ImageIndex = 9;
            node.SelectedImageIndex = 9;
            node.Tag = new Dnp3ServerController(channel, node);
            myTreeNode.Nodes.Add(node);
            myTreeNode.ExpandAll();
            myTreeNode.TreeView.SelectedNode = node;
        }

        /// <summary>
        /// Adiciona um novo servidor DNP3 à conexão.
        /// </summary>
        /// <param name="xmlConfig">Configuração do servidor DNP3 em formato XML.</param>
        private void AddDnp3Server(XmlElement xmlConfig)
        {
            TreeNode node = new TreeNode();

            node.Name = "dnp3_server";
            node.ImageIndex = 9;
            node.SelectedImageIndex = 9;
            node.Tag = new Dnp3ServerController(channel, node, xmlConfig);

            myTreeNode.Nodes.Add(node);
            myTreeNode.ExpandAll();
        }

        /// <summary>
        /// Remove esta conexão.
        /// </summary>
        /// <param name="sender">Remetente.</param>
        /// <param name="e">Argumento passado junto com o evento.</param>
        private void RemoveChannel_Click(object sender, System.EventArgs e)
        {
            // Disposal disconnects the socket before the node leaves the tree, so no live channel
            // is left without a node.
            this.Dispose();
            myTreeNode.Remove();
        }

        /// <summary>
        /// Sobrecarga do método para criar uma configuração XML para este controlador.
        /// </summary>
        /// <param name="xmlDocument">Documento usado para criar os elementos.</param>
        /// <returns>Retorna um elemento representando este controlador.</returns>
        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            // Only the socket type, server address and port are written; the XML constructor reads
            // them back with the server child elements.
            XmlElement xmlChannel = xmlDocument.CreateElement("tcp_ip_channel");
            XmlAttribute xmlType = xmlDocument.CreateAttribute("socket_type");
            xmlType.Value = channel.Type.ToString();
            XmlAttribute xmlServerIpAddress = xmlDocument.CreateAttribute("server_ip_addr");
            // Empty while ServerIpAddress was never set, because the channel constructor leaves it
            // null.
            xmlServerIpAddress.Value = channel.ServerIpAddress == null ? "" : channel.ServerIpAddress.ToString();
            XmlAttribute xmlListeningPort = xmlDocument.CreateAttribute("tcp_port");
            xmlListeningPort.Value = channel.ListeningPort.ToString();
            xmlChannel.Attributes.Append(xmlType);
            xmlChannel.Attributes.Append(xmlServerIpAddress);
            xmlChannel.Attributes.Append(xmlListeningPort);
            return xmlChannel;
        }
    }
}
