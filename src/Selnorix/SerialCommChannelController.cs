/*
 * Ties one serial channel to its node in the configuration tree. Each constructor builds the
 * channel, a main tab with a line monitor, a properties panel and the node's context menu; menu
 * item 0 adds a DNP3 server under the channel and item 1 removes the channel. The XML constructor
 * reads the channel settings from attributes by position, then restores each dnp3_server child.
 * CreateXmlConfiguration writes those attributes in the same order, so the two must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Protocols.DNP3;
using Protocols;
using System.Xml;

namespace Selnorix
{
    class SerialCommChannelController : SelnorixNode, IComponent
    {
        public event System.EventHandler Disposed;
        /// <summary>
        /// Always null; a value that is set is dropped.
        /// </summary>
        public ISite Site
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Raises Disposed before the teardown, so handlers still see a live channel and panels.
        /// </summary>
        public void Dispose()
        {
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
            // Channel is always set: the XML constructor falls back to a default channel when it
            // fails to parse.
            if (null != channel)
            {
                channel.Disconnect();
                DisposeMainPanel();
                propertiesPanel.Dispose();

                popUpMenu.Dispose();
            }
        }
        public string PortName
        {
            get { return channel.PortName; }
        }

        public override TabPage MainPanel
        {
            get { return mainPanel; }
        }
        public override TableLayoutPanel PropertiesPanel
        {
            get { return propertiesPanel; }
        }
        public Protocols.SerialCommChannel Channel
        {
            get { return channel; }
        }

        SerialChannelPropertiesPanel propertiesPanel;
        TabPage mainPanel;
        TabControl mainPanel_innerTabControl;

        LineMonitorTab lineMonitorTab;

        SerialCommChannel channel;

        CommChannelNodePopUpMenu popUpMenu;
        private TreeNode myTreeNode;
        /// <summary>
        /// Builds a channel with the serial defaults.
        /// </summary>
        public SerialCommChannelController(TreeNode treeNode, DisplayOptions displayOptions)
        {
            myTreeNode = treeNode;
            channel = new Protocols.SerialCommChannel();
            mainPanel = new TabPage(channel.PortName);
            mainPanel_innerTabControl = new TabControl();
            mainPanel_innerTabControl.Dock = DockStyle.Fill;
            lineMonitorTab = new LineMonitorTab(channel, displayOptions);
            mainPanel_innerTabControl.Controls.Add(lineMonitorTab);
            mainPanel.Controls.Add(mainPanel_innerTabControl);

            propertiesPanel = new SerialChannelPropertiesPanel(channel, myTreeNode);

            popUpMenu = new CommChannelNodePopUpMenu();
            popUpMenu.Items[0].Click += new System.EventHandler(this.AddDnp3Server_Click);
            popUpMenu.Items[1].Click += new System.EventHandler(this.RemoveChannel_Click);
            treeNode.ContextMenuStrip = popUpMenu;
        }
        /// <summary>
        /// Attributes are read by index, not by name: 0 port, 1 baud rate, 2 data bits, 3 parity, 4
        /// stop bits, 5 handshake, 6 char timeout. Enum values are parsed from their names, for
        /// example "None" for Parity.None. A parse failure or a missing attribute falls back to a
        /// default channel, but child servers are still restored.
        /// </summary>
        public SerialCommChannelController(TreeNode treeNode, System.Xml.XmlElement xmlConfig, DisplayOptions displayOptions)
        {
            myTreeNode = treeNode;
            try
            {
                channel = new Protocols.SerialCommChannel(
                    xmlConfig.Attributes[0].Value,
                    Int32.Parse(xmlConfig.Attributes[1].Value),
                    Int32.Parse(xmlConfig.Attributes[2].Value),
                    (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), xmlConfig.Attributes[3].Value),
                    (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), xmlConfig.Attributes[4].Value),
                    (System.IO.Ports.Handshake)Enum.Parse(typeof(System.IO.Ports.Handshake), xmlConfig.Attributes[5].Value),
                    UInt32.Parse(xmlConfig.Attributes[6].Value));
            }
            catch (Exception)
            {
                MessageBox.Show("XML format for one \"Serial Channel (COM) Adaptor\" is invalid");
                // The channel then gets the defaults a new one has.
                channel = new Protocols.SerialCommChannel();
            }
            mainPanel = new TabPage(channel.PortName);
            mainPanel_innerTabControl = new TabControl();
            mainPanel_innerTabControl.Dock = DockStyle.Fill;
            lineMonitorTab = new LineMonitorTab(channel, displayOptions);
            mainPanel_innerTabControl.Controls.Add(lineMonitorTab);
            mainPanel.Controls.Add(mainPanel_innerTabControl);

            propertiesPanel = new SerialChannelPropertiesPanel(channel, myTreeNode);

            popUpMenu = new CommChannelNodePopUpMenu();
            popUpMenu.Items[0].Click += new System.EventHandler(this.AddDnp3Server_Click);
            popUpMenu.Items[1].Click += new System.EventHandler(this.RemoveChannel_Click);
            treeNode.ContextMenuStrip = popUpMenu;

            // Runs after the menu and inner tab control exist, because AddDnp3Server adds to both
            // the node and mainPanel_innerTabControl.
            foreach (XmlElement device in xmlConfig.ChildNodes)
            {
                if (device.Name == "dnp3_server")
                    AddDnp3Server(device);
            }
        }


        /// <summary>
        /// Takes the node off the tree, then releases the channel and its UI through Dispose.
        /// </summary>
        void RemoveChannel_Click(object sender, EventArgs e)
        {
            myTreeNode.Remove();
            Dispose();
        }
        // MENU for SerialCommChannelNode
        void AddDnp3Server_Click(object sender, EventArgs e)
        {
            AddDnp3Server(null);
        }

        /// <summary>
        /// With an XML element, the server is restored from it.
        /// </summary>
        void AddDnp3Server(XmlElement xmlConfig)
        {
            // Create DNP3 Server
            TreeNode dnp3 = new TreeNode("DNP3 Server");
            dnp3.Name = "dnp3_server";
            // Image 9 of the tree's image list, used both normally and when selected.
            dnp3.ImageIndex = 9;
            dnp3.SelectedImageIndex = 9;
            // The controller sits in the node's Tag. Code that casts Tag to SelnorixNode relies on
            // this.
            dnp3.Tag = xmlConfig == null ? new DNP3ServerController(channel, dnp3) : new DNP3ServerController(channel, dnp3, xmlConfig);
            this.myTreeNode.Nodes.Add(dnp3);
            // The server's main panel becomes a tab next to the line monitor.
            this.mainPanel_innerTabControl.Controls.Add(((SelnorixNode)dnp3.Tag).MainPanel);

            myTreeNode.ExpandAll(); // Expand channel node
        }

        /// <summary>
        /// Enum settings are written with ToString, which gives names such as None that Enum.Parse
        /// reads back in the XML constructor.
        /// </summary>
        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            XmlElement xmlElem = xmlDocument.CreateElement("serial_channel");
            XmlAttribute xmlPort = xmlDocument.CreateAttribute("port");
            XmlAttribute xmlBaudRate = xmlDocument.CreateAttribute("baudrate");
            XmlAttribute xmlDataBits = xmlDocument.CreateAttribute("databits");
            XmlAttribute xmlParity = xmlDocument.CreateAttribute("parity");
            XmlAttribute xmlStopBits = xmlDocument.CreateAttribute("stopbits");
            XmlAttribute xmlHandshaking = xmlDocument.CreateAttribute("handshaking");
            XmlAttribute xmlCharTimeout = xmlDocument.CreateAttribute("char_timeout");

            xmlPort.Value = channel.PortName;
            xmlBaudRate.Value = channel.BaudRate.ToString();
            xmlDataBits.Value = channel.DataBits.ToString();
            xmlParity.Value = channel.Parity.ToString();
            xmlStopBits.Value = channel.StopBits.ToString();
            xmlHandshaking.Value = channel.Handshaking.ToString();
            xmlCharTimeout.Value = channel.CharTimeout.ToString();

            // The append order fixes the attribute indexes the XML constructor reads: port must
            // come first and char_timeout seventh.
            xmlElem.Attributes.Append(xmlPort);
            xmlElem.Attributes.Append(xmlBaudRate);
            xmlElem.Attributes.Append(xmlDataBits);
            xmlElem.Attributes.Append(xmlParity);
            xmlElem.Attributes.Append(xmlStopBits);
            xmlElem.Attributes.Append(xmlHandshaking);
            xmlElem.Attributes.Append(xmlCharTimeout);

            return xmlElem;
        }
    }
}
