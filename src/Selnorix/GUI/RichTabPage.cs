using System.Windows.Forms;

namespace Selnorix.GUI
{
    /// <summary>
    /// Tab page that creates an inner TabControl.
    /// </summary>
    class RichTabPage : TabPage
    {
        private TabControl tc;
        public RichTabPage()
        {
            tc = new TabControl();
        }
    }
}
