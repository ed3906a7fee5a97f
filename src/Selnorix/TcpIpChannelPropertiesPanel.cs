/*
 * Builds the properties table for a TCP/IP channel: socket type, server address, port and
 * connection status, with a connect button spanning both columns. Editing the port writes straight
 * to the channel's ListeningPort and puts the old text back if that fails. The button calls
 * Connect or Disconnect depending on IsActive and locks the port box while a connection is active.
 * Status-change events from the channel are passed through Invoke to update the status label and
 * the tree node's icon.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Selnorix {
    internal class TcpIpChannelPropertiesPanel : TableLayoutPanel {
        Label channelTypeLabel;
        Label serverIpAddrLabel;
        Label tcpPortLabel;
        Label connectionStatusLabel;

        ComboBox channelTypeComboBox;
        TextBox serverAddrTextBox;
        TextBox tcpPortTextBox;
        Label status;

        Button connectButton;

        Protocols.TCPIPCommChannel channel;
        TreeNode treeNode;
        
        public TcpIpChannelPropertiesPanel(
                Protocols.TCPIPCommChannel channel,
                TreeNode treeNode) {
            // Stored so changeStatus can switch this node's icon when the connection status
            // changes.
            this.treeNode = treeNode;
            // Begin Set up layout panel
            ColumnCount = 2;
            ColumnStyles.Add(new ColumnStyle());
            ColumnStyles.Add(new ColumnStyle());
            Dock = DockStyle.Fill;
            RowCount = 8;
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The five auto-size rows hold the controls; this sixth row, at 100 percent, takes up
            // the leftover height so the controls stay at the top.
            RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // End Set up layout panel
            channelTypeLabel = new Label();
            channelTypeComboBox = new ComboBox();
            serverIpAddrLabel = new Label();
            serverAddrTextBox = new TextBox();
            tcpPortLabel = new Label();
            tcpPortTextBox = new TextBox();
            connectionStatusLabel = new Label();
            status = new Label();
            connectButton = new Button();

            this.channel = channel;
            channelTypeLabel.Anchor = AnchorStyles.None;
            channelTypeLabel.AutoSize = true;
            channelTypeLabel.Text = "Socket Type";

            channelTypeComboBox.Anchor = AnchorStyles.None;
            channelTypeComboBox.Dock = DockStyle.Fill;
            channelTypeComboBox.Width = 64;
            channelTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            channelTypeComboBox.Items.AddRange(new object[] {
                "Client",
                "Server"});
            channelTypeComboBox.SelectedIndex = 0;
            channelTypeComboBox.Enabled = false;

            serverIpAddrLabel.Anchor = AnchorStyles.None;
            serverIpAddrLabel.AutoSize = true;
            serverIpAddrLabel.Text = "Server IP Address";

            serverAddrTextBox.Anchor = AnchorStyles.None;
            serverAddrTextBox.Dock = DockStyle.Fill;
            // Shows LocalIpAddress as it is when the panel is built; the box is disabled, so it
            // only displays the value.
            serverAddrTextBox.Text = this.channel.LocalIpAddress;
            serverAddrTextBox.Enabled = false;

            tcpPortLabel.Anchor = AnchorStyles.None;
            tcpPortLabel.AutoSize = true;
            tcpPortLabel.Text = "TCP Port";

            tcpPortTextBox.Anchor = AnchorStyles.None;
            tcpPortTextBox.Dock = DockStyle.Fill;
            // The port text is set before the TextChanged handler is attached, so filling it in
            // does not write the port back to the channel.
            tcpPortTextBox.Text = this.channel.ListeningPort.ToString();
            tcpPortTextBox.TextChanged += 
                new EventHandler(this.tcpPortTextBox_TextChanged);

            connectionStatusLabel.Anchor = AnchorStyles.None;
            connectionStatusLabel.AutoSize = true;
            connectionStatusLabel.Text = "Connection Status";

            status.Anchor = AnchorStyles.None;
            status.AutoSize = true;
            status.Text = "Inactive";

            connectButton.Anchor = AnchorStyles.None;
            connectButton.AutoSize = true;
            connectButton.Text = "Connect";
            connectButton.Click +=
                new EventHandler(this.connectButton_Click);

            // The combo box ends on "Server" and stays disabled, so only code changes the
            // selection.
            channelTypeComboBox.SelectedIndex = 1;

            Controls.Add(channelTypeLabel, 0, 0);
            Controls.Add(channelTypeComboBox, 1, 0);
            Controls.Add(serverIpAddrLabel, 0, 1);
            Controls.Add(serverAddrTextBox, 1, 1);
            Controls.Add(tcpPortLabel, 0, 2);
            Controls.Add(tcpPortTextBox, 1, 2);
            Controls.Add(connectionStatusLabel, 0, 3);
            Controls.Add(status, 1, 3);
            Controls.Add(connectButton, 0, 4);
            // The connect button spans both columns of row 4.
            SetColumnSpan(connectButton, 2);
            
            // The handler goes through Invoke, so this event can be raised from any thread.
            this.channel.ConnectionStatusChangedEvent += 
                channel_ConnectionStatusChangedEvent;
        }

        /// <summary>
        /// Runs on every keystroke. A parse failure (empty, non-digit or too large) or an exception
        /// from the setter puts back the last accepted port. For example, clearing the box throws
        /// FormatException and restores "20000" if that was the port. Setting Text here raises
        /// TextChanged again, and that call parses successfully.
        /// </summary>
        private void tcpPortTextBox_TextChanged(object sender, EventArgs e) {
            try {
                channel.ListeningPort = int.Parse(tcpPortTextBox.Text);
            }
            catch (Exception) {
                tcpPortTextBox.Text = channel.ListeningPort.ToString();
            }
        }

        delegate void ChangeStatus(Protocols.TCPIPCommChannel.ConnectionStatus s);
        /// <summary>
        /// Connected selects image 11, and any other status selects image 10. The label shows the
        /// enum name.
        /// </summary>
        private void changeStatus(Protocols.TCPIPCommChannel.ConnectionStatus s)
        {
            if (s == Protocols.TCPIPCommChannel.ConnectionStatus.Connected)
            {
                treeNode.ImageIndex = 11;
                treeNode.SelectedImageIndex = 11;
            }
            else
            {
                treeNode.ImageIndex = 10;
                treeNode.SelectedImageIndex = 10;
            }
            
            status.Text = s.ToString(); 
        }

        /// <summary>
        /// Invoke runs changeStatus on the panel's thread and waits for it. An exception, such as
        /// one from a disposed panel, is swallowed, so that status update is lost.
        /// </summary>
        private void channel_ConnectionStatusChangedEvent(
            object sender, Protocols.TCPIPCommChannel.ConnectionStatus currentStatus) {
            try {
                ChangeStatus method = new ChangeStatus(changeStatus);
                Invoke(method, currentStatus);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// The controls change only when Connect or Disconnect returns true; a failed call leaves
        /// the button text as it was. Disconnect enables only the port box again, so the combo box
        /// stays disabled.
        /// </summary>
        private void connectButton_Click(object sender, EventArgs e) {
            if (!channel.IsActive) {
                if (channel.Connect()) {
                    channelTypeComboBox.Enabled = false;
                    tcpPortTextBox.Enabled = false;
                    connectButton.Text = "Disconnect";
                }
            }
            else {
                if (channel.Disconnect()) {
                    tcpPortTextBox.Enabled = true;
                    connectButton.Text = "Connect";
                }
            }
        }
    }
}
