/*
 * Shows a discrete input list in the inherited grid; the buttons append or drop inputs in the
 * caller's own list, which the grid binds to directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Selnorix.Protocols.MODBUS;

namespace Selnorix.GUI.Servers {
    class DiscreteInputsTabPage : DataViewPanel {

        private BindingList<DiscreteInput> binding_list;
        public DiscreteInputsTabPage(BindingList<DiscreteInput> binding_list) {
            this.Text = "Discrete Inputs";

            this.binding_list = binding_list;
            dataGridView.DataSource = this.binding_list;

            addPointButton.Click += addPointButton_Click;
            removePointButton.Click += removePointButton_Click;
        }
        private void addPointButton_Click(object sender, EventArgs e) {
            // The ID is the current count (three entries give ID 3), with an empty descriptor and
            // a false state.
            binding_list.Add(new DiscreteInput((UInt16)binding_list.Count, "", false));
        }
        private void removePointButton_Click(object sender, EventArgs e) {
            // Removes only the last entry; an empty list is left alone.
            if (binding_list.Count > 0)
                binding_list.RemoveAt(binding_list.Count - 1);
        }
    }
}
