/*
 * Defines two context menus for channel nodes in a tree: one offers adding a DNP3 server and
 * removing the channel, the other, for TCP/IP channels, also offers adding a Modbus/TCP server.
 * Each builds its items into an array and adds them in order.
 */
using System.Drawing;
using System.Windows.Forms;
using Selnorix.Properties;

namespace Selnorix
{
    class CommChannelNodePopUpMenu : ContextMenuStrip
    {
        ToolStripMenuItem[] menuItems;

        public CommChannelNodePopUpMenu()
        {
            menuItems = new ToolStripMenuItem[2];
            menuItems[0] = new ToolStripMenuItem("Add DNP3 Server");
            menuItems[0].Image = Resources.add_server;
            // Scaling None draws the icon at its own size, and white pixels in it are drawn as
            // transparent.
            menuItems[0].ImageScaling = ToolStripItemImageScaling.None;
            menuItems[0].ImageTransparentColor = Color.White;

            menuItems[1] = new ToolStripMenuItem("Remove channel adaptor");

            this.Items.AddRange(menuItems);
        }
       
    }

    class TcpIpCommChannelNodePopUpMenu : ContextMenuStrip
    {
        ToolStripMenuItem[] menuItems;

        public TcpIpCommChannelNodePopUpMenu()
        {
            menuItems = new ToolStripMenuItem[3];
            
            menuItems[0] = new ToolStripMenuItem("Add Modbus/TCP Server");
            menuItems[0].Image = Resources.add_server;
            menuItems[0].ImageScaling = ToolStripItemImageScaling.None;
            menuItems[0].ImageTransparentColor = Color.White;
            
            menuItems[1] = new ToolStripMenuItem("Add DNP3 Server");
            menuItems[1].Image = Resources.add_server;
            menuItems[1].ImageScaling = ToolStripItemImageScaling.None;
            menuItems[1].ImageTransparentColor = Color.White;
            
            menuItems[2] = new ToolStripMenuItem("Remove channel adaptor");

            this.Items.AddRange(menuItems);
        }
       
    }
   



}
