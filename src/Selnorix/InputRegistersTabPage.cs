/*
 * Adds and removes input registers the same way: the grid shows the caller's list, and both
 * buttons touch only its last entry.
 */
using System;
using System.Linq;

using Selnorix.UI;
using System.ComponentModel;
using Protocols.ModbusTcp;

namespace Selnorix
{
	class InputRegistersTabPage : DataViewPanel
	{
		private BindingList<InputRegister> binding_list;

		public InputRegistersTabPage(BindingList<InputRegister> binding_list)
		{
			this.Text = "Input Registers";
			// The list reference is stored, not copied, so the grid and the caller work on one set
			// of points.
			this.binding_list = binding_list;
			dataGridView.DataSource = this.binding_list;
			addPointButton.Click += new System.EventHandler(addPointButton_Click);
			this.removePointButton.Click += new System.EventHandler(this.removePointButton_Click);
		}

		private void addPointButton_Click(object sender, EventArgs e)
		{
			binding_list.Add(new InputRegister((UInt16)binding_list.Count, "", 0));
		}

		private void removePointButton_Click(object sender, EventArgs e)
		{
			if (binding_list.Count > 0)
				binding_list.RemoveAt(binding_list.Count - 1);
		}
	}
}
