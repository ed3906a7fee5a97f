/*
 * Binds the caller's discrete-input list to the inherited grid, so rows added or removed here
 * change that same list object, and hooks the inherited buttons to append and drop points.
 */
using System;
using System.Linq;
using Selnorix.UI;
using System.ComponentModel;
using Protocols.ModbusTcp;

namespace Selnorix
{
	class DiscreteInputsTabPage : DataViewPanel
	{
		private BindingList<DiscreteInput> binding_list;

		public DiscreteInputsTabPage(BindingList<DiscreteInput> binding_list)
		{
			this.Text = "Discrete Inputs";
			this.binding_list = binding_list;
			dataGridView.DataSource = this.binding_list;
			addPointButton.Click += new System.EventHandler(addPointButton_Click);
			this.removePointButton.Click += new System.EventHandler(this.removePointButton_Click);
		}

		private void addPointButton_Click(object sender, EventArgs e)
		{
			binding_list.Add(new DiscreteInput((UInt16)binding_list.Count, "", false));
		}

		private void removePointButton_Click(object sender, EventArgs e)
		{
			// Only the last point goes, and the check skips the call on an empty list, where
			// RemoveAt(-1) would throw.
			if (binding_list.Count > 0)
				binding_list.RemoveAt(binding_list.Count - 1);
		}
	}
}
