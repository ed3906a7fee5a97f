using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace Selnorix
{
    /// <summary>
    /// This class handles the UI related to the TCP/IP socket.
    /// </summary>
    class TcpIpCommChannelController : SelnorixNode, IComponent
    {
        Protocols.TCPIPCommChannel channel;
        TcpIpChannelPropertiesPanel propertiesPanel;
        TabPage mainPanel;
        TabControl innerTabControl;

        TreeNode myTreeNode;
        TcpIpCommChannelNodePopUpMenu popUpMenu;

        #region IComponent Members

        /// <summary>
        /// Raised first in Dispose, before the channel and controls are released.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Raises the Disposed event and releases the channel 
        /// and the controls of this component.
        /// </summary>
        public void Dispose()
        {
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);

            // Dispose disconnects the channel and frees the panels and menu. It does not null
            // them, so a second call disconnects and disposes again.
            if (channel != null) {
                channel.Disconnect();
                DisposeMainPanel();
                propertiesPanel.Dispose();
                popUpMenu.Dispose();
            }
        }

        /// <summary>
        /// This component has no site; any site that is set is ignored.
        /// </summary>
        public System.ComponentModel.ISite Site
        {
            get
            {
                return null;
            }
            set
            {  }
        }

        #endregion

        /// <summary>
        /// This method overrides the MainPanel of the SelnorixNode.
        /// </summary>
        public override TabPage MainPanel
        {
            get
            {
                return mainPanel;
            }
        }

        /// <summary>
        /// This method overrides the PropertiesPanel of the SelnorixNode.
        /// </summary>
        public override TableLayoutPanel PropertiesPanel
        {
            get
            {
                return propertiesPanel;
            }
        }

        /// <summary>
        /// This property returns the TCP socket.
        /// </summary>
        public Protocols.TCPIPCommChannel Channel
        {
            get
            {
                return channel;
            }
        }
        
        /// <summary>
        /// This constructor is used when creating a new node.
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="components"></param>
        /// <param name="displayOptions"></param>
        public TcpIpCommChannelController(
            TreeNode treeNode, IContainer components, DisplayOptions displayOptions) 
        {
            // The channel must exist before InitializeComponents, because the line monitor tab and
            // the menu handlers capture it.
            channel = new Protocols.TCPIPCommChannel();

            InitializeComponents(treeNode, components, displayOptions);

            // The properties panel is built last, so it reads the final port value.
            propertiesPanel = new TcpIpChannelPropertiesPanel(channel, treeNode);
        }

        /// <summary>
        /// This constructor is used when restoring the configuration 
        /// of this device from an XML file.
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="components"></param>
        /// <param name="xmlConfig"></param>
        /// <param name="displayOptions"></param>
        public TcpIpCommChannelController(
                TreeNode treeNode, IContainer components, 
                XmlElement xmlConfig, DisplayOptions displayOptions) {
            channel = new Protocols.TCPIPCommChannel();

            InitializeComponents(treeNode, components, displayOptions);

            try {
                // A missing or non-numeric "tcp_port" attribute falls back to port 20000.
                channel.ListeningPort = int.Parse(xmlConfig.GetAttribute("tcp_port"));
            } catch (Exception) {
                channel.ListeningPort = 20000;
            }

            // "modbus_tcp_server" and "dnp3_server" children are restored; any other element name is
            // skipped. The foreach cast assumes every child node is an XmlElement, so a comment or text
            // node in the config would throw.
            foreach (XmlElement device in xmlConfig.ChildNodes) {
                switch (device.Name) {
                    case "modbus_tcp_server":
                        AddModbusTcpServer(device);
                        break;
                    case "dnp3_server":
                        AddDnp3Server(device);
                        break;
                }
            }

            // This runs after the port is restored, so the text box shows the loaded port rather
            // than the default.
            propertiesPanel = new TcpIpChannelPropertiesPanel(channel, treeNode);
        }

        void InitializeComponents(TreeNode treeNode, 
            IContainer components, DisplayOptions displayOptions) {
            myTreeNode = treeNode;

            // Begin Set up TabPage
            mainPanel = new TabPage("TCP/IP Channel");
            // Begin set up tab control
            innerTabControl = new TabControl();
            innerTabControl.Dock = DockStyle.Fill;

            LineMonitorTab line = new LineMonitorTab(channel, displayOptions);
            innerTabControl.Controls.Add(line);
            // End set up tab control
            mainPanel.Controls.Add(innerTabControl);
            // End set up TabPage

            // Begin set up treeNode right-click menu
            // Add Modbus/TCP Slave - 0
            // Add DNP3 Server - 1
            // Remove - 2
            popUpMenu = new TcpIpCommChannelNodePopUpMenu();
            // The handler indexes must match the menu order: 0 adds a Modbus/TCP slave, 1 adds a
            // DNP3 server, 2 removes the channel.
            popUpMenu.Items[0].Click += new EventHandler(AddModbusTcpServer);
            popUpMenu.Items[1].Click += new EventHandler(AddDnp3Server_Click);
            popUpMenu.Items[2].Click += new EventHandler(RemoveChannel_Click);

            myTreeNode.ContextMenuStrip = popUpMenu;
            // End set up treeNode right-click menu

            components.Add(this);
        }

        void AddModbusTcpServer(object sender, EventArgs e) {
            TreeNode newNode = new TreeNode("Modbus/TCP Slave");
            newNode.Name = "modbus_tcp_server";
            newNode.ImageIndex = 9;
            newNode.SelectedImageIndex = 9;
            // The controller is stored in Tag, and its MainPanel becomes an extra tab next to the
            // line monitor. Image 9 is the device icon.
            newNode.Tag = new ModbusTcpServerController(channel, newNode);

            myTreeNode.Nodes.Add(newNode);
            innerTabControl.Controls.Add(((SelnorixNode)newNode.Tag).MainPanel);

            myTreeNode.ExpandAll();
        }

        void AddModbusTcpServer(XmlElement xmlConfig) {
            TreeNode newNode = new TreeNode("Modbus/TCP Slave");
            newNode.Name = "modbus_tcp_server";
            newNode.ImageIndex = 9;
            newNode.SelectedImageIndex = 9;
            // Same as the menu version, but the slave is restored from its XML element.
            newNode.Tag = new ModbusTcpServerController(channel, newNode, xmlConfig);

            myTreeNode.Nodes.Add(newNode);
            innerTabControl.Controls.Add(((SelnorixNode)newNode.Tag).MainPanel);

            myTreeNode.ExpandAll();
        }

        void AddDnp3Server_Click(object sender, EventArgs e) {
            AddDnp3Server(null);
        }

        /// <summary>
        /// With an XML element, the server is restored from it.
        /// </summary>
        void AddDnp3Server(XmlElement xmlConfig) {
            TreeNode newNode = new TreeNode("DNP3 Server");
            newNode.Name = "dnp3_server";
            newNode.ImageIndex = 9;
            newNode.SelectedImageIndex = 9;
            newNode.Tag = xmlConfig == null ? new DNP3ServerController(channel, newNode) : new DNP3ServerController(channel, newNode, xmlConfig);

            myTreeNode.Nodes.Add(newNode);
            innerTabControl.Controls.Add(((SelnorixNode)newNode.Tag).MainPanel);

            myTreeNode.ExpandAll();
        }

        /// <summary>
        /// Dispose runs before the node leaves the tree, so the channel is disconnected first.
        /// </summary>
        void RemoveChannel_Click(object sender, EventArgs e) {
            Dispose();
            myTreeNode.Remove();
        }

        /// <summary>
        /// This method overrides the CreateXmlConfiguration of the SelnorixNode.
        /// This method is called when saving configuration to a file.
        /// The device usually creates an XmlElement that will contain all 
        /// required information and passes it to the parent node.  The 
        /// parent node appends its own information to that XmlElement and 
        /// passes it to its parent.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            // The socket type, address and port are written as attributes; the constructor that
            // restores from XML reads back only "tcp_port" and the child devices.
            XmlElement element = xmlDocument.CreateElement("tcp_ip_channel");
            XmlAttribute socketType = xmlDocument.CreateAttribute("socket_type");
            socketType.Value = channel.Type.ToString();

            XmlAttribute serverIpAddress = xmlDocument.CreateAttribute("server_ip_addr");
            serverIpAddress.Value = channel.LocalIpAddress;

            XmlAttribute tcpPort = xmlDocument.CreateAttribute("tcp_port");
            tcpPort.Value = channel.ListeningPort.ToString();

            element.Attributes.Append(socketType);
            element.Attributes.Append(serverIpAddress);
            element.Attributes.Append(tcpPort);

            return element;
        }
    }
}
