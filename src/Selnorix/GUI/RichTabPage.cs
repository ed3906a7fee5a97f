/*
 * Tab page that creates a private inner TabControl when constructed.
 */
using System.Windows.Forms;

namespace Selnorix.GUI
{
    class RichTabPage : TabPage
    {
        private TabControl innerTabControl;
        public RichTabPage()
        {
            innerTabControl = new TabControl();
        }
    }
}
