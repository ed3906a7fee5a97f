/*
 * Tab pages that show a DNP3 server's data. DNP3EventsControlPanel lists Event objects in a grid,
 * adding one whenever a binary input in the server's map changes while its event class is not
 * Class0. DNP3ServerMainPanel holds inner tabs for the server's binary and analog input panels.
 */
using System.Windows.Forms;
using Protocols.DNP3;
using System.ComponentModel;

namespace Selnorix
{
    class DNP3EventsControlPanel : TabPage
    {
        DataGridView dgv;
        BindingSource bs;
        Server server;
        public DNP3EventsControlPanel(Protocols.DNP3.Server server)
        {
            this.Text = "Events";
            this.server = server;

            dgv = new DataGridView();
            dgv.Dock = DockStyle.Fill;
            bs = new BindingSource();
            // A type as data source gives an empty list of Event whose public properties become
            // the grid columns.
            bs.DataSource = typeof(Protocols.DNP3.Event);
            dgv.DataSource = bs;

            this.server.BinaryInputsMap.ListChanged += new ListChangedEventHandler(BinaryInputsList_ListChanged);
            this.Controls.Add(dgv);
        }
        void BinaryInputsList_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemChanged:
                    // For ItemChanged, NewIndex is the index of the changed item; it is used both
                    // to read the input and as the event's point number.
                    BinaryInput bin = server.BinaryInputsMap[e.NewIndex];
                    if (bin.EventClass != EventClasses.Class0)
                        bs.Add(new Event(bin.EventClass, EventTypes.BinaryInputChange, (uint)e.NewIndex));
                    break;
            }
        }
        void server_EventOccurred(object sender, Event e)
        {
            bs.Add(e);
        }
    }
    class DNP3ServerMainPanel : TabPage
    {
        Protocols.DNP3.Server server;
        TabControl innerTabControl;

        DNP3BinaryInputsControlPanel binpanel;
        DNP3AnalogInputsControlPanel ainpanel;

        public DNP3ServerMainPanel(Protocols.DNP3.Server server)
        {
            this.Text = "DNP3 Server";
            this.server = server;
            innerTabControl = new TabControl();
            innerTabControl.Dock = DockStyle.Fill;

            binpanel = new DNP3BinaryInputsControlPanel(server.BinaryInputsMap);
            ainpanel = new DNP3AnalogInputsControlPanel(server.AnalogInputs16Map); 
            innerTabControl.Controls.Add(binpanel);
            innerTabControl.Controls.Add(ainpanel);
            
            this.Controls.Add(innerTabControl);
        }
    }
}
