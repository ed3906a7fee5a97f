/*
 * Controller for one serial communication channel node in the tree. It owns the channel, its line
 * monitor window, its properties panel and its context menu, and it creates child tree nodes for
 * Modbus and DNP3 servers that share the channel. Devices are added either from the menu with
 * default settings or from child elements of a saved serial_channel element.
 * CreateXmlConfiguration writes the channel settings as attributes in the exact positions the XML
 * constructor reads them. Removing the channel detaches its node before disposing what it owns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using Selnorix.GUI.Servers;
using Selnorix.Protocols.MODBUS;
using Selnorix.Protocols;
using Selnorix.Protocols.DNP3;
using System.Xml;


namespace Selnorix.GUI.CommChannels
{
    class SerialConnectionController : ChannelNode
    {
        
        private SerialCommChannel channel;


        private SerialConnectionPropertiesPanel propertiesPanel;
        private LineMonitor lineMonitor;
        private CommChannelNodePopUpMenu popUpMenu;
        private TreeNode treeNode;

        public override void Dispose()
        {
            // Both constructors set the channel before the other members, so a null channel means
            // nothing else was created. The channel is disconnected before the monitor watching it
            // is disposed.
            if (channel != null)
            {
                channel.Disconnect();
                lineMonitor.Dispose();
                propertiesPanel.Dispose();
                popUpMenu.Dispose();               
            }
        }

        public String PortName
        {
            get { return channel.PortName; }
        }

        /// <summary>
        /// Returns the Line Monitor related to this connection.
        /// </summary>
        public override Form Window
        {
            get { return lineMonitor; }
        }

        /// <summary>
        /// Returns the TableLayoutPanel to be embedded in the PropertiesWindow
        /// </summary>
        public override TableLayoutPanel PropertiesPanel
        {
            get { return propertiesPanel; }
        }


        public SerialCommChannel Channel
        {
            get { return channel; }
        }

        public SerialConnectionController(TreeNode treeNode)
        {
            // Order is important.
            this.treeNode = treeNode;

            // The channel must exist before the line monitor and the properties panel, which both
            // take it. The panel also takes the monitor, so it comes after the monitor too.
            channel = new SerialCommChannel();
            lineMonitor = new LineMonitor("Line Monitor", channel);

            propertiesPanel = new SerialConnectionPropertiesPanel(channel, this.treeNode, lineMonitor);
            popUpMenu = new CommChannelNodePopUpMenu();
            // Menu item positions fix their meaning: item 0 adds a Modbus server, item 1 adds a
            // DNP3 server, and item 2 removes the channel.
            popUpMenu.Items[0].Click += new EventHandler(AddModbusServer);
            popUpMenu.Items[1].Click += new EventHandler(AddDnp3Server);
            popUpMenu.Items[2].Click += new EventHandler(RemoveChannel_Click);
            this.treeNode.ContextMenuStrip = popUpMenu;
            // Only a channel made from the menu opens its monitor at once; the XML constructor
            // leaves the monitor unshown.
            lineMonitor.Show();
        }

        public SerialConnectionController(TreeNode treeNode, XmlElement xmlConfig)
        {
            this.treeNode = treeNode;
            
            try
            {
                // Attributes are read by position, not by name, in the order
                // CreateXmlConfiguration appends them: port, baud rate, data bits, parity, stop
                // bits, handshake, character timeout. Enum values are parsed from their names,
                // e.g. "None" for Parity.None and "One" for StopBits.One.
                channel = new SerialCommChannel(xmlConfig.Attributes[0].Value,                // port name
                                                Int32.Parse(xmlConfig.Attributes[1].Value),    // baurdrate
                                                Int32.Parse(xmlConfig.Attributes[2].Value),    // data bits
                                                (Parity)Enum.Parse(typeof(Parity), xmlConfig.Attributes[3].Value), // parity
                                                (StopBits)Enum.Parse(typeof(StopBits), xmlConfig.Attributes[4].Value), // stop bits
                                                (Handshake)Enum.Parse(typeof(Handshake), xmlConfig.Attributes[5].Value), // handshake
                                                UInt32.Parse(xmlConfig.Attributes[6].Value));  // character time out
            }                                                                                
            catch (Exception)
            {
                // Any parse failure, such as a missing attribute or an unknown enum name, abandons
                // the saved settings. The channel is then created with the parameterless
                // constructor, and loading continues with the devices.
                MessageBox.Show("XML format for one \"Serial Channel (COM) Adaptor\" is invalid");
                if (channel == null)
                    channel = new SerialCommChannel();
            }                                                

            // The monitor title includes the port name, e.g. "COM1 Line Monitor".
            lineMonitor = new LineMonitor(channel.PortName + " Line Monitor", channel);
            propertiesPanel = new SerialConnectionPropertiesPanel(channel, this.treeNode, lineMonitor);
            popUpMenu = new CommChannelNodePopUpMenu();
            popUpMenu.Items[0].Click += new EventHandler(AddModbusServer);
            popUpMenu.Items[1].Click += new EventHandler(AddDnp3Server);
            popUpMenu.Items[2].Click += new EventHandler(RemoveChannel_Click);
            this.treeNode.ContextMenuStrip = popUpMenu;

            // add TreeNodes of devices: serial modbus and dnp3 servers
            foreach (XmlNode dev in xmlConfig.ChildNodes)
            {
                // Only these two element names are loaded; any other child, a comment among them,
                // is ignored.
                switch (dev.Name)
                {
                    // Each device element is handed whole to the device's controller; the DNP3 one
                    // reads dnp3_address, name and the two maps.
                    case "modbus_server":
                        AddModbusServer((XmlElement)dev);
                        break;
                    case "dnp3_server":
                        AddDnp3Server((XmlElement)dev);
                        break;
                }
            }


        }

        private void AddModbusServer(object sender, EventArgs e)
        {
            // hard coded values of ModbusServer with a controller
            TreeNode mbsServerTreeNode = new TreeNode("Modbus/RTU Slave");
            mbsServerTreeNode.Name = "modbus_server";
            mbsServerTreeNode.ImageIndex = 9;
            mbsServerTreeNode.SelectedImageIndex = 9;
            // Servers made from the menu start in RTU mode. The new node is selected afterwards,
            // which needs this node to be in a TreeView, as it is whenever its menu is clicked.
            mbsServerTreeNode.Tag = new ModbusServerController(channel, mbsServerTreeNode, ModbusMode.RTU);
            treeNode.Nodes.Add(mbsServerTreeNode);
            treeNode.ExpandAll();
            treeNode.TreeView.SelectedNode = mbsServerTreeNode;
        }
        private void AddModbusServer(XmlElement xmlConfig)
        {
            // hard coded values of ModbusServer with a controller
            TreeNode mbsServerTreeNode = new TreeNode();
            mbsServerTreeNode.Name = "modbus_server";
            mbsServerTreeNode.ImageIndex = 9;
            mbsServerTreeNode.SelectedImageIndex = 9;
            mbsServerTreeNode.Tag = new ModbusServerController(channel, mbsServerTreeNode, xmlConfig);
            treeNode.Nodes.Add(mbsServerTreeNode);
            treeNode.ExpandAll();
        }

        private void RemoveChannel_Click(object sender, EventArgs e)
        {
            // Detaches the node, then disconnects the channel and disposes the monitor, the panel
            // and the menu.
            treeNode.Remove();
            Dispose();
        }


        private void AddDnp3Server(object sender, EventArgs e)
        {
            // hard coded values of Dnp3Server with a controller
            TreeNode dnp3ServerTreeNode = new TreeNode("DNP3 Server");
            dnp3ServerTreeNode.Name = "dnp3_server";
            dnp3ServerTreeNode.ImageIndex = 9;
            dnp3ServerTreeNode.SelectedImageIndex = 9;
            // The DNP3 controller sets the node text from the server name, overwriting the label
            // given here.
            dnp3ServerTreeNode.Tag = new Dnp3ServerController(channel, dnp3ServerTreeNode);
            treeNode.Nodes.Add(dnp3ServerTreeNode);
            treeNode.ExpandAll();
            treeNode.TreeView.SelectedNode = dnp3ServerTreeNode;
        }

        private void AddDnp3Server(XmlElement xmlConfig)
        {
            // hard coded values of Dnp3Server with a controller
            TreeNode dnp3ServerTreeNode = new TreeNode("DNP3 Server");
            dnp3ServerTreeNode.Name = "dnp3_server";
            dnp3ServerTreeNode.ImageIndex = 9;
            dnp3ServerTreeNode.SelectedImageIndex = 9;
            // Here the label is replaced by the saved name read from the element.
            dnp3ServerTreeNode.Tag = new Dnp3ServerController(channel, dnp3ServerTreeNode, xmlConfig);
            treeNode.Nodes.Add(dnp3ServerTreeNode);
            treeNode.ExpandAll();
        }

        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            // The element carries only the channel settings. Parity, StopBits and Handshake are
            // written by enum name, which Enum.Parse reads back.
            XmlElement mbsSerialChannelTree = xmlDocument.CreateElement("serial_channel");
            XmlAttribute attPort = xmlDocument.CreateAttribute("port");
            XmlAttribute attBaud = xmlDocument.CreateAttribute("baudrate");
            XmlAttribute attDataBits = xmlDocument.CreateAttribute("databits");
            XmlAttribute attParity = xmlDocument.CreateAttribute("parity");
            XmlAttribute attStopBits = xmlDocument.CreateAttribute("stopbits");
            XmlAttribute attHandShake = xmlDocument.CreateAttribute("handshaking");
            XmlAttribute attCharTimeout = xmlDocument.CreateAttribute("char_timeout");
            
            attPort.Value = channel.PortName;
            attBaud.Value = channel.BaudRate.ToString();
            attDataBits.Value = channel.DataBits.ToString();
            attParity.Value = channel.Parity.ToString();
            attStopBits.Value = channel.StopBits.ToString();
            attHandShake.Value = channel.Handshaking.ToString();
            attCharTimeout.Value = channel.CharTimeout.ToString();

            // Append order is the load order: the XML constructor reads Attributes[0] to [6], so
            // reordering these lines would feed, for example, the baud rate text to the data bits
            // parse.
            mbsSerialChannelTree.Attributes.Append(attPort);
            mbsSerialChannelTree.Attributes.Append(attBaud);
            mbsSerialChannelTree.Attributes.Append(attDataBits);
            mbsSerialChannelTree.Attributes.Append(attParity);
            mbsSerialChannelTree.Attributes.Append(attStopBits);
            mbsSerialChannelTree.Attributes.Append(attHandShake);
            mbsSerialChannelTree.Attributes.Append(attCharTimeout);

            return mbsSerialChannelTree;
        }

    }
}
