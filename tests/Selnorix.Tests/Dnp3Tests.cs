/*
 * Checks the DNP3 stack both end to end and layer by layer. One test drives the main form as a
 * user would: it adds a TCP/IP channel and a server, edits points in the grids, connects, and then
 * talks to the server over a real socket as a master, comparing whole frames. The layer tests feed
 * frames built by Dnp3Master into a RecordingChannel and check what the data link, transport and
 * application layers deliver or send. The server rule tests send requests to a Server and compare
 * the application bytes of its replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Protocols;
using Protocols.DNP3;
using Xunit;

namespace Selnorix.Tests
{
    public class Dnp3Tests
    {
        /// <summary>
        /// This is an application request: control 0xC0 (FIR, FIN, sequence 0), function 0x01 read,
        /// object group 60 variation 1 (class 0 data), qualifier 0x06 (all points).
        /// </summary>
        static readonly byte[] ReadClass0 = { 0xC0, 0x01, 0x3C, 0x01, 0x06 };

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

                channelNode.ContextMenuStrip.Items[1].PerformClick(); // Add DNP3 Server
                TreeNode serverNode = channelNode.Nodes[0];
                Assert.Equal("DNP3 Server", serverNode.Text);
                DNP3ServerController serverController = (DNP3ServerController)serverNode.Tag;
                DNP3ServerMainPanel serverPanel = (DNP3ServerMainPanel)serverController.MainPanel;
                Assert.Same(Ui.Field<TabControl>(channelController, "innerTabControl"), serverPanel.Parent);
                Server server = serverController.Server;

                tree.SelectedNode = serverNode;
                // Typing the address in the properties panel must reach the server itself, as the
                // assert checks. The master below addresses its frames to 4.
                Ui.Field<TextBox>(serverController.PropertiesPanel, "addrTextBox").Text = "4";
                Assert.Equal(4, server.Addr);
                // Two binary inputs (indices 0 and 1) and one analog input (index 0) produce the
                // ranges expected in the class 0 response.
                for (int i = 0; i < 2; i++) Ui.Call(Ui.Field<object>(serverPanel, "binpanel"), "addButton_Click", null, EventArgs.Empty);
                Ui.Call(Ui.Field<object>(serverPanel, "ainpanel"), "addPointButton_Click", null, EventArgs.Empty);
                Ui.Field<TabControl>(form, "mainTabControl").SelectedTab = channelController.MainPanel;
                Ui.Field<TabControl>(channelController, "innerTabControl").SelectedTab = serverPanel;
                DataGridView grid = Ui.Field<DataGridView>(Ui.Field<object>(serverPanel, "binpanel"), "dgv");
                grid.CurrentCell = grid.Rows[1].Cells[2]; // State
                Assert.True(grid.BeginEdit(true));
                ((ComboBox)grid.EditingControl).SelectedItem = 1;
                // Moving the current cell commits the edit, which puts the new state into the
                // bound point and records one event.
                grid.CurrentCell = grid.Rows[0].Cells[1];
                Assert.Equal(1, server.BinaryInputsMap[1].State);
                Assert.Equal(1, Ui.Field<System.Collections.ArrayList>(server, "eventList").Count);
                server.AnalogInputs16Map[0].Value = 1000;

                tree.SelectedNode = channelNode;
                int port = Ui.FreePort();
                Ui.Field<TextBox>(channelController.PropertiesPanel, "tcpPortTextBox").Text = port.ToString();
                Ui.Field<Button>(channelController.PropertiesPanel, "connectButton").PerformClick();

                using (TcpClient master = new TcpClient(channelController.Channel.LocalIpAddress, port))
                {
                    NetworkStream stream = master.GetStream();
                    // A reset link states frame from master 3 to outstation 4 must come back as an
                    // ACK from 4 to 3 with no user data.
                    Assert.Equal(Dnp3Master.Frame(Dnp3Master.Ack, 3, 4), Ui.Exchange(stream, Dnp3Master.Frame(Dnp3Master.ResetLink, 4, 3)));
                    // IIN byte 0x80 is the restart bit, still set because nothing has cleared it.
                    // Binary input flag 0x01 means online, 0x81 adds state 1, and 0xE8, 0x03 is
                    // 1000 in little-endian order.
                    Assert.Equal(Dnp3Master.Frame(Dnp3Master.Response, 3, 4,
                            0xC0, 0xC0, 0x81, 0x80, 0x00,           // transport, control, response, IIN: Restart
                            0x01, 0x02, 0x00, 0x00, 0x01, 0x01, 0x81, // binary inputs 0..1 with status
                            0x1E, 0x02, 0x00, 0x00, 0x00, 0x01, 0xE8, 0x03), // 16-bit analog input 0: 1000
                        Ui.Exchange(stream, Dnp3Master.Request(4, ReadClass0)));
                    // This is a sequence 1 read of class 1. The reply control 0xE1 sets CON
                    // because the reply carries events, and its one event is the grid edit of
                    // input 1, with qualifier 0x17 (one-octet count and index).
                    Assert.Equal(Dnp3Master.Frame(Dnp3Master.Response, 3, 4, 0xC0, 0xE1, 0x81, 0x80, 0x00,
                            0x02, 0x01, 0x17, 0x01, 0x01, 0x81), // one binary input change event: index 1, state 1
                        Ui.Exchange(stream, Dnp3Master.Request(4, 0xC1, 0x01, 0x3C, 0x02, 0x06)));
                }
                // Waiting lets the listening thread end before the form is disposed.
                Ui.Field<Button>(channelController.PropertiesPanel, "connectButton").PerformClick(); // Disconnect
                Assert.True(Ui.PumpUntil(() => !Ui.Field<Thread>(channelController.Channel, "listeningThread").IsAlive));
            }
        }
    }

    public class Dnp3LayerTests
    {
        static readonly byte[] Twenty = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };

        [Fact]
        public void CrcMatchesDnp3CheckValue()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // CRC-16/DNP of "123456789" is 0xEA82; the value comes byte-swapped, as it is sent.
            Assert.Equal(0x82EA, CrcCalculator.crc(check));
            // The offset and count select the nine digits after the two-byte prefix, so the result
            // matches the whole-array call.
            Assert.Equal(0x82EA, CrcCalculator.crc(Encoding.ASCII.GetBytes("xx123456789"), 2, 9));
        }

        [Fact]
        public void DataLinkLayerDeliversOnlyGoodFramesForItsAddress()
        {
            RecordingChannel channel = new RecordingChannel();
            DataLinkLayer link = new DataLinkLayer(4, channel);
            List<byte[]> delivered = new List<byte[]>();
            link.MessageReceivedEvent += (s, e) => delivered.Add(e.Message);

            byte[] good = Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 4, 3, Twenty);
            channel.Receive(good);
            // The twenty bytes arrive as a 16-byte block and a 4-byte block, each with its CRC.
            // The handler gets them joined with the CRCs removed, and the unconfirmed frame gets
            // no ACK.
            Assert.Equal(Twenty, Assert.Single(delivered));

            byte[] badCrc = (byte[])good.Clone();
            // Flipping the last byte breaks the CRC of the final 4-byte block, so this frame is
            // dropped like the one for address 5, and neither gets a reply.
            badCrc[good.Length - 1] ^= 0xFF;
            channel.Receive(badCrc);
            channel.Receive(Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 5, 3, Twenty));
            Assert.Single(delivered);

            channel.Receive(Dnp3Master.Frame(Dnp3Master.ResetLink, 4, 3));
            // The reset just before makes FCB 1 the expected next value, so the first copy is
            // accepted.
            byte[] confirmed = Dnp3Master.Frame(0xF3, 4, 3, 7); // User Data/CONFIRM, FCV, FCB 1
            channel.Receive(confirmed);
            channel.Receive(confirmed); // the repeat's data is dropped, its ACK sent again
            channel.Receive(Dnp3Master.Frame(Dnp3Master.TestLink, 4, 3)); // FCB 0, the next one
            byte[] ack = Dnp3Master.Frame(Dnp3Master.Ack, 3, 4);
            // There are four ACKs: one each for the reset, the confirmed frame, its repeat and the
            // test link frame.
            Assert.Equal(new[] { ack, ack, ack, ack }, channel.Sent);
            Assert.Equal(new byte[] { 7 }, delivered[1]);
            Assert.Equal(2, delivered.Count);
        }

        [Fact]
        public void DataLinkLayerSendsUserDataInBlocksOf16WithCrcs()
        {
            RecordingChannel channel = new RecordingChannel();
            DataLinkLayer link = new DataLinkLayer(4, channel);
            // An unconfirmed send uses control 0x44, so it equals the frame that Dnp3Master builds
            // with that control.
            link.send(Twenty, 0, Twenty.Length, 3, false);

            byte[] frame = Assert.Single(channel.Sent);
            // The frame holds 10 header bytes with CRC, 16 data bytes plus 2 CRC, then the last 4
            // data bytes plus 2 CRC: 34 bytes.
            Assert.Equal(10 + 16 + 2 + 4 + 2, frame.Length);
            Assert.Equal(Dnp3Master.Frame(Dnp3Master.Response, 3, 4, Twenty), frame);

            // Confirmed frames: the frame count bit toggles from one to the next.
            link.send(Twenty, 0, 1, 3, true);
            link.send(Twenty, 0, 1, 3, true);
            // 0x73 and 0x53 differ only in the FCB bit: the first confirmed frame sends FCB 1 and
            // the second sends FCB 0, and both carry FCV and function 3.
            Assert.Equal(new byte[] { 0x73, 0x53 }, channel.Sent.Skip(1).Select(f => f[3]));
        }

        [Fact]
        public void TransportLayerJoinsTwoSegments()
        {
            RecordingChannel channel = new RecordingChannel();
            TransportLayer transport = new TransportLayer(channel); // its own data link layer, address 0
            // The frames below go to address 4, so this setting must reach the inner data link
            // layer for any of them to be delivered.
            transport.Addr = 4;
            byte[] message = null;
            transport.DataReceivedFromTransportLayerEvent += (s, e) => message = e.Data;

            channel.Receive(Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 4, 3, 0x40, 1, 2, 3)); // FIR, sequence 0
            channel.Receive(Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 4, 3, 0x01, 4)); // sequence 1
            // The repeated sequence 1 must be dropped; joining it would give 1, 2, 3, 4, 4, 5.
            channel.Receive(Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 4, 3, 0x01, 4)); // its repeat
            Assert.Null(message);
            channel.Receive(Dnp3Master.Frame(Dnp3Master.UnconfirmedUserData, 4, 3, 0x82, 5)); // FIN, sequence 2

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, message);
        }

        [Theory]
        [InlineData(0x81)] // response
        [InlineData(0x82)] // unsolicited response
        public void ApplicationLayerReadsRanges(byte function)
        {
            // The header is the control byte, the function and two IIN bytes. The binary object
            // has qualifier 0x00, start 2 and stop 3, then flags 0x81 (state 1) and 0x01 (state
            // 0). The analog object has qualifier 0x01, where start and stop 0x10, 0x02 read
            // little-endian as 528, then flag 0x01 and value 0xE8, 0x03, which is 1000.
            byte[] response = { 0xC0, function, 0x00, 0x00,
                0x01, 0x02, 0x00, 0x02, 0x03, 0x81, 0x01,              // binary inputs 2..3, 8-bit range
                0x1E, 0x02, 0x01, 0x10, 0x02, 0x10, 0x02, 0x01, 0xE8, 0x03 }; // analog input 528, 16-bit range

            ApplicationMessage message = ApplicationLayer.Process(response, 0, response.Length);

            Assert.Equal((ApplFunctionCodes)function, message.fc);
            BinaryInput[] binaries = (BinaryInput[])message.objects[0].Data;
            Assert.Equal(new uint[] { 2, 3 }, new[] { binaries[0].ID, binaries[1].ID });
            Assert.Equal(new[] { 1, 0 }, new[] { binaries[0].State, binaries[1].State });
            AnalogInput16 analog = Assert.Single((AnalogInput16[])message.objects[1].Data);
            Assert.Equal(528u, analog.ID);
            Assert.Equal(1000, analog.Value);
        }

        [Theory]
        [InlineData(new byte[] { 0xC0, 0x81, 0x00, 0x00, 0x01, 0x02, 0x00, 0x00, 0x03, 0x81 })] // 4 points, 1 octet
        [InlineData(new byte[] { 0xC0, 0x01, 0x3C, 0x01, 0x17 })] // qualifier 0x17 is not read
        public void ApplicationLayerRejectsMalformedMessages(byte[] message)
        {
            Assert.Throws<ParsingException>(() => ApplicationLayer.Process(message, 0, message.Length));
        }
    }

    public class Dnp3ServerRuleTests
    {
        readonly RecordingChannel channel = new RecordingChannel();
        readonly Server server;

        /// <summary>
        /// xUnit runs this constructor for each test, so events and IIN bits do not carry over from
        /// one test to the next.
        /// </summary>
        public Dnp3ServerRuleTests()
        {
            server = new Server(4, channel);
            server.BinaryInputsMap.Add(new BinaryInput(0, "", false, EventClasses.Class1));
            server.BinaryInputsMap.Add(new BinaryInput(1, "", false, EventClasses.Class0));
        }

        /// <summary>The reply of one segment, without the transport header.</summary>
        byte[] Ask(params byte[] application)
        {
            byte[] reply = AskLong(application);
            Assert.Single(channel.Sent);
            return reply;
        }

        /// <summary>A response of several segments, without the transport headers.</summary>
        byte[] AskLong(params byte[] application)
        {
            channel.Sent.Clear();
            channel.Receive(Dnp3Master.Request(4, application));
            // UserData drops the link header and the block CRCs, and Skip(1) drops each frame's
            // transport header byte, so the application bytes of the segments are joined in order.
            return channel.Sent.SelectMany(f => Dnp3Master.UserData(f).Skip(1)).ToArray();
        }

        [Fact]
        public void ChangedInputIsReadOnceAsClassEvent()
        {
            // Although input 0 makes time stamps, the event below is reported as group 2 variation
            // 1, which has no time.
            server.BinaryInputsMap[0].GenerateTimeStamp = true;
            server.BinaryInputsMap[0].State = 1;
            server.BinaryInputsMap[1].State = 1; // Class0: no event

            byte[] readClasses123 = { 0xC1, 0x01, 0x3C, 0x02, 0x06, 0x3C, 0x03, 0x06, 0x3C, 0x04, 0x06 };
            // The reply has control 0xE1, which asks for a confirm, the IIN restart bit, then one
            // event: qualifier 0x17, count 1, index 0, flags 0x81.
            Assert.Equal(new byte[] { 0xE1, 0x81, 0x80, 0x00, 0x02, 0x01, 0x17, 0x01, 0x00, 0x81 }, Ask(readClasses123));
            channel.Sent.Clear();
            channel.Receive(Dnp3Master.Request(4, 0xC1, 0x00)); // the master's confirm gets no answer
            Assert.Empty(channel.Sent);
            // After the confirm, the same read returns only the header, so the event has been
            // removed.
            Assert.Equal(new byte[] { 0xC1, 0x81, 0x80, 0x00 }, Ask(readClasses123));
        }

        [Fact]
        public void ResponsesKeepTo8BitIndicesAndOneOctetCounts()
        {
            for (ushort i = 0; i < 700; i++) server.AnalogInputs16Map.Add(new AnalogInput16(i, ""));
            byte[] class0 = AskLong(0xC1, 0x01, 0x3C, 0x01, 0x06);
            // Skip(11) passes the 4-byte header and the 7-byte binary object. The analog object
            // uses an 8-bit start 0 and stop 0xFF, so only 256 of the 700 inputs are reported.
            Assert.Equal(new byte[] { 0x1E, 0x02, 0x00, 0x00, 0xFF }, class0.Skip(11).Take(5));
            // The length is 4 + 7 + 5 + 256 points of 3 bytes (a flag and a 16-bit value), which
            // is 784.
            Assert.Equal(4 + 7 + 5 + 256 * 3, class0.Length);

            // Each assignment flips the state, starting with 1 at i = 1, so class 1 gets 300
            // change events.
            for (int i = 1; i <= 300; i++) server.BinaryInputsMap[0].State = i % 2;
            byte[] readClass1 = { 0xC2, 0x01, 0x3C, 0x02, 0x06 };
            byte[] events = AskLong(readClass1);
            // The count byte 255 caps the first reply at 255 events, each taking an index byte and
            // a flag byte.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x17, 255 }, events.Skip(4).Take(4));
            Assert.Equal(4 + 4 + 255 * 2, events.Length);
            // The next read, with no confirm in between, has count 45: the 300 - 255 events that
            // were left over.
            Assert.Equal(45, AskLong(readClass1)[7]);
        }

        [Fact]
        public void WriteOfIinIndex7ClearsRestart()
        {
            // This is a write (function 0x02) to group 80 variation 1, qualifier 0x00, start and
            // stop 7, value 0, and the reply already shows IIN 0x00.
            Assert.Equal(new byte[] { 0xC2, 0x81, 0x00, 0x00 }, Ask(0xC2, 0x02, 0x50, 0x01, 0x00, 0x07, 0x07, 0x00));
            Assert.Equal(new byte[] { 0xC3, 0x81, 0x00, 0x00 }, Ask(0xC3, 0x01, 0x3C, 0x02, 0x06));
        }

        [Fact]
        public void OtherFunctionSetsBadFunction()
        {
            // Function 0x03 on group 12 gets IIN 0x80 0x01: the restart bit stays and the
            // bad-function bit is added.
            Assert.Equal(new byte[] { 0xC4, 0x81, 0x80, 0x01 }, Ask(0xC4, 0x03, 0x0C, 0x01, 0x00, 0x00, 0x00));
            // The bad-function bit lasts for that one reply only. Restart stays set because
            // nothing has written it.
            Assert.Equal(new byte[] { 0xC5, 0x81, 0x80, 0x00 }, Ask(0xC5, 0x01, 0x3C, 0x02, 0x06));
        }
    }
}
