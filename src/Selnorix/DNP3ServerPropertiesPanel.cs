/*
 * Builds a two-column form for editing a DNP3 server's name and address. The constructor lays out
 * label and text box pairs and hooks their change events. Edits write straight back to the server
 * object, and a name edit is also shown on the tree node and main panel passed in.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace Selnorix
{
    class DNP3ServerPropertiesPanel : TableLayoutPanel
    {
      
        private Label serverNameLabel;
        private TextBox serverNameTextBox;
        private Label addrLabel;
        private TextBox addrTextBox;
        private Label unsolicitedLabel;
        private CheckBox unsolicitedCheckBox;
        private Protocols.DNP3.Server server;
        private TreeNode treeNode;
        private DNP3ServerMainPanel mainPanel; 
        public DNP3ServerPropertiesPanel(Protocols.DNP3.Server server,TreeNode treeNode,DNP3ServerMainPanel mainPanel)
        {
            // Four rows: three sized to their content and a last one taking the remaining space,
            // so the filled rows stay compact at the top.
            this.ColumnCount = 2;
            this.ColumnStyles.Add(new ColumnStyle());
            this.ColumnStyles.Add(new ColumnStyle());

            this.Dock = DockStyle.Fill;

            this.RowCount = 4;
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));            
            this.RowStyles.Add(new RowStyle(SizeType.Percent,100f));

           // These references must be set before the text boxes are filled, since their initial
           // text comes from treeNode and server.
           this.server = server;
           this.treeNode = treeNode;
           this.mainPanel = mainPanel;

           // The server name label and text box
            serverNameLabel = new Label();
            serverNameLabel.Anchor = AnchorStyles.None;
            serverNameLabel.AutoSize = true;
            serverNameLabel.Text = "Device Name";

            serverNameTextBox = new TextBox();
            serverNameTextBox.Anchor = AnchorStyles.None;
            // Text is filled before TextChanged is hooked, so building the panel does not write
            // back to the server.
            serverNameTextBox.Text = this.treeNode.Text;
            serverNameTextBox.TextChanged +=new EventHandler(serverNameTextBox_TextChanged);

            // The server address label and text box
            addrLabel = new Label();
            addrLabel.Anchor = AnchorStyles.None;
            addrLabel.AutoSize = true;
            addrLabel.Text = "DNP3 Address";

            addrTextBox = new TextBox();
            addrTextBox.Anchor = AnchorStyles.None;
            addrTextBox.Text = this.server.Addr.ToString();
            addrTextBox.TextChanged +=new EventHandler(addrTextBox_TextChanged);

            this.Controls.Add(serverNameLabel, 0, 0);
            this.Controls.Add(serverNameTextBox, 1, 0);

            this.Controls.Add(addrLabel, 0, 1);
            this.Controls.Add(addrTextBox, 1, 1);

        }

        void addrTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // ushort.Parse fails on empty, non-numeric or out-of-range text such as 70000; the
                // text is then reset to the current address, which raises TextChanged again but
                // parses cleanly.
                server.Addr = ushort.Parse(addrTextBox.Text);
            }
            catch (Exception)
            {
                addrTextBox.Text = server.Addr.ToString();    
            }
        }

        void serverNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke updates the tree node caption, the main panel title and the server
            // name together.
            this.treeNode.Text = serverNameTextBox.Text;
            this.mainPanel.Text = serverNameTextBox.Text;
            server.Name = serverNameTextBox.Text;
        }

    }

}
