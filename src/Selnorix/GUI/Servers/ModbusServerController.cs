/*
 * Ties one Modbus server to its tree node, a main tab page and a properties panel, and saves or
 * restores the server's settings as XML. Either constructor builds the server first, then both
 * panels over it, then names the tree node after the server and gives the node a context menu
 * whose first item tears everything down. CreateXmlConfiguration writes mode, name and address as
 * attributes and four child lists in the order coils, inputs, holding registers, input registers.
 * The XML constructor reads these back by position, not by element name, so the two methods must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using Selnorix.Protocols.MODBUS;
using Selnorix.Protocols;

namespace Selnorix.GUI.Servers {
    class ModbusServerController : DeviceNode {
        private ModbusServer server;
        private ModbusTcpServerPropertiesPanel propertiesPanel;
        private ModbusServerMainPanel mainPanel;
        private TreeNode treeNode;
        private DevicePopUp popUp;

        /// <summary>
        /// Builds a new server at address 1, named 'Modbus/' plus the mode's enum name plus '
        /// Slave'.
        /// </summary>
        public ModbusServerController(CommChannel channel, TreeNode treeNode, ModbusMode mode) {
            // Create a new Modbus slave:
            server = new ModbusServer(mode, 1, "Modbus/"+mode.ToString()+" Slave", channel);

            mainPanel = new ModbusServerMainPanel(server);
            // The properties panel gets the tree node and the main panel so that renaming the
            // server updates all three.
            propertiesPanel = new ModbusTcpServerPropertiesPanel(server, treeNode, mainPanel);

            this.treeNode = treeNode;
            this.treeNode.Text = server.Name;

            this.popUp = new DevicePopUp();
            // Only the menu's first item is wired; it runs the teardown handler below.
            this.popUp.Items[0].Click += new EventHandler(ModbusServerController_Click);
            this.treeNode.ContextMenuStrip = popUp;
        }
        /// <summary>
        /// Expects an element in the shape written by CreateXmlConfiguration. Mode, address and
        /// name are parsed outside the try, so an unknown mode or an address outside 0 to 255
        /// throws out of the constructor, and no controller is built.
        /// </summary>
        public ModbusServerController(CommChannel channel, TreeNode treeNode, XmlElement xmlConfig)
        {
            // Create a new Modbus slave:
            server = new ModbusServer((ModbusMode)Enum.Parse(typeof(ModbusMode), xmlConfig.GetAttribute("mode")),
                Byte.Parse(xmlConfig.GetAttribute("address")), xmlConfig.GetAttribute("server_name"), channel);
            // Load configuration
            try{
                // ChildNodes[0] is taken as the coils list. Each child's attributes are read by
                // index as id, descriptor and state, matching the order in which they are written.
                // A state of "0" gives false and any other integer gives true, so "1" and "7" both
                // load as set.
                foreach (XmlElement childNode in xmlConfig.ChildNodes[0]){
                    server.CoilMap.Add(new Coil(UInt16.Parse(childNode.Attributes[0].Value), childNode.Attributes[1].Value,
                       Int32.Parse(childNode.Attributes[2].Value)==0 ? false : true));
                }
                foreach (XmlElement childNode in xmlConfig.ChildNodes[1]){
                    server.DiscreteInputMap.Add(new DiscreteInput(UInt16.Parse(childNode.Attributes[0].Value), childNode.Attributes[1].Value,
                      Int32.Parse(childNode.Attributes[2].Value)==0 ? false : true));
                }
                foreach (XmlElement childNode in xmlConfig.ChildNodes[2]){
                    // Register values must fit UInt16, 0 to 65535; a larger or negative value
                    // throws and is caught below.
                    server.HoldingRegisterMap.Add(new HoldingRegister(UInt16.Parse(childNode.Attributes[0].Value), childNode.Attributes[1].Value,
                       UInt16.Parse(childNode.Attributes[2].Value)));
                }
                foreach (XmlElement childNode in xmlConfig.ChildNodes[3]){
                    server.InputRegisterMap.Add(new InputRegister(UInt16.Parse(childNode.Attributes[0].Value), childNode.Attributes[1].Value,
                       UInt16.Parse(childNode.Attributes[2].Value)));
                }
            } catch(Exception) { }


            // This runs even when the lists failed to load. A parse or shape error ends loading at
            // that point: points already added stay, the rest are skipped, and construction goes
            // on.
            mainPanel = new ModbusServerMainPanel(server);
            propertiesPanel = new ModbusTcpServerPropertiesPanel(server, treeNode, mainPanel);

            this.treeNode = treeNode;
            this.treeNode.Text = server.Name;

            this.popUp = new DevicePopUp();
            this.popUp.Items[0].Click += new EventHandler(ModbusServerController_Click);
            this.treeNode.ContextMenuStrip = popUp;
        }

        /// <summary>
        /// Disposes both panels and the server, then removes the node from the tree. The fields
        /// still point at the disposed objects, so the controller should not be used afterward.
        /// </summary>
        private void ModbusServerController_Click(object sender, EventArgs e) {
            propertiesPanel.Dispose();
            mainPanel.Dispose();
            server.Dispose();
            treeNode.Remove();
        }


        /// <summary>
        /// Returns the same instance built in the constructor each time, not a new one.
        /// </summary>
        public override TableLayoutPanel PropertiesPanel { get { return propertiesPanel; } }

        public override TabPage MainPanel {get{ return mainPanel;}}	


        /// <summary>
        /// Creates but does not attach the element; the caller must append the returned
        /// modbus_server node where it is needed.
        /// </summary>
        public override XmlElement CreateXmlConfiguration(XmlDocument xmlDocument)
        {
            XmlElement mainNode = xmlDocument.CreateElement("modbus_server");
            XmlAttribute mode_attr = xmlDocument.CreateAttribute("mode");
            mode_attr.Value = server.Mode.ToString();
            mainNode.Attributes.Append(mode_attr);
            XmlAttribute name_attr = xmlDocument.CreateAttribute("server_name");
            name_attr.Value = server.Name;
            mainNode.Attributes.Append(name_attr);
            XmlAttribute addr_attr = xmlDocument.CreateAttribute("address");
            // Written with ToString so that the XML constructor's Byte.Parse can read it back.
            addr_attr.Value = server.Address.ToString();
            mainNode.Attributes.Append(addr_attr);

            XmlElement coils_node = xmlDocument.CreateElement("coils");
            XmlAttribute coils_cnt = xmlDocument.CreateAttribute("count");
            coils_cnt.Value = server.CoilMap.Count.ToString();
            coils_node.Attributes.Append(coils_cnt);
            XmlElement coil_child;
            XmlAttribute coil_id;
            XmlAttribute coil_desc;
            XmlAttribute coil_state;
            foreach (Coil coil in server.CoilMap)
            {
                // Attributes are appended in the order id, descriptor, state because loading reads
                // them by index 0, 1 and 2.
                coil_child = xmlDocument.CreateElement("coil");
                coil_id = xmlDocument.CreateAttribute("id");
                coil_id.Value = coil.ID.ToString();
                coil_child.Attributes.Append(coil_id);
                coil_desc = xmlDocument.CreateAttribute("descriptor");
                coil_desc.Value = coil.Descriptor;
                coil_child.Attributes.Append(coil_desc);
                coil_state = xmlDocument.CreateAttribute("state");
                // The state is stored as "1" or "0". For example, a set coil 5 described Pump is
                // written as id="5" descriptor="Pump" state="1", and loading turns "1" back into
                // true.
                coil_state.Value = coil.State ? "1" : "0";
                coil_child.Attributes.Append(coil_state);

                coils_node.AppendChild(coil_child);
            }
            mainNode.AppendChild(coils_node);

            XmlElement inputs_node = xmlDocument.CreateElement("inputs");
            XmlAttribute inputs_cnt = xmlDocument.CreateAttribute("count");
            inputs_cnt.Value = server.DiscreteInputMap.Count.ToString();
            inputs_node.Attributes.Append(inputs_cnt);
            XmlElement input_child;
            XmlAttribute input_id;
            XmlAttribute input_desc;
            XmlAttribute input_state;
            foreach (DiscreteInput input in server.DiscreteInputMap)
            {
                // Discrete inputs use the element name input under inputs; loading ignores these
                // names and goes only by position.
                input_child = xmlDocument.CreateElement("input");
                input_id = xmlDocument.CreateAttribute("id");
                input_id.Value = input.ID.ToString();
                input_child.Attributes.Append(input_id);
                input_desc = xmlDocument.CreateAttribute("descriptor");
                input_desc.Value = input.Descriptor;
                input_child.Attributes.Append(input_desc);
                input_state = xmlDocument.CreateAttribute("state");
                input_state.Value = input.State ? "1" : "0";
                input_child.Attributes.Append(input_state);

                inputs_node.AppendChild(input_child);
            }
            mainNode.AppendChild(inputs_node);

            // Holding and input registers both use the element name register, so on load only
            // their parent's position, third or fourth child, tells them apart.
            XmlElement h_regs_node = xmlDocument.CreateElement("holding_registers");
            XmlAttribute h_regs_cnt = xmlDocument.CreateAttribute("count");
            h_regs_cnt.Value = server.HoldingRegisterMap.Count.ToString();
            h_regs_node.Attributes.Append(h_regs_cnt);
            XmlElement h_reg_child;
            XmlAttribute h_reg_id;
            XmlAttribute h_reg_desc;
            XmlAttribute h_reg_state;
            foreach (HoldingRegister register in server.HoldingRegisterMap)
            {
                h_reg_child = xmlDocument.CreateElement("register");
                h_reg_id = xmlDocument.CreateAttribute("id");
                h_reg_id.Value = register.ID.ToString();
                h_reg_child.Attributes.Append(h_reg_id);
                h_reg_desc = xmlDocument.CreateAttribute("descriptor");
                h_reg_desc.Value = register.Descriptor;
                h_reg_child.Attributes.Append(h_reg_desc);
                h_reg_state = xmlDocument.CreateAttribute("state");
                // The attribute is named state but holds the register's numeric value, which
                // loading reads back with UInt16.Parse.
                h_reg_state.Value = register.Value.ToString();
                h_reg_child.Attributes.Append(h_reg_state);

                h_regs_node.AppendChild(h_reg_child);
            }
            mainNode.AppendChild(h_regs_node);

            XmlElement i_regs_node = xmlDocument.CreateElement("input_registers");
            XmlAttribute i_regs_cnt = xmlDocument.CreateAttribute("count");
            i_regs_cnt.Value = server.InputRegisterMap.Count.ToString();
            i_regs_node.Attributes.Append(i_regs_cnt);
            XmlElement i_reg_child;
            XmlAttribute i_reg_id;
            XmlAttribute i_reg_desc;
            XmlAttribute i_reg_state;
            foreach (InputRegister register in server.InputRegisterMap)
            {
                i_reg_child = xmlDocument.CreateElement("register");
                i_reg_id = xmlDocument.CreateAttribute("id");
                i_reg_id.Value = register.ID.ToString();
                i_reg_child.Attributes.Append(i_reg_id);
                i_reg_desc = xmlDocument.CreateAttribute("descriptor");
                i_reg_desc.Value = register.Descriptor;
                i_reg_child.Attributes.Append(i_reg_desc);
                i_reg_state = xmlDocument.CreateAttribute("state");
                i_reg_state.Value = register.Value.ToString();
                i_reg_child.Attributes.Append(i_reg_state);

                i_regs_node.AppendChild(i_reg_child);
            }
            mainNode.AppendChild(i_regs_node);
            return mainNode;
        }

	}
}
