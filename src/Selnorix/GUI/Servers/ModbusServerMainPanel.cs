/*
 * Builds a tab page titled with the server's name that holds four inner tabs, one for each of the
 * server's point maps. Each grid binds straight to its map, so edits in a tab change the server's
 * data.
 */
using System.Windows.Forms;
using Selnorix.Protocols.MODBUS;

namespace Selnorix.GUI.Servers {
    class ModbusServerMainPanel : TabPage {
        private TabControl innerTabControl;
        private CoilsTabPage coilsTab;
        private DiscreteInputsTabPage discreteInputsTab;
        private HoldingRegistersTabPage holdingRegistersTab;
        private InputRegistersTabPage inputRegistersTab;

        public ModbusServerMainPanel(ModbusServer server) {
            // The title is copied once here; the properties panel rewrites it when the name is
            // edited.
            this.Text = server.Name;

            this.innerTabControl = new TabControl();
            this.innerTabControl.Dock = DockStyle.Fill;
            // The server's own lists are passed in, not copies, so the tabs and the server share
            // the same points.
            this.coilsTab = new CoilsTabPage(server.CoilMap);
            this.discreteInputsTab = new DiscreteInputsTabPage(server.DiscreteInputMap);
            this.holdingRegistersTab = new HoldingRegistersTabPage(server.HoldingRegisterMap);
            this.inputRegistersTab = new InputRegistersTabPage(server.InputRegisterMap);

            // Tabs appear in the order they are added: coils, discrete inputs, holding registers,
            // input registers.
            this.innerTabControl.Controls.Add(this.coilsTab);
            this.innerTabControl.Controls.Add(this.discreteInputsTab);
            this.innerTabControl.Controls.Add(this.holdingRegistersTab);
            this.innerTabControl.Controls.Add(this.inputRegistersTab);
            this.Controls.Add(this.innerTabControl);
        }

        private void ModbusServerWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
