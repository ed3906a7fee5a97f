/*
 * Shows a DNP3 binary-input list as an editable tab page: a DataGridView bound through a
 * BindingSource to the given list, with buttons to append and remove points. Grid edits change the
 * list's items directly, so any other holder of the same list sees them. List changes made
 * elsewhere are pushed back to the grid through binlist_ListChanged.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Protocols.DNP3;

namespace Selnorix
{
    class DNP3BinaryInputsControlPanel : TabPage
    {
        TableLayoutPanel tlp;
        DataGridView dgv;
        Button addButton;
        Button removeButton;
        BindingSource bs;
        BindingList<BinaryInput> binlist;
        
        public DNP3BinaryInputsControlPanel(BindingList<BinaryInput> BinaryInputList)
        {
            Text = "Binary Inputs";

            binlist = BinaryInputList;
            
            tlp = new TableLayoutPanel();
            tlp.ColumnCount = 2;
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.Dock = DockStyle.Fill;
            tlp.RowCount = 3;
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            
            bs = new BindingSource();
            bs.DataSource = binlist;

            dgv = new DataGridView();
            dgv.Dock = DockStyle.Fill;
            // Columns are defined by hand below, each bound by DataPropertyName to a BinaryInput
            // property.
            dgv.AutoGenerateColumns = false;
            dgv.DataSource = bs;
            // Without the grid's placeholder new row, Rows.Count equals the list count, which
            // addButton_Click relies on for the next point's number.
            dgv.AllowUserToAddRows = false;

            DataGridViewTextBoxColumn IdCol = new DataGridViewTextBoxColumn();
            IdCol.HeaderText = "ID";
            IdCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            IdCol.DataPropertyName = "ID";
            IdCol.ReadOnly = true;
            DataGridViewTextBoxColumn DescriptorCol = new DataGridViewTextBoxColumn();
            DescriptorCol.HeaderText = "Descriptor";
            DescriptorCol.DataPropertyName = "Descriptor";
            DataGridViewComboBoxColumn StateCol = new DataGridViewComboBoxColumn();
            StateCol.HeaderText = "State";
            StateCol.Items.AddRange(new object[] { 0, 1 });
            StateCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            StateCol.DataPropertyName = "State";
            DataGridViewComboBoxColumn EventClassCol = new DataGridViewComboBoxColumn();
            EventClassCol.HeaderText = "Event Class";
            EventClassCol.Items.AddRange(new object[] { EventClasses.Class0, EventClasses.Class1, EventClasses.Class2, EventClasses.Class3 });
            EventClassCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            EventClassCol.DataPropertyName = "EventClass";
            
            dgv.Columns.AddRange(new DataGridViewColumn[] { IdCol, DescriptorCol, StateCol, EventClassCol });

            addButton = new Button();
            addButton.Text = "Add Point";

            removeButton = new Button();
            removeButton.Text = "Remove Point";

            // The grid spans all three rows of the wide first column; the two buttons sit in the
            // auto-sized second column, and the third row takes the leftover height.
            tlp.Controls.Add(dgv, 0, 0);
            tlp.SetRowSpan(dgv, 3);
            tlp.Controls.Add(addButton, 1, 0);
            tlp.Controls.Add(removeButton, 1, 1);

            binlist.ListChanged += new ListChangedEventHandler(binlist_ListChanged);
            addButton.Click += new System.EventHandler(addButton_Click);
            removeButton.Click += new System.EventHandler(removeButton_Click);

            Controls.Add(tlp);
        }

        private void binlist_ListChanged(object sender, ListChangedEventArgs e)
        {
            // The binding source already passes an item's change on to the grid; a reset while the grid
            // commits an edit makes Mono's grid push the value again, without end.
            if (e.ListChangedType != ListChangedType.ItemChanged)
                bs.ResetBindings(false);
        }

        private void addButton_Click(object sender, System.EventArgs e)
        {
            // Passes the row count as the new point's first constructor value, so with 3 rows it
            // gets 3. Because removal always takes the last point, these values stay 0 to n−1 when
            // points are only added and removed here.
            binlist.Add(new BinaryInput((uint)dgv.Rows.Count, "", false, EventClasses.Class1));
        }

        private void removeButton_Click(object sender, System.EventArgs e)
        {
            if (binlist.Count > 0)
                binlist.RemoveAt(binlist.Count - 1);
        }
    }
}
