/*
 * Abstract tree node for a channel, exposing its window and disposal.
 */
using System.Windows.Forms;

namespace Selnorix {
    abstract class ChannelNode : SelnorixNode {
        public abstract Form Window { get; }
        public abstract void Dispose();
    }
}
