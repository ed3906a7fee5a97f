/*
 * A tab page with a grid that fills it and has nine named columns for binary input points: the
 * point number, its state and flags such as On-line and Comm Lost. No rows are added here.
 * Dnp3BinaryInput holds one private field per column and has only a default constructor.
 */
using System.Windows.Forms;
using Protocols.DNP3;

namespace SerialTunnel
{
    class Dnp3BinaryInputsTabPage : TabPage
    {
        DataGridView dataGrid;
        public Dnp3BinaryInputsTabPage()
        {
            this.Text = "Binary Inputs";
            dataGrid = new DataGridView();
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Setting ColumnCount creates the columns, which are then named by index from 0 to 8.
            dataGrid.ColumnCount = 9;
            dataGrid.Columns[0].Name = "Point";
            dataGrid.Columns[1].Name = "State";
            dataGrid.Columns[2].Name = "On-line";
            dataGrid.Columns[3].Name = "Restart";
            dataGrid.Columns[4].Name = "Comm Lost";
            dataGrid.Columns[5].Name = "Remote Forced";
            dataGrid.Columns[6].Name = "Local Forced";
            dataGrid.Columns[7].Name = "Chatter Filter";
            dataGrid.Columns[8].Name = "(Reserved)";

            dataGrid.Dock = DockStyle.Fill;
            this.Controls.Add(dataGrid);
        }
    }
    class Dnp3BinaryInput
    {
        ushort id;
        bool state;
        bool online;
        bool restart;
        bool comm_lost;
        bool remote_forced;
        bool local_forced;
        bool chatter_filter;
        bool reserved;
        public Dnp3BinaryInput() { }
    }
}
