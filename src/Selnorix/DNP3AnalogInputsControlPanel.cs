/*
 * Shows the server's 16-bit analog input points as an editable grid tab, and lets the Add Point
 * and Remove Point buttons grow or shrink the point list at its end. The grid is bound to the
 * caller's BindingList, so a row added or removed by the buttons shows up in the grid at once.
 */
using System.Windows.Forms;
using System.ComponentModel;
using Protocols.DNP3;
using Selnorix.UI;

namespace Selnorix
{
    class DNP3AnalogInputsControlPanel : DataViewPanel
    {
        BindingList<AnalogInput16> ainlist;

        public DNP3AnalogInputsControlPanel(BindingList<AnalogInput16> AnalogInputList)
        {
            Text = "Analog Inputs";

            ainlist = AnalogInputList;

            // Automatic generation is off so that only the four columns built below appear, in
            // this order, rather than one column per public property of AnalogInput16.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.DataSource = ainlist;

            DataGridViewTextBoxColumn IdCol = new DataGridViewTextBoxColumn();
            IdCol.HeaderText = "ID";
            IdCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            // Each DataPropertyName must match an AnalogInput16 property name, because the grid
            // looks the cell values up by that name.
            IdCol.DataPropertyName = "ID";
            IdCol.ReadOnly = true;
            DataGridViewTextBoxColumn DescriptorCol = new DataGridViewTextBoxColumn();
            DescriptorCol.HeaderText = "Descriptor";
            DescriptorCol.DataPropertyName = "Descriptor";
            DataGridViewTextBoxColumn ValueCol = new DataGridViewTextBoxColumn();
            ValueCol.HeaderText = "Value";
            ValueCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            ValueCol.DataPropertyName = "Value";
            DataGridViewComboBoxColumn EventClassCol = new DataGridViewComboBoxColumn();
            EventClassCol.HeaderText = "Event Class";
            EventClassCol.Items.AddRange(new object[] { EventClasses.Class0, EventClasses.Class1, EventClasses.Class2, EventClasses.Class3 });
            EventClassCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            EventClassCol.DataPropertyName = "EventClass";

            dataGridView.Columns.AddRange(new DataGridViewColumn[] { IdCol, DescriptorCol, ValueCol, EventClassCol });

            addPointButton.Click += new System.EventHandler(addPointButton_Click);
            removePointButton.Click += new System.EventHandler(removePointButton_Click);
        }

        private void addPointButton_Click(object sender, System.EventArgs e)
        {
            // The new ID is the current count, so with points 0, 1 and 2 the next point gets ID 3.
            // Because removal only takes the last row, the IDs made here stay 0 to n-1.
            ainlist.Add(new AnalogInput16((uint)ainlist.Count, ""));
        }

        private void removePointButton_Click(object sender, System.EventArgs e)
        {
            // The guard keeps a click on an empty list from calling RemoveAt(-1).
            if (ainlist.Count > 0)
                ainlist.RemoveAt(ainlist.Count - 1);
        }
    }
}
