/*
 * Drives a Modbus/TCP slave end to end and checks its protocol rules. The first test builds a
 * channel and server through the main form's handlers, listens on a free port, plays the master
 * over a real socket, then checks the line monitor and that removing the channel stops its thread
 * and drops its tab. The rule tests skip sockets: a RecordingChannel hands frames straight to the
 * server and keeps its replies, and ModbusTcpDriver.Process is checked alone against malformed
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Protocols;
using Protocols.ModbusTcp;
using Xunit;

namespace Selnorix.Tests
{
    public class ModbusTcpTests
    {
        [Fact]
        public void ServerOnTcpIpChannelAnswersMaster()
        {
            using (SelnorixMainForm form = new SelnorixMainForm())
            {
                form.Show();
                TreeView tree = Ui.Field<TreeView>(form, "selnorixTreeView");
                Ui.Call(form, "addTcpIpChannelMenuItem_Click", null, EventArgs.Empty);
                TreeNode channelNode = tree.Nodes[0].Nodes[0];
                TcpIpCommChannelController channelController = (TcpIpCommChannelController)channelNode.Tag;
                TCPIPCommChannel channel = channelController.Channel;

                channelNode.ContextMenuStrip.Items[0].PerformClick(); // Add Modbus/TCP Server
                TreeNode serverNode = channelNode.Nodes[0];
                Assert.Equal("Modbus/TCP Slave", serverNode.Text);
                ModbusTcpServerMainPanel serverPanel = (ModbusTcpServerMainPanel)((SelnorixNode)serverNode.Tag).MainPanel;
                Assert.Same(Ui.Field<TabControl>(channelController, "innerTabControl"), serverPanel.Parent);
                ModbusTcpServer server = Ui.Field<ModbusTcpServer>(serverNode.Tag, "server");
                TextBox address = Ui.Field<TextBox>(((SelnorixNode)serverNode.Tag).PropertiesPanel, "addrTextBox");
                address.Text = "300"; // past a byte: the box puts back the address
                // Both the text box and the server keep the earlier address 1.
                Assert.Equal("1", address.Text);
                Assert.Equal(1, server.Address);

                // The Add Point buttons' handlers, as a click on the hidden pages would run them.
                for (int i = 0; i < 3; i++) Ui.Call(Ui.Field<object>(serverPanel, "coilsTab"), "addPointButton_Click", null, EventArgs.Empty);
                for (int i = 0; i < 2; i++) Ui.Call(Ui.Field<object>(serverPanel, "holdingRegistersTab"), "addPointButton_Click", null, EventArgs.Empty);
                // Coils 0 and 2 on and coil 1 off give the status byte 0b101, the 0x05 the first
                // reply expects.
                server.CoilMap[0].State = true;
                server.CoilMap[2].State = true;
                server.HoldingRegisterMap[0].Value = 0x0102;

                tree.SelectedNode = channelNode;
                TcpIpChannelPropertiesPanel properties = (TcpIpChannelPropertiesPanel)channelController.PropertiesPanel;
                Assert.Same(properties, Ui.Field<TabPage>(form, "propertiesTabPage").Controls[0]);
                int port = Ui.FreePort();
                Ui.Field<TextBox>(properties, "tcpPortTextBox").Text = port.ToString();
                Ui.Field<Button>(properties, "connectButton").PerformClick();
                Assert.Equal(TCPIPCommChannel.ConnectionStatus.Listening, channel.Status);
                Assert.True(Ui.Field<Thread>(channel, "listeningThread").IsBackground);

                // The channel listens on every address of the host, not only on LocalIpAddress.
                Assert.NotEqual("127.0.0.2", channel.LocalIpAddress);
                using (TcpClient master = new TcpClient("127.0.0.2", port))
                {
                    NetworkStream stream = master.GetStream();
                    // The connection is accepted off the UI thread, so the test pumps messages
                    // until the node and status label show it.
                    Assert.True(Ui.PumpUntil(() => channelNode.ImageIndex == 11));
                    Assert.Equal("Connected", Ui.Field<Label>(properties, "status").Text);

                    // Each frame opens with the Modbus/TCP header: transaction id, protocol id 0,
                    // a length counting the bytes after it, then unit 1. Reading coils 0..2
                    // (function 1) returns length 4: unit, function, byte count 1 and status 0x05.
                    Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 4, 1, 1, 1, 0x05 },
                        Ui.Exchange(stream, 0, 1, 0, 0, 0, 6, 1, 1, 0, 0, 0, 3));
                    // Two registers from 0 come back as four bytes, high byte first: 0x0102, then
                    // 0.
                    Assert.Equal(new byte[] { 0, 2, 0, 0, 0, 7, 1, 3, 4, 0x01, 0x02, 0, 0 },
                        Ui.Exchange(stream, 0, 2, 0, 0, 0, 6, 1, 3, 0, 0, 0, 2));
                    // Function 6 writes 0x1234 to register 1 and is answered by an echo of the
                    // request; the next read shows it stored.
                    byte[] write = { 0, 3, 0, 0, 0, 6, 1, 6, 0, 1, 0x12, 0x34 };
                    Assert.Equal(write, Ui.Exchange(stream, write));
                    Assert.Equal(new byte[] { 0, 4, 0, 0, 0, 5, 1, 3, 2, 0x12, 0x34 },
                        Ui.Exchange(stream, 0, 4, 0, 0, 0, 6, 1, 3, 0, 1, 0, 1));
                }

                // The monitor logs each frame as hex bytes, each followed by a space, with "-->"
                // for received and "<--" for sent.
                LineMonitorTab monitor = (LineMonitorTab)Ui.Field<TabControl>(channelController, "innerTabControl").TabPages[0];
                string[] lines = Ui.Field<RichTextBox>(monitor, "rawTextBox").Lines;
                Assert.Equal("--> 00 01 00 00 00 06 01 01 00 00 00 03 ", lines[0]);
                Assert.Equal("<-- 00 01 00 00 00 04 01 01 01 05 ", lines[1]);

                // With a second channel added, removal must leave exactly that other node and one
                // tab.
                Ui.Call(form, "addTcpIpChannelMenuItem_Click", null, EventArgs.Empty); // a second channel stays
                channelNode.ContextMenuStrip.Items[2].PerformClick(); // Remove channel adaptor
                Assert.True(Ui.PumpUntil(() => !Ui.Field<Thread>(channel, "listeningThread").IsAlive));
                Assert.False(channel.IsActive);
                Assert.NotSame(channelNode, Assert.Single(tree.Nodes[0].Nodes));
                TabControl mainTabControl = Ui.Field<TabControl>(form, "mainTabControl");
                Assert.Equal(1, mainTabControl.TabCount);
                Assert.True(mainTabControl.SelectedTab.Visible);
            }
        }
    }
}

namespace Selnorix.Tests
{
    public class ModbusTcpRuleTests
    {
        /// <summary>
        /// Each of the four maps gets points at 0 and 1, so address 2 is the first out of range.
        /// The server answers what the channel receives, so its returned reference is not needed.
        /// </summary>
        static ModbusTcpServer ServerWithPoints(RecordingChannel channel)
        {
            ModbusTcpServer server = new ModbusTcpServer(1, "Modbus/TCP Slave", channel);
            for (ushort i = 0; i < 2; i++)
            {
                server.CoilMap.Add(new Coil(i, "", false));
                server.DiscreteInputMap.Add(new DiscreteInput(i, "", false));
                server.HoldingRegisterMap.Add(new HoldingRegister(i, "", 0));
                server.InputRegisterMap.Add(new InputRegister(i, "", 0));
            }
            return server;
        }

        /// <summary>
        /// In the first six cases the request reaches past address 1 and expects Modbus code 2,
        /// illegal data address; function 15 expects code 1, illegal function.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 2, 2)] // read coils 1..2 of 0..1
        [InlineData(2, 0, 3, 2)] // read discrete inputs 0..2
        [InlineData(3, 2, 1, 2)] // read holding register 2
        [InlineData(4, 0, 3, 2)] // read input registers 0..2
        [InlineData(5, 2, 0xFF00, 2)] // write coil 2
        [InlineData(6, 2, 7, 2)] // write holding register 2
        [InlineData(15, 0, 1, 1)] // write multiple coils: not supported
        public void ExceptionReplies(byte function, ushort start, ushort countOrValue, byte exception)
        {
            RecordingChannel channel = new RecordingChannel();
            ServerWithPoints(channel);

            // Start and count or value go high byte first: for case 5, 0xFF00 becomes 0xFF, 0x00.
            channel.Receive(0, 9, 0, 0, 0, 6, 1, function, (byte)(start >> 8), (byte)start, (byte)(countOrValue >> 8), (byte)countOrValue);

            // The reply echoes transaction 9, has length 3 (unit, function, code) and sets the
            // function's high bit: 6 becomes 0x86.
            Assert.Equal(new byte[] { 0, 9, 0, 0, 0, 3, 1, (byte)(function | 0x80), exception }, Assert.Single(channel.Sent));
        }

        [Fact]
        public void RequestForAnotherSlaveGetsNoReply()
        {
            RecordingChannel channel = new RecordingChannel();
            ServerWithPoints(channel);

            // Unit 2 is not the server's address 1, so nothing goes on the line.
            channel.Receive(0, 1, 0, 0, 0, 6, 2, 1, 0, 0, 0, 1);

            Assert.Empty(channel.Sent);
        }

        [Fact]
        public void TruncatedFrameIsNull()
        {
            byte[] request = { 0, 1, 0, 0, 0, 6, 1, 3, 0, 0, 0, 1 };
            byte[] truncated = new byte[request.Length - 1];
            Array.Copy(request, truncated, truncated.Length);
            // Write single coil takes only 0xFF00 or 0x0000 as its value; 0x1200 is neither.
            byte[] coilNeitherOnNorOff = { 0, 1, 0, 0, 0, 6, 1, 5, 0, 0, 0x12, 0x00 };

            // A complete read request gives a result, while the frame missing its last byte and
            // the bad coil value give null.
            Assert.NotNull(ModbusTcpDriver.Process(request, 0, request.Length));
            Assert.Null(ModbusTcpDriver.Process(truncated, 0, truncated.Length));
            Assert.Null(ModbusTcpDriver.Process(coilNeitherOnNorOff, 0, coilNeitherOnNorOff.Length));
        }
    }
}
