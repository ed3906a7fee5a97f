/*
 * Opens the main window and checks, through private fields read by reflection, the tree's root
 * text, the File menu entries and the root node's context menu entries. The assembly attribute
 * turns off test parallelization, so the form-based tests run one after another.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selnorix.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainWindowStarts()
        {
            using (SelnorixMainForm form = new SelnorixMainForm())
            {
                form.Show();
                // Processes the messages queued by Show before the window and its controls are
                // checked.
                Application.DoEvents();

                Assert.True(form.Visible);
                TreeView tree = Ui.Field<TreeView>(form, "selnorixTreeView");
                Assert.Equal("Selnorix", tree.Nodes[0].Text);
                ToolStripMenuItem file = Ui.Field<ToolStripMenuItem>(form, "fileToolStripMenuItem");
                Assert.Equal(new[] { "Open...", "Save..." }, file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(new[] { "Add Serial Channel (COM) Adapter", "Add TCP/IP Channel Adapter" },
                    tree.Nodes[0].ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            }
        }
    }
}
