/*
 * Tests the serial channel over a socat pseudo-terminal pair instead of a real port. The first
 * test builds a serial channel and DNP3 server through the main form, points the channel at one
 * end, writes a request from the other end and reads the reply, then checks the line monitor and
 * removal. The second test checks that the properties panel restores bad input and locks its
 * fields while connected. PtyPair must be created before the channel opens its end and disposed
 * after.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Protocols;
using Protocols.DNP3;
using Xunit;

namespace Selnorix.Tests
{
    /// <summary>
    /// The serial line's stand-in: a socat pty pair. The channel opens one end (with the
    /// stubs/ modem-line shim preloaded); the test plays the master on the other.
    /// </summary>
    sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// The socat process holds both pseudo-terminals open; killing it in Dispose removes them.
        /// </summary>
        readonly Process socat;
        public readonly string ChannelEnd, MasterEnd;

        public PtyPair()
        {
            // A fresh directory per pair keeps the two links from colliding with another run's.
            string dir = Path.Combine(Path.GetTempPath(), "selnorix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ChannelEnd = Path.Combine(dir, "channel");
            MasterEnd = Path.Combine(dir, "master");
            // Raw mode with echo off passes bytes unchanged and sends nothing back to the writer.
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + ChannelEnd + " pty,raw,echo=0,link=" + MasterEnd) { UseShellExecute = false });
            // Socat creates the links asynchronously, so this waits up to five seconds for both.
            Assert.True(Ui.PumpUntil(() => File.Exists(ChannelEnd) && File.Exists(MasterEnd), 5000));
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }

    public class SerialChannelTests
    {
        [Fact]
        public void Dnp3ServerOnSerialChannelAnswersMaster()
        {
            using (PtyPair line = new PtyPair())
            using (SelnorixMainForm form = new SelnorixMainForm())
            {
                form.Show();
                TreeView tree = Ui.Field<TreeView>(form, "selnorixTreeView");
                Ui.Call(form, "addSerialChannel", null, EventArgs.Empty);
                TreeNode channelNode = tree.Nodes[0].Nodes[0];
                SerialCommChannelController controller = (SerialCommChannelController)channelNode.Tag;
                SerialCommChannel channel = controller.Channel;
                // Adding the channel puts its main panel as the first page of the main tab
                // control.
                Assert.Same(controller.MainPanel, Ui.Field<TabControl>(form, "mainTabControl").TabPages[0]);

                tree.SelectedNode = channelNode;
                // Setting the port name also renames the tree node, as the next assertion checks.
                Ui.Field<ComboBox>(controller.PropertiesPanel, "portNameComboBox").Text = line.ChannelEnd;
                Assert.Equal(line.ChannelEnd, channelNode.Text);
                Ui.Field<Button>(controller.PropertiesPanel, "connectButton").PerformClick();
                Assert.True(channel.IsActive);

                channelNode.ContextMenuStrip.Items[0].PerformClick(); // Add DNP3 Server
                DNP3ServerController serverController = (DNP3ServerController)channelNode.Nodes[0].Tag;
                // Adds one binary input and one 16-bit analog input; the analog value 0x0203 ends
                // the expected reply as 0x03, 0x02, low byte first.
                Ui.Call(Ui.Field<object>(serverController.MainPanel, "binpanel"), "addButton_Click", null, EventArgs.Empty);
                Ui.Call(Ui.Field<object>(serverController.MainPanel, "ainpanel"), "addPointButton_Click", null, EventArgs.Empty);
                serverController.Server.AnalogInputs16Map[0].Value = 0x0203;

                byte[] expected = Dnp3Master.Frame(Dnp3Master.Response, 3, 0,
                    0xC0, 0xC0, 0x81, 0x80, 0x00, 0x01, 0x02, 0x00, 0x00, 0x00, 0x01,
                    0x1E, 0x02, 0x00, 0x00, 0x00, 0x01, 0x03, 0x02);
                using (FileStream master = new FileStream(line.MasterEnd, FileMode.Open, FileAccess.ReadWrite))
                {
                    byte[] request = Dnp3Master.Request(0, 0xC0, 0x01, 0x3C, 0x01, 0x06);
                    master.Write(request, 0, request.Length);
                    master.Flush();
                    // Mono never raises SerialPort.DataReceived: raise the channel's handler.
                    Ui.Call(channel, "port_DataReceived", Ui.Field<SerialPort>(channel, "port"), null);

                    // Read blocks, so it runs on the thread pool while the UI thread keeps
                    // pumping; the test gives it three seconds to fill the buffer exactly.
                    byte[] reply = new byte[expected.Length];
                    int n = 0;
                    Task reading = Task.Run(() => { while (n < reply.Length) n += master.Read(reply, n, reply.Length - n); });
                    Assert.True(Ui.PumpUntil(() => reading.IsCompleted, 3000));
                    Assert.Equal(expected, reply);
                }
                // The channel shows what it sent while it still holds the port: wait for it.
                RichTextBox monitor = Ui.Field<RichTextBox>(Ui.Field<TabControl>(controller, "mainPanel_innerTabControl").TabPages[0], "rawTextBox");
                // The expected monitor line is "<-- " then each byte as two uppercase hex digits
                // and a space.
                string sent = "<-- " + string.Concat(expected.Select(b => b.ToString("X2") + " "));
                Assert.True(Ui.PumpUntil(() => monitor.Lines.Contains(sent)));

                // On this channel's menu the remove entry is item 1, not 2 as on the TCP/IP one.
                channelNode.ContextMenuStrip.Items[1].PerformClick(); // Remove channel adaptor
                Assert.False(channel.IsActive);
                Assert.Empty(tree.Nodes[0].Nodes);
            }
        }

        [Fact]
        public void PropertiesPanelPutsBackBadTextAndLocksWhileConnected()
        {
            using (PtyPair line = new PtyPair())
            {
                SerialCommChannel channel = new SerialCommChannel(line.ChannelEnd);
                SerialChannelPropertiesPanel panel = new SerialChannelPropertiesPanel(channel, new TreeNode());
                TextBox baudRate = Ui.Field<TextBox>(panel, "baudRateTextBox");
                TextBox charTimeout = Ui.Field<TextBox>(panel, "charTimeoutTextBox");

                // "fast" is not a number, so the box goes back to the last accepted 19200; "-5" is
                // refused and the box shows 30, the timeout the channel holds.
                baudRate.Text = "19200";
                baudRate.Text = "fast";
                charTimeout.Text = "-5";
                Assert.Equal("19200", baudRate.Text);
                Assert.Equal(19200, channel.BaudRate);
                Assert.Equal("30", charTimeout.Text);
                Assert.Equal(30u, channel.CharTimeout);

                // The first call opens the port, disables the fields and relabels the button
                // "Disconnect"; the second closes it and enables them again.
                Ui.Call(panel, "connectButton_Click", null, EventArgs.Empty);
                Assert.True(channel.IsActive);
                Assert.False(baudRate.Enabled);
                Assert.False(Ui.Field<ComboBox>(panel, "portNameComboBox").Enabled);
                Assert.Equal("Disconnect", Ui.Field<Button>(panel, "connectButton").Text);

                Ui.Call(panel, "connectButton_Click", null, EventArgs.Empty);
                Assert.False(channel.IsActive);
                Assert.True(baudRate.Enabled);
                Assert.True(charTimeout.Enabled);
            }
        }
    }
}
