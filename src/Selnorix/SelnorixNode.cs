/*
 * Defines the base for an item in the application's node tree and the Modbus/TCP server
 * implementation of it. Each item supplies a main tab page, a properties panel and an XML element
 * describing its configuration. The controller creates a ModbusTcpServer on the given channel,
 * names its tree node after the server, and builds both panels around that server. One constructor
 * starts from defaults, and the other restores the name, address and four point maps from an
 * element written by CreateXmlConfiguration. The loader reads the four child elements and each
 * row's attributes by position, so the writer's order is the stored format.
 */
using System.Windows.Forms;
using System.Xml;

namespace Selnorix
{
    abstract class SelnorixNode
    {
        /// <summary>
        /// The page shown for this node, also used by DisposeMainPanel.
        /// </summary>
        public abstract TabPage MainPanel { get; }
        public abstract TableLayoutPanel PropertiesPanel { get; }
        public abstract XmlElement CreateXmlConfiguration(XmlDocument xmlDocument);

        /// <summary>
        /// Disposes MainPanel. Mono's TabControl keeps the index of a removed selected page but
        /// leaves the page that then has it hidden, so that page is shown.
        /// </summary>
        protected void DisposeMainPanel()
        {
            // The parent is read before Dispose, since disposing a control removes it from its
            // parent.
            TabControl mainTabControl = MainPanel.Parent as TabControl;
            MainPanel.Dispose();
            if (mainTabControl != null && mainTabControl.SelectedTab != null)
                mainTabControl.SelectedTab.Show();
        }
    }

    class ModbusTcpServerController : SelnorixNode
    {
        private Protocols.ModbusTcp.ModbusTcpServer server;
        private ModbusTcpServerMainPanel mainPanel;
        private ModbusTcpServerPropertiesPanel propertiesPanel;
        private TreeNode treeNode;

        /// <summary>
        /// The tree node's text is taken from the server so both start with the same name; the
        /// panels come last because they are built around server.
        /// </summary>
        public ModbusTcpServerController(Protocols.TCPIPCommChannel channel, TreeNode treeNode)
        {
            server = new Protocols.ModbusTcp.ModbusTcpServer(1, "Modbus/TCP Slave", channel);
            this.treeNode = treeNode;
            this.treeNode.Text = server.Name;
            mainPanel = new ModbusTcpServerMainPanel(server);
            propertiesPanel = new ModbusTcpServerPropertiesPanel(server, treeNode, mainPanel);
        }

        public ModbusTcpServerController(Protocols.TCPIPCommChannel channel, TreeNode treeNode, XmlElement xmlConfig)
        {
            // A missing or unparsable address is ignored, leaving whatever address the server was
            // constructed with.
            server = new Protocols.ModbusTcp.ModbusTcpServer(1, xmlConfig.GetAttribute("server_name"), channel);
            try { server.Address = byte.Parse(xmlConfig.GetAttribute("address")); }
            catch (System.Exception) { }
            // ChildNodes 0 to 3 are the coils, inputs, holding_registers and input_registers
            // elements, in the order CreateXmlConfiguration appends them; in each row, attribute 0
            // is id, 1 is descriptor and 2 is state.
            foreach (XmlElement x in xmlConfig.ChildNodes[0])
            {
                // A row whose attributes are missing or fail to parse is dropped on its own, and
                // the rest still load. A state is true for any nonzero number, so "1" or "2" load
                // as true and "0" as false.
                try { server.CoilMap.Add(new Protocols.ModbusTcp.Coil(ushort.Parse(x.Attributes[0].Value), x.Attributes[1].Value, int.Parse(x.Attributes[2].Value) == 0 ? false : true)); }
                catch (System.Exception) { }
            }
            foreach (XmlElement x in xmlConfig.ChildNodes[1])
            {
                try { server.DiscreteInputMap.Add(new Protocols.ModbusTcp.DiscreteInput(ushort.Parse(x.Attributes[0].Value), x.Attributes[1].Value, int.Parse(x.Attributes[2].Value) == 0 ? false : true)); }
                catch (System.Exception) { }
            }
            foreach (XmlElement x in xmlConfig.ChildNodes[2])
            {
                // Register rows keep the value in their state attribute, parsed as ushort, so
                // anything outside 0–65535 drops the row.
                try { server.HoldingRegisterMap.Add(new Protocols.ModbusTcp.HoldingRegister(ushort.Parse(x.Attributes[0].Value), x.Attributes[1].Value, ushort.Parse(x.Attributes[2].Value))); }
                catch (System.Exception) { }
            }
            foreach (XmlElement x in xmlConfig.ChildNodes[3])
            {
                try { server.InputRegisterMap.Add(new Protocols.ModbusTcp.InputRegister(ushort.Parse(x.Attributes[0].Value), x.Attributes[1].Value, ushort.Parse(x.Attributes[2].Value))); }
                catch (System.Exception) { }
            }

            this.treeNode = treeNode;
            this.treeNode.Text = server.Name;
            mainPanel = new ModbusTcpServerMainPanel(server);
            propertiesPanel = new ModbusTcpServerPropertiesPanel(server, treeNode, mainPanel);
        }

        public override TabPage MainPanel
        {
            get { return mainPanel; }
        }

        public override TableLayoutPanel PropertiesPanel
        {
            get { return propertiesPanel; }
        }

        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            // Writes an element named after the tree node's Name, holding server_name, address and
            // four child maps, each with a count attribute and one row per point. The attribute
            // order here is what the loading constructor's positional reads depend on.
            XmlElement element = xmlDocument.CreateElement(treeNode.Name);
            XmlAttribute nameAttribute = xmlDocument.CreateAttribute("server_name");
            nameAttribute.Value = server.Name;
            element.Attributes.Append(nameAttribute);
            XmlAttribute addrAttribute = xmlDocument.CreateAttribute("address");
            addrAttribute.Value = server.Address.ToString();
            element.Attributes.Append(addrAttribute);

            XmlElement coilsMap = xmlDocument.CreateElement("coils");
            XmlAttribute countAttribute = xmlDocument.CreateAttribute("count");
            countAttribute.Value = server.CoilMap.Count.ToString();
            coilsMap.Attributes.Append(countAttribute);

            XmlElement coilRow;
            XmlAttribute cAtt, dAtt, sAtt;
            foreach (Protocols.ModbusTcp.Coil coilItem in server.CoilMap)
	        {
                coilRow = xmlDocument.CreateElement("coil");
                cAtt = xmlDocument.CreateAttribute("id");
                cAtt.Value = coilItem.ID.ToString();
                coilRow.Attributes.Append(cAtt);
                dAtt = xmlDocument.CreateAttribute("descriptor");
                dAtt.Value = coilItem.Descriptor;
                coilRow.Attributes.Append(dAtt);
                sAtt = xmlDocument.CreateAttribute("state");
                // Boolean states are written as 1 or 0, the form the loader parses with int.Parse.
                sAtt.Value = coilItem.State == true ? "1" : "0";
                coilRow.Attributes.Append(sAtt);
                coilsMap.AppendChild(coilRow);
	        }
            element.AppendChild(coilsMap);

            XmlElement inputsMap = xmlDocument.CreateElement("inputs");
            XmlAttribute countAttribute2 = xmlDocument.CreateAttribute("count");
            countAttribute2.Value = server.DiscreteInputMap.Count.ToString();
            inputsMap.Attributes.Append(countAttribute2);
            XmlElement inputRow;
            foreach (Protocols.ModbusTcp.DiscreteInput diItem in server.DiscreteInputMap)
            {
                inputRow = xmlDocument.CreateElement("input");
                cAtt = xmlDocument.CreateAttribute("id");
                cAtt.Value = diItem.ID.ToString();
                inputRow.Attributes.Append(cAtt);
                dAtt = xmlDocument.CreateAttribute("descriptor");
                dAtt.Value = diItem.Descriptor;
                inputRow.Attributes.Append(dAtt);
                sAtt = xmlDocument.CreateAttribute("state");
                sAtt.Value = diItem.State == true ? "1" : "0";
                inputRow.Attributes.Append(sAtt);
                inputsMap.AppendChild(inputRow);
            }
            element.AppendChild(inputsMap);

            XmlElement HRMap = xmlDocument.CreateElement("holding_registers");
            XmlAttribute countAttribute3 = xmlDocument.CreateAttribute("count");
            countAttribute3.Value = server.HoldingRegisterMap.Count.ToString();
            HRMap.Attributes.Append(countAttribute3);
            XmlElement HRrow;
            XmlAttribute valAtt;
            foreach (Protocols.ModbusTcp.HoldingRegister hrItem in server.HoldingRegisterMap)
            {
                HRrow = xmlDocument.CreateElement("register");
                cAtt = xmlDocument.CreateAttribute("id");
                cAtt.Value = hrItem.ID.ToString();
                HRrow.Attributes.Append(cAtt);
                dAtt = xmlDocument.CreateAttribute("descriptor");
                dAtt.Value = hrItem.Descriptor;
                HRrow.Attributes.Append(dAtt);
                // The register value goes in an attribute named state, which the loader reads at
                // position 2.
                valAtt = xmlDocument.CreateAttribute("state");
                valAtt.Value = hrItem.Value.ToString();
                HRrow.Attributes.Append(valAtt);
                HRMap.AppendChild(HRrow);
            }
            element.AppendChild(HRMap);

            XmlElement irMap = xmlDocument.CreateElement("input_registers");
            XmlAttribute countAttribute4 = xmlDocument.CreateAttribute("count");
            countAttribute4.Value = server.InputRegisterMap.Count.ToString();
            irMap.Attributes.Append(countAttribute4);
            XmlElement irRow;
            foreach (Protocols.ModbusTcp.InputRegister irItem in server.InputRegisterMap)
            {
                // Input registers reuse the register row name; the parent element tells the two
                // kinds apart.
                irRow = xmlDocument.CreateElement("register");
                cAtt = xmlDocument.CreateAttribute("id");
                cAtt.Value = irItem.ID.ToString();
                irRow.Attributes.Append(cAtt);
                dAtt = xmlDocument.CreateAttribute("descriptor");
                dAtt.Value = irItem.Descriptor;
                irRow.Attributes.Append(dAtt);
                valAtt = xmlDocument.CreateAttribute("state");
                valAtt.Value = irItem.Value.ToString();
                irRow.Attributes.Append(valAtt);
                irMap.AppendChild(irRow);
            }
            element.AppendChild(irMap);

            return element;
        }
    }
}
