/*
 * Binds a serial channel's settings to editor controls and applies each edit to the channel at
 * once, as the user types or picks. Free-text fields parse their text and hand the value to the
 * channel; when parsing or the channel's setter throws, the field is rewritten from the channel's
 * current value. The connect button toggles the port, then reads the channel's real state to set
 * the status text, the button caption and whether the settings can be edited. The tree node passed
 * in keeps showing the channel's port name.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Selnorix {
    /// <summary>
    /// Properties panel for one serial channel: edits the port settings, connects or disconnects,
    /// and shows the connection status. The settings are locked while the port is open.
    /// </summary>
    internal class SerialChannelPropertiesPanel : TableLayoutPanel {
        ComboBox portNameComboBox;
        TextBox baudRateTextBox;
        TextBox dataBitsTextBox;
        ComboBox parityComboBox;
        ComboBox stopBitsComboBox;
        ComboBox handshakingComboBox;
        TextBox charTimeoutTextBox;
        Label status;

        Button connectButton;

        Protocols.SerialCommChannel channel;
        TreeNode treeNode;

        public SerialChannelPropertiesPanel(
                Protocols.SerialCommChannel channel,
                TreeNode treeNode) {
            this.channel = channel;
            this.treeNode = treeNode;
            // The node is created without text; it shows the port name.
            treeNode.Text = channel.PortName;

            ColumnCount = 2;
            ColumnStyles.Add(new ColumnStyle());
            ColumnStyles.Add(new ColumnStyle());
            Dock = DockStyle.Fill;
            // Nine auto-sized rows hold the eight labelled settings and the connect button. The
            // tenth row takes the leftover height, so the other rows stay packed at the top.
            RowCount = 10;
            for (int i = 0; i < 9; i++)
                RowStyles.Add(new RowStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            portNameComboBox = new ComboBox();
            // The port list is read only once, here, so a port plugged in later is not listed; the
            // box still accepts a typed name because it keeps the editable drop-down style.
            portNameComboBox.Items.AddRange(SerialPort.GetPortNames());
            portNameComboBox.Text = channel.PortName;
            portNameComboBox.TextChanged += new EventHandler(portNameComboBox_TextChanged);

            baudRateTextBox = new TextBox();
            baudRateTextBox.Text = channel.BaudRate.ToString();
            baudRateTextBox.TextChanged += new EventHandler(baudRateTextBox_TextChanged);

            dataBitsTextBox = new TextBox();
            dataBitsTextBox.Text = channel.DataBits.ToString();
            dataBitsTextBox.TextChanged += new EventHandler(dataBitsTextBox_TextChanged);

            parityComboBox = new ComboBox();
            // DropDownList lets the user pick only the listed enum values, so the handler's cast
            // never meets typed text.
            parityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            parityComboBox.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space });
            // The initial selection is set before the handler is attached, so building the panel
            // writes nothing back to the channel.
            parityComboBox.SelectedItem = channel.Parity;
            parityComboBox.SelectedIndexChanged += new EventHandler(parityComboBox_SelectedIndexChanged);

            stopBitsComboBox = new ComboBox();
            stopBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            stopBitsComboBox.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
            stopBitsComboBox.SelectedItem = channel.StopBits;
            stopBitsComboBox.SelectedIndexChanged += new EventHandler(stopBitsComboBox_SelectedIndexChanged);

            handshakingComboBox = new ComboBox();
            handshakingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            handshakingComboBox.Items.AddRange(new object[] { Handshake.None, Handshake.XOnXOff, Handshake.RequestToSend, Handshake.RequestToSendXOnXOff });
            handshakingComboBox.SelectedItem = channel.Handshaking;
            handshakingComboBox.SelectedIndexChanged += new EventHandler(handshakingComboBox_SelectedIndexChanged);

            charTimeoutTextBox = new TextBox();
            charTimeoutTextBox.Text = channel.CharTimeout.ToString();
            charTimeoutTextBox.TextChanged += new EventHandler(charTimeoutTextBox_TextChanged);

            status = new Label();
            status.Anchor = AnchorStyles.None;
            status.AutoSize = true;
            status.Text = "Inactive";

            connectButton = new Button();
            connectButton.Anchor = AnchorStyles.None;
            connectButton.AutoSize = true;
            connectButton.Text = "Connect";
            connectButton.Click += new EventHandler(connectButton_Click);

            AddRow(0, "Port", portNameComboBox);
            AddRow(1, "Baud Rate", baudRateTextBox);
            AddRow(2, "Data Bits", dataBitsTextBox);
            AddRow(3, "Parity", parityComboBox);
            AddRow(4, "Stop Bits", stopBitsComboBox);
            AddRow(5, "Handshaking", handshakingComboBox);
            AddRow(6, "Char Timeout (ms)", charTimeoutTextBox);
            AddRow(7, "Connection Status", status);
            Controls.Add(connectButton, 0, 8);
            SetColumnSpan(connectButton, 2);
        }

        void AddRow(int row, string text, Control control) {
            Label label = new Label();
            label.Anchor = AnchorStyles.None;
            label.AutoSize = true;
            label.Text = text;
            // Labels, such as the status label, keep their centred anchor instead of filling the
            // cell.
            if (!(control is Label))
                control.Dock = DockStyle.Fill;
            Controls.Add(label, 0, row);
            Controls.Add(control, 1, row);
        }

        private void portNameComboBox_TextChanged(object sender, EventArgs e) {
            try {
                // This runs on every keystroke, so each partial name is tried on the channel in
                // turn.
                channel.PortName = portNameComboBox.Text;
            }
            catch (Exception) {
                portNameComboBox.Text = channel.PortName;
            }
            // The node is updated on both paths, so it shows the name the channel actually holds.
            treeNode.Text = channel.PortName;
        }

        /// <summary>
        /// Text that does not parse, or that the port refuses, puts the channel's value back.
        /// </summary>
        private void baudRateTextBox_TextChanged(object sender, EventArgs e) {
            try {
                // Each keystroke is applied at once: selecting all the text and typing 19200 sets
                // 1, then 19, 192, 1920 and 19200. Emptying the box makes int.Parse throw, so the
                // box refills with the current rate.
                channel.BaudRate = int.Parse(baudRateTextBox.Text);
            }
            catch (Exception) {
                // Setting Text here raises TextChanged again, which parses the restored value and
                // assigns it to the channel once more.
                baudRateTextBox.Text = channel.BaudRate.ToString();
            }
        }

        private void dataBitsTextBox_TextChanged(object sender, EventArgs e) {
            try {
                // Works like the baud rate: a value that is rejected or does not parse puts the
                // channel's current data bits back in the box.
                channel.DataBits = int.Parse(dataBitsTextBox.Text);
            }
            catch (Exception) {
                dataBitsTextBox.Text = channel.DataBits.ToString();
            }
        }

        private void charTimeoutTextBox_TextChanged(object sender, EventArgs e) {
            try {
                // uint.Parse throws on a negative number such as -5, so the box goes back to the
                // current timeout.
                channel.CharTimeout = uint.Parse(charTimeoutTextBox.Text);
            }
            catch (Exception) {
                charTimeoutTextBox.Text = channel.CharTimeout.ToString();
            }
        }

        private void parityComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            channel.Parity = (Parity)parityComboBox.SelectedItem;
        }

        private void stopBitsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            channel.StopBits = (StopBits)stopBitsComboBox.SelectedItem;
        }

        private void handshakingComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            channel.Handshaking = (Handshake)handshakingComboBox.SelectedItem;
        }

        /// <summary>
        /// Connect throws when the port cannot open: the message is shown and the channel stays
        /// disconnected.
        /// </summary>
        private void connectButton_Click(object sender, EventArgs e) {
            // The branch follows the channel's own state rather than the button text.
            if (!channel.IsActive) {
                try {
                    channel.Connect();
                }
                catch (Exception ex) {
                    MessageBox.Show("SerialCommChannel Exception: " + ex.Message);
                }
            }
            else {
                channel.Disconnect();
            }

            // The state is read back after the attempt. A failed Connect leaves IsActive false, so
            // the settings stay editable and the button still says Connect.
            bool connected = channel.IsActive;
            portNameComboBox.Enabled = !connected;
            baudRateTextBox.Enabled = !connected;
            dataBitsTextBox.Enabled = !connected;
            parityComboBox.Enabled = !connected;
            stopBitsComboBox.Enabled = !connected;
            handshakingComboBox.Enabled = !connected;
            charTimeoutTextBox.Enabled = !connected;
            status.Text = connected ? "Connected" : "Inactive";
            connectButton.Text = connected ? "Disconnect" : "Connect";
        }
    }
}
