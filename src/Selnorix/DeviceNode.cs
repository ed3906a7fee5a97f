/*
 * Abstract tree node for a device, requiring a main tab page.
 */
using System.Windows.Forms;

namespace Selnorix {
    abstract class DeviceNode : SelnorixNode {
        public abstract override TabPage MainPanel { get; }
    }
}
