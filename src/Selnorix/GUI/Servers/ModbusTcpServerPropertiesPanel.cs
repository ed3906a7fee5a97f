/*
 * Builds a two-column settings grid for a Modbus server, with each label in column 0 and its text
 * box in column 1. Edits are pushed live. The name goes at once to the server, its tree node and
 * its main tab page, and the address box writes through to the server's address.
 */
using System;
using System.Windows.Forms;

using Selnorix.Protocols.MODBUS;

namespace Selnorix.GUI.Servers {
    class ModbusTcpServerPropertiesPanel : TableLayoutPanel {
        private ModbusServer server;
        private TreeNode treeNode;
        private TabPage mainPanel;
        private Label serverNameLabel;
        private TextBox serverNameTextBox;
        private Label addrLabel;
        private TextBox addrTextBox;

        public ModbusTcpServerPropertiesPanel(ModbusServer server, TreeNode treeNode, TabPage mainPanel) {
            // Set the panel's layout:
            this.ColumnCount = 2;
            this.ColumnStyles.Add(new ColumnStyle());
            this.ColumnStyles.Add(new ColumnStyle());
            this.Dock = DockStyle.Fill;
            // Two auto-sized rows hold the fields; the third takes all remaining height so the
            // fields stay at the top.
            this.RowCount = 3;
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            this.server = server;
            this.treeNode = treeNode;
            this.mainPanel = mainPanel;
            // Device Name
            this.serverNameLabel = new Label();
            this.serverNameLabel.Anchor = AnchorStyles.None;
            this.serverNameLabel.AutoSize = true;
            this.serverNameLabel.Text = "Device Name";
            this.serverNameTextBox = new TextBox();
            this.serverNameTextBox.Anchor = AnchorStyles.None;
            this.serverNameTextBox.Text = server.Name;
            this.serverNameTextBox.TextChanged += new EventHandler(serverNameTextBox_TextChanged);

            // Address
            this.addrLabel = new Label();
            this.addrLabel.Anchor = AnchorStyles.None;
            this.addrLabel.AutoSize = true;
            this.addrLabel.Text = "Address";
            this.addrTextBox = new TextBox();
            this.addrTextBox.Anchor = AnchorStyles.None;
            // The box is filled before its handler is attached, so building the panel does not
            // write back to the server.
            this.addrTextBox.Text = this.server.Address.ToString();
            this.addrTextBox.TextChanged += new EventHandler(addrTextBox_TextChanged);

            // Row 0 holds the name and row 1 the address; row 2 stays empty as filler.
            this.Controls.Add(this.serverNameLabel, 0, 0);
            this.Controls.Add(this.serverNameTextBox, 1, 0);
            this.Controls.Add(this.addrLabel, 0, 1);
            this.Controls.Add(this.addrTextBox, 1, 1);
        }

        /// <summary>
        /// Runs on every keystroke. Text that does not parse as Byte, including an empty or
        /// negative entry or one past 255, puts the current address back, so the box cannot be
        /// left blank.
        /// </summary>
        private void addrTextBox_TextChanged(object sender, EventArgs e) {
            try {
                server.Address = Byte.Parse(addrTextBox.Text);
            } catch (Exception) {
                // Setting Text here raises TextChanged again. That pass parses the restored value,
                // succeeds and stops, so there is no loop.
                addrTextBox.Text = server.Address.ToString();
            }
        }
        /// <summary>
        /// No check is made, so an empty name is accepted and shows blank in the tree and on the
        /// tab.
        /// </summary>
        private void serverNameTextBox_TextChanged(object sender, EventArgs e) {
            this.treeNode.Text = this.serverNameTextBox.Text;
            this.mainPanel.Text = this.serverNameTextBox.Text;
            this.server.Name = this.serverNameTextBox.Text;
        }
    }
}
