/*
 * Shows a holding register list in the inherited grid; the buttons append or drop registers in the
 * caller's own list, which the grid binds to directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Selnorix.Protocols.MODBUS;

namespace Selnorix.GUI.Servers {
    class HoldingRegistersTabPage : DataViewPanel {
        private BindingList<HoldingRegister> binding_list;
        public HoldingRegistersTabPage(BindingList<HoldingRegister> binding_list) {
            this.Text = "Holding Registers";
            this.binding_list = binding_list;
            dataGridView.DataSource = this.binding_list;

            addPointButton.Click += addPointButton_Click;
            removePointButton.Click += removePointButton_Click;
        }
        private void addPointButton_Click(object sender, EventArgs e) {
            // The ID equals the current count, and the unchecked cast wraps past 65535 (a count of
            // 65536 gives ID 0); the value starts at 0.
            binding_list.Add(new HoldingRegister((UInt16)binding_list.Count, "", 0));
        }
        private void removePointButton_Click(object sender, EventArgs e) {
            // Removes only the last register; an empty list is left alone.
            if (binding_list.Count > 0)
                binding_list.RemoveAt(binding_list.Count - 1);
        }
    }
}
