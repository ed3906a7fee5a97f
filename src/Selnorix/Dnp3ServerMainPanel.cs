/*
 * Tab page showing one DNP3 server. It is titled with the server name and filled by an inner tab
 * control that holds a binary input panel and a 16-bit analog input panel, each built over the
 * server's own map.
 */
using System.Windows.Forms;
using Selnorix.Protocols.DNP3;

namespace Selnorix
{
    class Dnp3ServerMainPanel:TabPage
    {
        private TabControl innerTabControl;
        private DNP3BinaryInputsControlPanel binpanel;
        private AnalogInputs16ControlPanel ainpanel;
        private Dnp3Server server;

        public Dnp3ServerMainPanel(Dnp3Server server)
        {
            this.Text = server.Name;
            this.server = server;
            innerTabControl = new TabControl();
            innerTabControl.Dock = DockStyle.Fill;
            binpanel = new DNP3BinaryInputsControlPanel(server.BinaryInputsMap);
            ainpanel = new AnalogInputs16ControlPanel(server.AnalogInputs16Map);
            // Binary inputs are added first, so they become the first inner tab.
            innerTabControl.Controls.Add(binpanel);
            innerTabControl.Controls.Add(ainpanel);
            this.Controls.Add(innerTabControl);
        }
        
        private void Dnp3ServerWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
