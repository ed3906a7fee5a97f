/*
 * Builds the tree-node controller for a simulated DNP3 server on a communication channel, either
 * fresh or from a saved XML element, and writes that element back out. The loading constructor
 * reads binary inputs first, creates the server with them, then adds 16-bit analog inputs, so
 * saving must keep the same child order and attribute order. Both constructors create the main
 * panel before the properties panel, which is given that panel along with the server and tree
 * node.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Resources;
using Protocols;
using Protocols.DNP3;

namespace Selnorix
{
    class DNP3ServerController : SelnorixNode
    {
        private Server server;
        private CommChannel channel;
        private DNP3ServerPropertiesPanel propertiesPanel;
        private DNP3ServerMainPanel mainPanel;
        
        public Server Server { get { return server; } }
        public override TableLayoutPanel PropertiesPanel { get { return propertiesPanel; } }
        public override TabPage MainPanel { get { return mainPanel; } }
        
        /// <summary>
        /// Used for a new node: the server is named after the tree node's text, and no binary input
        /// list is handed to it.
        /// </summary>
        public DNP3ServerController(CommChannel physicalChannel, TreeNode treeNode)
        {
            this.channel = physicalChannel;

            server = new Server(0, channel);
            server.Name = treeNode.Text;

            mainPanel       = new DNP3ServerMainPanel(server);
            propertiesPanel = new DNP3ServerPropertiesPanel(server, treeNode, mainPanel);
        }

        /// <summary>
        /// Each input element is read by attribute position, not by name, so those positions must
        /// match the order in which CreateXmlConfiguration appends them.
        /// </summary>
        public DNP3ServerController(CommChannel physicalChannel, TreeNode treeNode, XmlElement config)
        {
            this.channel = physicalChannel;

            BindingList<BinaryInput> binaryInputsMap = new BindingList<BinaryInput>();
            foreach (XmlElement element in config.ChildNodes[0].ChildNodes)   // ChildNodes[0] is binary_input_map XML element
            {
                try
                {
                    // The state attribute becomes a bool by comparing it with zero, so "1" gives
                    // true and "0" gives false; event_class is parsed by enum member name,
                    // matching what ToString writes on save.
                    binaryInputsMap.Add
                    (
                        new BinaryInput
                        (
                            UInt32.Parse(element.Attributes[0].Value),      // id attribute
                            element.Attributes[1].Value,                    // descriptor attribute
                            Int32.Parse(element.Attributes[2].Value) != 0,  // state attribute, the int State
                            (EventClasses)Enum.Parse(typeof(EventClasses), element.Attributes[3].Value) // eventClass attribute
                        )
                    );
                }
                catch (Exception)
                { 
                    // A malformed element skips only that one input after the message and the loop
                    // goes on, so a bad file can show the box once per bad element.
                    MessageBox.Show("XML file format is invalid");
                }
            }
            // The server is created only after every binary input is gathered, because the list
            // goes to its constructor, while analog inputs are added afterwards through its map.
            server = new Server(0, channel, binaryInputsMap);
            server.Name = config.GetAttribute("name");
            // A missing, non-numeric or out-of-range address (above 65535) is ignored, leaving
            // whatever Addr the server was created with.
            try { server.Addr = UInt16.Parse(config.GetAttribute("dnp3_address")); }
            catch (Exception) { }

            // ChildNodes[1] is analog_input_16_map, read by position like the binary inputs: id,
            // descriptor, value, event_class.
            foreach (XmlElement element in config.ChildNodes[1].ChildNodes)
            {
                try
                {
                    // The value must fit UInt16 (0 to 65535); anything else throws, and the catch
                    // below skips the element.
                    AnalogInput16 analogInput = new AnalogInput16(UInt32.Parse(element.Attributes[0].Value), element.Attributes[1].Value, UInt16.Parse(element.Attributes[2].Value));
                    analogInput.EventClass = (EventClasses)Enum.Parse(typeof(EventClasses), element.Attributes[3].Value);
                    server.AnalogInputs16Map.Add(analogInput);
                }
                catch (Exception)
                {
                    MessageBox.Show("XML file format is invalid");
                }
            }

            // The loaded name overrides the tree node's text, so the tree, the tab title and the
            // server agree.
            treeNode.Text   = server.Name;
            mainPanel       = new DNP3ServerMainPanel(server);
            mainPanel.Text  = server.Name;
            propertiesPanel = new DNP3ServerPropertiesPanel(server, treeNode, mainPanel);
        }

        /// <summary>
        /// Loading relies on binary_input_map being appended before analog_input_16_map, since it
        /// reads them as the first and second child.
        /// </summary>
        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            XmlElement childElement = xmlDocument.CreateElement("dnp3_server");
            XmlAttribute name       = xmlDocument.CreateAttribute("name");
            XmlAttribute dnp3Addr   = xmlDocument.CreateAttribute("dnp3_address");

            name.Value      = Server.Name;
            dnp3Addr.Value  = Server.Addr.ToString();

            childElement.Attributes.Append(name);
            childElement.Attributes.Append(dnp3Addr);

            XmlElement binInMapElement = xmlDocument.CreateElement("binary_input_map");
            // Loading in this class walks the child elements and does not read count.
            XmlAttribute count         = xmlDocument.CreateAttribute("count");
            count.Value                = server.BinaryInputsMap.Count.ToString();
            binInMapElement.Attributes.Append(count);
            
            foreach (BinaryInput binIn in server.BinaryInputsMap)
            {
                XmlElement binIn_e = xmlDocument.CreateElement("bin");

                XmlAttribute id   = xmlDocument.CreateAttribute("id");
                id.Value          = binIn.ID.ToString();
                binIn_e.Attributes.Append(id);

                XmlAttribute descriptor = xmlDocument.CreateAttribute("descriptor");
                descriptor.Value        = binIn.Descriptor;
                binIn_e.Attributes.Append(descriptor);

                XmlAttribute state = xmlDocument.CreateAttribute("state");
                // State is the int 0 or 1, which the loading constructor parses back.
                state.Value     = binIn.State.ToString();
                binIn_e.Attributes.Append(state);

                // Enum names are written here, so renaming an EventClasses member makes older
                // files fail Enum.Parse on load.
                XmlAttribute eventClass = xmlDocument.CreateAttribute("event_class"); 
                eventClass.Value        = binIn.EventClass.ToString();
                binIn_e.Attributes.Append(eventClass);

                // Written after the four attributes that the loader reads by position, so it does
                // not shift them.
                XmlAttribute generateTimeStamp  = xmlDocument.CreateAttribute("generate_time_stamp");
                generateTimeStamp.Value         = binIn.GenerateTimeStamp.ToString();
                binIn_e.Attributes.Append(generateTimeStamp);

                binInMapElement.AppendChild(binIn_e);
            }
            childElement.AppendChild(binInMapElement);

            XmlElement anaIn16MapElement = xmlDocument.CreateElement("analog_input_16_map");
            XmlAttribute anaIn16Count    = xmlDocument.CreateAttribute("count");
            anaIn16Count.Value           = server.AnalogInputs16Map.Count.ToString();
            anaIn16MapElement.Attributes.Append(anaIn16Count);

            foreach (AnalogInput16 anaIn in server.AnalogInputs16Map)
            {
                XmlElement anaIn_e = xmlDocument.CreateElement("ain");

                XmlAttribute id   = xmlDocument.CreateAttribute("id");
                id.Value          = anaIn.ID.ToString();
                anaIn_e.Attributes.Append(id);

                XmlAttribute descriptor = xmlDocument.CreateAttribute("descriptor");
                descriptor.Value        = anaIn.Descriptor;
                anaIn_e.Attributes.Append(descriptor);

                XmlAttribute value = xmlDocument.CreateAttribute("value");
                value.Value        = anaIn.Value.ToString();
                anaIn_e.Attributes.Append(value);

                XmlAttribute eventClass = xmlDocument.CreateAttribute("event_class");
                eventClass.Value        = anaIn.EventClass.ToString();
                anaIn_e.Attributes.Append(eventClass);

                XmlAttribute generateTimeStamp  = xmlDocument.CreateAttribute("generate_time_stamp");
                generateTimeStamp.Value         = anaIn.GenerateTimeStamp.ToString();
                anaIn_e.Attributes.Append(generateTimeStamp);

                anaIn16MapElement.AppendChild(anaIn_e);
            }
            childElement.AppendChild(anaIn16MapElement);

            // The element is created by the given document but not attached; the caller decides
            // where to append it.
            return childElement;
        }
    }
}
