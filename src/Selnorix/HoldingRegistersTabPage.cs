/*
 * Binds the caller's holding-register list to the inherited grid and lets the inherited buttons
 * append or remove registers at the end of it.
 */
using System;
using System.Linq;

using Selnorix.UI;
using System.ComponentModel;
using Protocols.ModbusTcp;

namespace Selnorix
{
	class HoldingRegistersTabPage : DataViewPanel
	{
		private BindingList<HoldingRegister> binding_list;

		public HoldingRegistersTabPage(BindingList<HoldingRegister> binding_list)
		{
			this.Text = "Holding Registers";
			this.binding_list = binding_list;
			dataGridView.DataSource = this.binding_list;
			addPointButton.Click += new System.EventHandler(addPointButton_Click);
			this.removePointButton.Click += new System.EventHandler(this.removePointButton_Click);
		}

		private void addPointButton_Click(object sender, EventArgs e)
		{
			// New registers start at value 0. With three registers at addresses 0 to 2, removing
			// one and then adding one gives address 2 again.
			binding_list.Add(new HoldingRegister((UInt16)binding_list.Count, "", 0));
		}

		private void removePointButton_Click(object sender, EventArgs e)
		{
			if (binding_list.Count > 0)
				binding_list.RemoveAt(binding_list.Count - 1);
		}
	}
}
