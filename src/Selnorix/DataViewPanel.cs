using System.Windows.Forms;

namespace Selnorix.UI
{
    /// <summary>
    /// Tab page with a grid whose columns are generated from the bound list, and the Add Point and
    /// Remove Point buttons beside it; the derived pages bind the list and handle the buttons.
    /// </summary>
    class DataViewPanel : TabPage
    {
        TableLayoutPanel tlp;
        protected DataGridView dataGridView;
        protected Button addPointButton;
        protected Button removePointButton;

        public DataViewPanel()
        {
            tlp = new TableLayoutPanel();
            tlp.ColumnCount = 2;
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.Dock = DockStyle.Fill;
            tlp.RowCount = 3;
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            dataGridView = new DataGridView();
            dataGridView.Dock = DockStyle.Fill;
            // The bound lists allow no new rows.
            dataGridView.AllowUserToAddRows = false;

            addPointButton = new Button();
            addPointButton.AutoSize = true;
            addPointButton.Text = "Add Point";

            removePointButton = new Button();
            removePointButton.AutoSize = true;
            removePointButton.Text = "Remove Point";

            tlp.Controls.Add(dataGridView, 0, 0);
            tlp.SetRowSpan(dataGridView, 3);
            tlp.Controls.Add(addPointButton, 1, 0);
            tlp.Controls.Add(removePointButton, 1, 1);

            Controls.Add(tlp);
        }
    }
}
