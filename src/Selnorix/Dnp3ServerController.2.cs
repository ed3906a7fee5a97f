/*
 * Controller that ties one DNP3 server model on a communication channel to its tree node, its main
 * tab page, its properties panel and a delete menu. Either constructor builds the server, from
 * defaults or from a saved XML element, and then builds the views over that same server object. As
 * a result, the panels and the saved configuration all work from one set of binary and 16-bit
 * analog input maps. CreateXmlConfiguration writes the element that the XML constructor reads
 * back, and the delete handler tears down the server and its views.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Selnorix.Protocols;
using Selnorix.Protocols.DNP3;

namespace Selnorix
{
    class Dnp3ServerController:DeviceNode
    {
        private Dnp3Server server;
        private CommChannel channel;
        private DNP3ServerPropertiesPanel propertiesPanel;
        private Dnp3ServerMainPanel mainPanel;
        private TreeNode treeNode;
        private DevicePopUp popUp;

        /// <summary>
        /// Returns the server (model) associated to this node (controller)
        /// </summary>
        public Dnp3Server Server
        {
            get { return server; }
        }

        public override TableLayoutPanel PropertiesPanel
        {
            get { return propertiesPanel; }
        }

        public override TabPage MainPanel
        {
            get { return mainPanel; }
        }

        public Dnp3ServerController(CommChannel channel, TreeNode treeNode)
        {
            // Order is important.
            this.channel = channel;

            // The server is built after the channel field is set, because it takes this.channel.
            // The panels below take the server, so they must come after it.
            this.server = new Dnp3Server("DNP3 Server", 0, this.channel);

            this.treeNode = treeNode;
            // The node label starts as the server name. The properties panel receives the node and
            // the main panel, so it is built last.
            this.treeNode.Text = server.Name;
            this.mainPanel = new Dnp3ServerMainPanel(server);
            this.propertiesPanel = new DNP3ServerPropertiesPanel(server, this.treeNode, this.mainPanel);
            // Bind popup to the tree node
            popUp = new DevicePopUp();
            // Item 0 is bound to the handler that disposes this device and removes its node.
            popUp.Items[0].Click += new EventHandler(DNP3ServerController_Click);
            this.treeNode.ContextMenuStrip = popUp;
        }

        public Dnp3ServerController(CommChannel physicalChannel, TreeNode treeNode, XmlElement config)
        {
            // Order is important
            this.channel = physicalChannel;

            try
            {
                // A missing attribute reads as an empty string, and Convert throws on it. A value
                // above 65535, such as 70000, overflows. Either failure lands in the catch before
                // the server exists, so a default server is used.
                ushort addr = Convert.ToUInt16(config.GetAttribute("dnp3_address"));
                String name = config.GetAttribute("name");
                server = new Dnp3Server(name, addr, this.channel);

                // Maps are found by position, not by name: child 0 must be the binary input map
                // and child 1 the 16-bit analog map, which is the order CreateXmlConfiguration
                // writes them. A comment node in either place fails the cast.
                XmlElement bi_map = (XmlElement)config.ChildNodes[0];
                // The foreach casts every child to XmlElement, so a non-element child throws. The
                // count attribute written on save is not consulted.
                foreach (XmlElement element in bi_map.ChildNodes)
                {
                    uint id = Convert.ToUInt32(element.GetAttribute("id"));
                    String descriptor = element.GetAttribute("descriptor");
                    int state = Convert.ToInt32(element.GetAttribute("state"));
                    EventClasses cos_event_class = (EventClasses)Enum.Parse(typeof(EventClasses), element.GetAttribute("cos_event_class"));
                    BinaryInput input = new BinaryInput(id, descriptor, state, cos_event_class);

                    this.server.BinaryInputsMap.Add(input);
                }

                XmlElement ai16_map = (XmlElement)config.ChildNodes[1];
                foreach (XmlElement element in ai16_map.ChildNodes)
                {
                    uint id = Convert.ToUInt32(element.GetAttribute("id"));
                    String descriptor = element.GetAttribute("descriptor");
                    ushort value16 = Convert.ToUInt16(element.GetAttribute("value"));
                    EventClasses cos_event_class = (EventClasses)Enum.Parse(typeof(EventClasses), element.GetAttribute("cos_event_class"));
                    AnalogInput16 ai = new AnalogInput16(id, descriptor, value16, cos_event_class);
                    this.server.AnalogInputs16Map.Add(ai);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops loading at that point. A server that was already created
                // keeps the inputs added before the failure. A default server is made only if
                // parsing failed before the server existed.
                MessageBox.Show("XML file format is invalid: " + ex.Message);
                if (server == null)
                    server = new Dnp3Server("DNP3 Server", 0, this.channel);
            }

            this.treeNode = treeNode;
            this.treeNode.Text = server.Name;
            this.mainPanel = new Dnp3ServerMainPanel(server);
            this.propertiesPanel = new DNP3ServerPropertiesPanel(server, this.treeNode, this.mainPanel);
            // Bind popup to the tree node
            popUp = new DevicePopUp();
            popUp.Items[0].Click += new EventHandler(DNP3ServerController_Click);
            this.treeNode.ContextMenuStrip = popUp;            
        }

        void DNP3ServerController_Click(object sender, EventArgs e)
        {
            // Disposes the views before the server they display, then detaches the node from the
            // tree.
            propertiesPanel.Dispose();
            mainPanel.Dispose();
            server.Dispose();
            treeNode.Remove();
        }

        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            // Produces the element the XML constructor reads: the name and dnp3_address
            // attributes, then the binary map and the analog map as its first two children.
            XmlElement config = xmlDocument.CreateElement("dnp3_server");
            XmlAttribute att_name = xmlDocument.CreateAttribute("name");
            XmlAttribute att_addr = xmlDocument.CreateAttribute("dnp3_address");

            att_name.Value = Server.Name;
            att_addr.Value = Server.Addr.ToString();
            config.Attributes.Append(att_name);
            config.Attributes.Append(att_addr);

            XmlElement bi_map = xmlDocument.CreateElement("binary_input_map");
            XmlAttribute att_bi_count = xmlDocument.CreateAttribute("count");
            att_bi_count.Value = server.BinaryInputsMap.Count.ToString();
            bi_map.Attributes.Append(att_bi_count);
            // Each input becomes one element with id, descriptor, state and cos_event_class. The
            // loader reads attributes by name and ignores the element name.
            foreach (BinaryInput bin in server.BinaryInputsMap)
            {
                XmlElement bin_xmlel = xmlDocument.CreateElement("bin");
                XmlAttribute att_id = xmlDocument.CreateAttribute("id");
                att_id.Value = bin.ID.ToString();
                bin_xmlel.Attributes.Append(att_id);
                XmlAttribute att_descriptor = xmlDocument.CreateAttribute("descriptor");
                att_descriptor.Value = bin.Descriptor;
                bin_xmlel.Attributes.Append(att_descriptor);
                XmlAttribute att_state = xmlDocument.CreateAttribute("state");
                att_state.Value = bin.State.ToString();
                bin_xmlel.Attributes.Append(att_state);
                XmlAttribute att_cos_event_class = xmlDocument.CreateAttribute("cos_event_class");
                att_cos_event_class.Value = bin.COS_EventClass.ToString();
                bin_xmlel.Attributes.Append(att_cos_event_class);
                bi_map.AppendChild(bin_xmlel);
            }
            config.AppendChild(bi_map);

            XmlElement ai16_map = xmlDocument.CreateElement("analog_input_16_map");
            XmlAttribute att_ai16_count = xmlDocument.CreateAttribute("count");
            att_ai16_count.Value = server.AnalogInputs16Map.Count.ToString();
            ai16_map.Attributes.Append(att_ai16_count);
            foreach (AnalogInput16 ain in server.AnalogInputs16Map)
            {
                XmlElement ain_xmlel = xmlDocument.CreateElement("ain");
                XmlAttribute att_id = xmlDocument.CreateAttribute("id");
                att_id.Value = ain.ID.ToString();
                ain_xmlel.Attributes.Append(att_id);
                XmlAttribute att_descriptor = xmlDocument.CreateAttribute("descriptor");
                att_descriptor.Value = ain.Descriptor;
                ain_xmlel.Attributes.Append(att_descriptor);
                XmlAttribute att_value = xmlDocument.CreateAttribute("value");
                // The value is written as decimal text, which Convert.ToUInt16 parses back on
                // load.
                att_value.Value = ain.Value.ToString();
                ain_xmlel.Attributes.Append(att_value);
                XmlAttribute att_cos_event_class = xmlDocument.CreateAttribute("cos_event_class");
                att_cos_event_class.Value = ain.COS_EventClass.ToString();
                ain_xmlel.Attributes.Append(att_cos_event_class);
                ai16_map.AppendChild(ain_xmlel);
            }
            // Appended after the binary map so that it is child 1, the position the loader
            // expects.
            config.AppendChild(ai16_map);

            return config;
        }
    }
}
