/*
 * Shows a coil list in the inherited grid and lets the two buttons append or drop coils, changing
 * the passed list itself rather than a copy.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Selnorix.Protocols.MODBUS;

namespace Selnorix.GUI.Servers {
    class CoilsTabPage : DataViewPanel {

        private BindingList<Coil> binding_list;
        public CoilsTabPage(BindingList<Coil> binding_list) {
            this.Text = "Coils";

            this.binding_list = binding_list;
            dataGridView.DataSource = this.binding_list;

            addPointButton.Click += addPointButton_Click;
            removePointButton.Click += removePointButton_Click;
        }
        private void addPointButton_Click(object sender, EventArgs e) {
            // The new coil's ID is the current count, so a list of three gets ID 3; it starts
            // false with an empty descriptor.
            binding_list.Add(new Coil((UInt16)binding_list.Count, "", false));
        }
        private void removePointButton_Click(object sender, EventArgs e) {
            if(binding_list.Count>0)
                binding_list.RemoveAt(binding_list.Count - 1);
        }
    }
}
