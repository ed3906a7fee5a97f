/*
 * Builds a message from colored components by concatenating their texts into one string and
 * recording where each component starts inside it. RichMessageBox later turns these offsets into
 * absolute positions.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Selnorix.GUI
{
  class RichMessage
  {
    List<RichMessageComponent> components;
    string whole_message;
    int start_index;
    int end_index;

    public List<RichMessageComponent> Components { get { return components; } }
    public string WholeMessage { get { return whole_message; } }
    public int StartIndex { get { return start_index; } set { start_index = value; } }
    public int EndIndex { get { return end_index; } set { end_index = value; } }

    public RichMessage()
    {
      components = new List<RichMessageComponent>();
      whole_message = "";
    }

    public void Add(RichMessageComponent rich_message_component)
    {
      // The offset is the message length before this text, e.g. "--> " then "AB" gives offsets 0
      // and 4. A null text gets an offset but adds nothing.
      rich_message_component.StartOffset = whole_message.Length;
      components.Add(rich_message_component);
      if(rich_message_component.Text != null)
        whole_message += rich_message_component.Text;
    }
  }
}
