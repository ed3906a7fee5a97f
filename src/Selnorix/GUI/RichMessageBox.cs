/*
 * A read-only rich text box that appends RichMessage objects, records the absolute text range of
 * each message and component, and keeps the messages in a list in append order. A click finds the
 * message whose range holds the caret, restores the previously selected message, repaints the
 * clicked message's components with the clicked one highlighted, and raises MessageSelected with
 * both indexes. SelectMessage does the same highlighting by index. Plain text appended between
 * messages, such as newlines, belongs to no message and so cannot be selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Selnorix.GUI
{
  /// <summary>
  /// RichTextBox holding colored messages that can be selected by clicking
  /// </summary>
  class RichMessageBox : RichTextBox
  {
    #region Define a delegate for having subscribers on certain events
    /// <summary>
    /// Define a delegate for the MessageSelected event
    /// </summary>
    public delegate void MessageSelectedEventHandler(int message_index, int component_index);
    #endregion

    /// <summary>
    /// -1 means no message is selected; Clear and a click at the end of the text reset it.
    /// </summary>
    int selected_message_index = -1;
    int selected_component_index = -1;

    /// <summary>
    /// Messages in append order; a list index is the message index passed to MessageSelected and
    /// SelectMessage.
    /// </summary>
    List<RichMessage> message_list;

    /// <summary>
    /// Captured in the constructor before any designer property settings, and used to restore
    /// colors after AppendFormattedText.
    /// </summary>
    Color default_back_color;
    Color default_fore_color;

    Color highlight_color;

    public Color HighlightColor { get { return highlight_color; } set { highlight_color = value; } }

    /// <summary>
    /// When true, every AppendText call on this class scrolls to the caret, which sits at the end
    /// after appending.
    /// </summary>
    bool auto_scroll = true;
    public bool AutoScroll { get { return auto_scroll; } set { auto_scroll = value; } }

    // Define MessageSeleced event based on the above delegate
    public event MessageSelectedEventHandler MessageSelected;
    /// <summary>
    /// Internal method for raising MessageSelected event.
    /// </summary>
    private void raiseMessageSelectedEvent(int message_index, int component_index)
    {
      if (MessageSelected != null)
        MessageSelected(message_index, component_index);
    }

    /// <summary>
    /// Constructor for RichMessageBox class
    /// </summary>
    public RichMessageBox()
    {
      this.ReadOnly = true;

      message_list = new List<RichMessage>();

      default_back_color = this.BackColor;
      default_fore_color = this.ForeColor;

      highlight_color = Color.LightSkyBlue;

      Click += new EventHandler(RichMessageList_Click);
    }

    /// <summary>
    /// Hides RichTextBox.AppendText with a version that also scrolls when AutoScroll is on. Calls
    /// made through a RichTextBox reference reach the base method and do not scroll.
    /// </summary>
    public void AppendText(string text)
    {
      base.AppendText(text);
      if (auto_scroll)
        this.ScrollToCaret();
    }

    public void AppendFormattedText(string text, Color backColor, Color foreColor)
    {
      // The text is appended first, so its range is the last text.Length characters, e.g.
      // TextLength 50 after appending "AB " selects 47 to 50.
      AppendText(text);
      this.Select(this.TextLength - text.Length, text.Length);
      this.SelectionBackColor = backColor;
      this.SelectionColor = foreColor;
      // Collapsing the selection at the end and setting the default colors keeps later appended
      // text plain instead of inheriting this formatting.
      this.Select(this.TextLength, 0);
      this.SelectionBackColor = default_back_color;
      this.SelectionColor = default_fore_color;
    }
    /// <summary>
    /// This function is given a rich message and it appends the string to the richtextbox, 
    /// recording the positions of the message and of its components.
    /// </summary>
    /// <param name="rich_message"></param>
    public void Add(RichMessage rich_message)
    {
      // Component ranges are absolute: the offset plus the component's offset within the message,
      // with an exclusive end. For example, TextLength 100 and "AB" at offset 4 give 104 to 106. A
      // null text yields an empty range.
      int offset = this.TextLength;

      rich_message.StartIndex = offset;
      foreach (RichMessageComponent rich_message_component in rich_message.Components)
      {
        if(rich_message_component != null)
        {
          rich_message_component.StartIndex = offset + rich_message_component.StartOffset;
          if (rich_message_component.Text != null)
          {
            rich_message_component.EndIndex = rich_message_component.StartIndex + rich_message_component.Text.Length;
          }
          else
            rich_message_component.EndIndex = rich_message_component.StartIndex; 
        }
      }

      // Appends through the base method, so this overload never auto-scrolls.
      base.AppendText(rich_message.WholeMessage);

      rich_message.EndIndex = this.TextLength;

      message_list.Add(rich_message);
    }


    public void Add(RichMessage rich_message, FontStyle style)
    {
      int offset = this.TextLength;

      rich_message.StartIndex = offset;
      foreach (RichMessageComponent rich_message_component in rich_message.Components)
      {
        if (rich_message_component != null)
        {
          rich_message_component.StartIndex = offset + rich_message_component.StartOffset;
          if (rich_message_component.Text != null)
          {
          rich_message_component.EndIndex = rich_message_component.StartIndex + rich_message_component.Text.Length;
          }
          else
            rich_message_component.EndIndex = rich_message_component.StartIndex; 
        }
      }

      // Same as the other Add, except that appending goes through AppendText, so this overload
      // scrolls when AutoScroll is on.
      this.AppendText(rich_message.WholeMessage);

      rich_message.EndIndex = this.TextLength;

      message_list.Add(rich_message);
    }

    /// <summary>
    /// Text, message list and selection are reset together, since a stale selected index would
    /// point past the emptied list.
    /// </summary>
    public new void Clear()
    {
      base.Clear();
      message_list.Clear();
      selected_message_index = -1;
    }

    public void SelectMessage(int message_index, int component_index)
    {
      // The previous message is repainted as a whole in the box background with black text, which
      // drops its component colors.
      if (selected_message_index >= 0)
      {
        Select(message_list[selected_message_index].StartIndex, message_list[selected_message_index].WholeMessage.Length);
        this.SelectionBackColor = this.BackColor;
        this.SelectionColor = Color.Black;
      }

      // message_index must be a valid list index. If component_index is out of range, every
      // component keeps its own colors.
      for (int i = 0; i < message_list[message_index].Components.Count; i++)
      {
        if (message_list[message_index].Components[i].Text != null)
        {
          Select(message_list[message_index].Components[i].StartIndex, message_list[message_index].Components[i].Text.Length);
          if (i == component_index)
          {
            this.SelectionBackColor = Color.DarkBlue;
            this.SelectionColor = Color.White;
          }
          else
          {
            this.SelectionBackColor = message_list[message_index].Components[i].BackColor;
            this.SelectionColor = message_list[message_index].Components[i].ForeColor;
          }
        }
      }

      selected_message_index = message_index;
      // Leaves the caret at the end with nothing selected, so new text is appended after the last
      // message.
      Select(this.TextLength, 0); 
    }

    void RichMessageList_Click(object sender, EventArgs e)
    {
      if (message_list.Count > 0)
      {
        int selection_start = SelectionStart;
        // A caret at or past the end of the text, as after a click below the last line, clears the
        // selection instead of picking a message.
        if (selection_start >= this.TextLength) // if last message is selected
        {
          if (selected_message_index >= 0)
          {
            Select(message_list[selected_message_index].StartIndex, message_list[selected_message_index].WholeMessage.Length);
            this.SelectionBackColor = this.BackColor;
            this.SelectionColor = Color.Black;        
          }
          Select(this.TextLength, 0);
          selected_message_index = -1;
          return;
        }

        // Linear scan for the message whose half-open range holds the caret. A click on a gap
        // between messages matches nothing and leaves the selection unchanged.
        for (int i = 0; i < message_list.Count; i++)
          if (selection_start < message_list[i].EndIndex && selection_start >= message_list[i].StartIndex)
          {
            if (i != selected_message_index && selected_message_index >= 0)
            {
              Select(message_list[selected_message_index].StartIndex, message_list[selected_message_index].WholeMessage.Length);
              this.SelectionBackColor = this.BackColor;
              this.SelectionColor = Color.Black;
            }

            for (int j = 0; j < message_list[i].Components.Count; j++)
            {
              if (message_list[i].Components[j].Text != null)
              {
                Select(message_list[i].Components[j].StartIndex, message_list[i].Components[j].Text.Length);
                // If no component range holds the caret, selected_component_index keeps its
                // earlier value (initially -1), and that value is what the event reports.
                if (selection_start >= message_list[i].Components[j].StartIndex && selection_start < message_list[i].Components[j].EndIndex)
                {
                  selected_component_index = j;
                  this.SelectionBackColor = Color.DarkBlue;
                  this.SelectionColor = Color.White;
                }
                else
                {
                  this.SelectionBackColor = message_list[i].Components[j].BackColor;
                  this.SelectionColor = message_list[i].Components[j].ForeColor;
                }
              }
            }

            // Puts the caret back at the clicked point before the event is raised.
            Select(selection_start, 0);
            raiseMessageSelectedEvent(i, selected_component_index);
            selected_message_index = i;
            
            break;
          }
      }

    }
  }
}
