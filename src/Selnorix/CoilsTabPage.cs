/*
 * Shows the caller's coil list in the inherited grid and wires the inherited add and remove
 * buttons to append or drop points at its end.
 */
using System;
using System.Linq;

using Selnorix.UI;
using Protocols.ModbusTcp;
using System.ComponentModel;

namespace Selnorix
{
	class CoilsTabPage : DataViewPanel
	{
		private BindingList<Coil> binding_list;

		public CoilsTabPage(BindingList<Coil> binding_list)
		{
			this.Text = "Coils";
			this.binding_list = binding_list;
			dataGridView.DataSource = this.binding_list;
			addPointButton.Click += new System.EventHandler(addPointButton_Click);
			this.removePointButton.Click += new System.EventHandler(this.removePointButton_Click);
		}

		private void addPointButton_Click(object sender, EventArgs e)
		{
			// The new coil's address is the current count, so coils added only here are numbered
			// 0, 1, 2 and so on.
			binding_list.Add(new Coil((UInt16)binding_list.Count, "", false));
		}

		private void removePointButton_Click(object sender, EventArgs e)
		{
			if (binding_list.Count > 0)
				binding_list.RemoveAt(binding_list.Count - 1);
		}
	}
}
