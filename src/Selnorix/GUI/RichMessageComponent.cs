/*
 * Holds one colored piece of a message's text, with its offset inside the message (set by
 * RichMessage.Add) and its absolute start and exclusive end in the text box (set by
 * RichMessageBox.Add).
 */
using System.Windows.Forms;
using System.Drawing;

namespace Selnorix.GUI
{
  class RichMessageComponent
  {
    string text;

    Color backColor;
    Color foreColor;

    int start_offset;
    /// <summary>
    /// Both indexes stay zero until the message is added to a RichMessageBox.
    /// </summary>
    int start_index;
    int end_index;

    public string Text { get { return text; } set { text = value; } }
    public Color BackColor { get { return backColor; } set { backColor = value; } }
    public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
    public int StartOffset { get { return start_offset; } set { start_offset = value; } }
    public int StartIndex { get { return start_index; } set { start_index = value; } }
    public int EndIndex { get { return end_index; } set { end_index = value; } }

    public RichMessageComponent(string text, Color backColor, Color foreColor)
    {
      this.text = text;
      this.backColor = backColor;
      this.foreColor = foreColor;
    }
  }
}
