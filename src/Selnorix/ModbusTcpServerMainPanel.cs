/*
 * Builds the tab page for one Modbus/TCP server. The page is titled with the server's name and
 * holds an inner tab control with one page each for coils, discrete inputs, holding registers and
 * input registers, each given the server's matching map.
 */
using System.Windows.Forms;

namespace Selnorix
{
    class ModbusTcpServerMainPanel : TabPage
    {
        TabControl innerTabControl;
        CoilsTabPage coilsTab;
        DiscreteInputsTabPage discreteInputsTab;
        HoldingRegistersTabPage holdingRegistersTab;
        InputRegistersTabPage inputRegistersTab;
        
        public ModbusTcpServerMainPanel(Protocols.ModbusTcp.ModbusTcpServer server)
        {
            // The title is read once here and does not follow later renames by itself.
            Text = server.Name;

            innerTabControl = new TabControl();
            innerTabControl.Dock = DockStyle.Fill;

            coilsTab = new CoilsTabPage(server.CoilMap);
            discreteInputsTab = new DiscreteInputsTabPage(server.DiscreteInputMap);
            holdingRegistersTab = new HoldingRegistersTabPage(server.HoldingRegisterMap);
            inputRegistersTab = new InputRegistersTabPage(server.InputRegisterMap);

            innerTabControl.Controls.Add(coilsTab);
            innerTabControl.Controls.Add(discreteInputsTab);
            innerTabControl.Controls.Add(holdingRegistersTab);
            innerTabControl.Controls.Add(inputRegistersTab);
            Controls.Add(innerTabControl);            
        }
    }
}
