using System.Drawing;
using Selnorix.GUI;

namespace Protocols
{
    /// <summary>
    /// An analyzer's description of one frame: a message of coloured components, shown by a
    /// RichMessageBox.
    /// </summary>
    class FrameFormatter : RichMessage
    {
    }

    /// <summary>
    /// One coloured piece of a frame description, with the count of frame bytes it covers.
    /// </summary>
    class FrameComponentFormatter : RichMessageComponent
    {
        int byteCount;

        public FrameComponentFormatter(string text, int byteCount, Color backColor, Color fontColor)
            : base(text, backColor, fontColor)
        {
            this.byteCount = byteCount;
        }
    }
}
