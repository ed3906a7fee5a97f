/*
 * Builds a two-column form that edits a Modbus TCP server's name and address and writes each edit
 * straight back to the server. The name box also renames the tree node and the main panel, so they
 * match what is typed. The address box keeps only text that parses as a byte and otherwise puts
 * back the stored address.
 */
using System;
using System.Windows.Forms;

namespace Selnorix
{
	class ModbusTcpServerPropertiesPanel : TableLayoutPanel
	{
		private Label serverNameLabel;
		private TextBox serverNameTextBox;
		private Label addrLabel;

		private Protocols.ModbusTcp.ModbusTcpServer server;
		private TreeNode treeNode;
		private ModbusTcpServerMainPanel mainPanel;
		private TextBox addrTextBox;

		public ModbusTcpServerPropertiesPanel(Protocols.ModbusTcp.ModbusTcpServer server, TreeNode treeNode, ModbusTcpServerMainPanel mainPanel)
		{
			ColumnCount = 2;
			ColumnStyles.Add(new ColumnStyle());
			ColumnStyles.Add(new ColumnStyle());
			Dock = DockStyle.Fill;
			RowCount = 3;
			RowStyles.Add(new RowStyle(SizeType.AutoSize));
			RowStyles.Add(new RowStyle(SizeType.AutoSize));
			// The two auto-sized rows hold the fields, and the third row takes the rest of the
			// height, which keeps the fields at the top.
			RowStyles.Add(new RowStyle(SizeType.Percent, 100));

			this.server = server;
			this.treeNode = treeNode;
			this.mainPanel = mainPanel;

			serverNameLabel = new Label();
			serverNameLabel.Anchor = AnchorStyles.None;
			serverNameLabel.AutoSize = true;
			serverNameLabel.Text = @"Device Name";

			serverNameTextBox = new TextBox();
			serverNameTextBox.Anchor = AnchorStyles.None;
			serverNameTextBox.Text = server.Name;
			// The handler is attached only after the current name is filled in, so loading the
			// form does not fire it.
			serverNameTextBox.TextChanged += new System.EventHandler(serverNameTextBox_TextChanged);

			addrLabel = new Label();
			addrLabel.Anchor = AnchorStyles.None;
			addrLabel.AutoSize = true;
			addrLabel.Text = @"Address";

			addrTextBox = new TextBox();
			addrTextBox.Anchor = AnchorStyles.None;
			addrTextBox.Text = this.server.Address.ToString();
			// The same order applies here: the stored address is shown before the handler is
			// attached, so the initial text does not go through the parse.
			addrTextBox.TextChanged += new System.EventHandler(this.addrTextBox_TextChanged);

			Controls.Add(serverNameLabel, 0, 0);
			Controls.Add(serverNameTextBox, 1, 0);
			Controls.Add(addrLabel, 0, 1);
			Controls.Add(addrTextBox, 1, 1);
		}

		/// <summary>
		/// Any text byte.Parse rejects, including an empty box or a value past 255, is replaced at
		/// once with the stored address; that reassignment raises TextChanged again but parses, so
		/// it stops there.
		/// </summary>
		private void addrTextBox_TextChanged(object sender, EventArgs e)
		{
			try
			{
				server.Address = byte.Parse(addrTextBox.Text);
			}
			catch (Exception )
			{
				addrTextBox.Text = server.Address.ToString();
			}
		}

		private void serverNameTextBox_TextChanged(object sender, EventArgs e)
		{
			treeNode.Text = serverNameTextBox.Text;
			this.mainPanel.Text = serverNameTextBox.Text;
			server.Name = serverNameTextBox.Text;
		}
	}
}
