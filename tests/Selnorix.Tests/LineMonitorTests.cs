/*
 * Checks the line monitor through the UI: a colour picked in the options dialog must reach a
 * channel's monitor, and switching the monitor to ASCII or clearing it must change its text as
 * expected.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Selnorix.Tests
{
    public class LineMonitorTests
    {
        [Fact]
        public void OptionsDialogChangesLineMonitorColours()
        {
            using (SelnorixMainForm form = new SelnorixMainForm())
            {
                form.Show();
                Ui.Call(form, "addTcpIpChannelMenuItem_Click", null, EventArgs.Empty);
                TcpIpCommChannelController channel = (TcpIpCommChannelController)Ui.Field<TreeView>(form, "selnorixTreeView").Nodes[0].Nodes[0].Tag;
                RichTextBox monitor = Ui.Field<RichTextBox>(Ui.Field<TabControl>(channel, "innerTabControl").TabPages[0], "rawTextBox");

                Ui.Field<ToolStripMenuItem>(form, "optionsToolStripMenuItem").PerformClick();
                // The menu click returns with the dialog still open, so the dialog is found among
                // the open forms.
                DisplayOptionsDialog dialog = Application.OpenForms.OfType<DisplayOptionsDialog>().Single();
                ColorDialog colorDialog = Ui.Field<ColorDialog>(dialog, "colorDialog");

                // The user picks dark blue in the colour dialog and presses OK.
                Timer user = new Timer { Interval = 100 };
                // The ticks run inside the picker's modal loop. The handler waits until a third
                // form is open, then sets the colour and ends the picker with OK.
                user.Tick += (s, e) =>
                {
                    Form picker = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f != dialog);
                    if (picker == null) return;
                    user.Stop();
                    colorDialog.Color = Color.DarkBlue;
                    picker.DialogResult = DialogResult.OK;
                };
                user.Start();
                // This returns only after the picker closes with the timer's OK.
                Ui.Field<Button>(dialog, "backColorButton").PerformClick();

                // ToArgb compares the colour values only, whereas Color.Equals would also compare
                // the DarkBlue name.
                Assert.Equal(Color.DarkBlue.ToArgb(), monitor.BackColor.ToArgb());
                dialog.Close();
            }
        }

        [Fact]
        public void AsciiItemShowsTheSameBytesAsText()
        {
            RecordingChannel channel = new RecordingChannel();
            using (Form host = new Form())
            {
                LineMonitorTab monitor = new LineMonitorTab(channel, new DisplayOptions(Color.White, host.Font, Color.Black, Color.Gray, Color.Black));
                TabControl tabs = new TabControl();
                tabs.TabPages.Add(monitor);
                host.Controls.Add(tabs);
                host.Show();
                RichTextBox text = Ui.Field<RichTextBox>(monitor, "rawTextBox");
                ToolStripItemCollection items = text.ContextMenuStrip.Items;

                channel.Receive(0x41, 0x42);
                items[1].PerformClick(); // ASCII
                channel.Receive(0x41, 0x42);

                // The first pair, received before the switch, is shown as hex bytes and the second
                // as ASCII text. The trailing empty line follows the last newline.
                Assert.Equal(new[] { "--> 41 42 ", "--> AB", "" }, text.Lines);
                items[3].PerformClick(); // Clear All messages
                Assert.Equal("", text.Text);
            }
        }
    }
}
