/*
 * Shows the byte traffic of one communication channel in a form with a raw hex pane and an
 * interpreted pane, and the designer layout starts the interpreted pane collapsed. The constructor
 * subscribes to the channel's receive and transmit events. Their handlers pass each buffer to the
 * UI thread with Invoke, where UpdateMonitors formats it as hex lines. Add and the frame handler
 * write decoded frames as colored RichMessage components. One context menu, shared by both panes,
 * toggles auto-scrolling and clears them, and closing by the user only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Selnorix.Protocols;

namespace Selnorix.GUI.CommChannels
{
  /// <summary>
  /// Displays the data traffic of a communication line
  /// </summary>
  internal class LineMonitor : Form
  {
    /// <summary>
    /// Channel to which this Line Monitor is connected
    /// </summary>
    CommChannel channel;

    /// <summary>
    /// Handler delegates are built once in the constructor and kept in fields for the channel's
    /// event subscriptions.
    /// </summary>
    CommChannel.DataReceivedEventHandler dataReceivedEventHandler;
    CommChannel.DataTransmittedEventHandler dataTransmittedEventHandler;
    System.ComponentModel.IContainer components;
    SplitContainer splitContainer1;
    TabControl tabControl1;
    RichMessageBox rawDataMessageBox;
    TabPage tabPage1;
    TabControl tabControl2;
    TabPage tabPage2;
    RichMessageBox interpretedDataMessageBox;
    ContextMenuStrip popUp;
    ToolStripMenuItem autoScrollMenuItem;
    ToolStripSeparator toolStripSeparator1;
    ToolStripMenuItem clearAllMessagesMenuItem;

    /// <summary>
    /// Contructor of the Line Monitor
    /// </summary>
    /// <param name="text">This string appears in the title of the form of this monitor</param>
    /// <param name="channel">Communication channel</param>
    public LineMonitor(string text, CommChannel channel)
    {
      InitializeComponent();
      this.Text = text;

      this.channel = channel;
      
      // Subscribing happens only after InitializeComponent, so an event raised at once finds the
      // message boxes already created.
      dataReceivedEventHandler = new CommChannel.DataReceivedEventHandler(channel_DataReceivedEvent);
      dataTransmittedEventHandler = new CommChannel.DataTransmittedEventHandler(channel_DataTransmittedEvent);

      this.channel.DataReceivedEvent += dataReceivedEventHandler;
      this.channel.DataTransmittedEvent += dataTransmittedEventHandler;
    }

    /// <summary>
    /// Turns each component of a decoded frame into one colored piece of a single message, so a
    /// click in the interpreted pane can select it. Unlike Add, it writes no direction prefix and
    /// nothing to the raw pane.
    /// </summary>
    private void LineMonitor_FrameIdentifiedEvent(object sender, Frame identified_frame)
    {
      RichMessage message = new RichMessage();

      foreach (FrameComponent component in identified_frame.Components)
        message.Add(new RichMessageComponent(component.Description, component.BackColor, component.ForeColor));

      interpretedDataMessageBox.Add(message);
      interpretedDataMessageBox.AppendText("\n");
    }

    /// <summary>
    /// Closing by the user only hides the form and clears both views, so the same monitor instance
    /// and its channel subscriptions survive for reuse; application exit or shutdown closes it.
    /// </summary>
    private void LineMonitor_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason != CloseReason.UserClosing) return;
      Hide();
      rawDataMessageBox.Clear();
      interpretedDataMessageBox.Clear();
      e.Cancel = true;
    }

    /// <summary>
    /// Event handler for channel's DataTransmitedEvent.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data">Data being transmitted</param>
    /// <param name="received_time">Transmission time, NOT used</param>
    void channel_DataTransmittedEvent(object sender, byte[] data, DateTime received_time)
    {
      // While the form is hidden, transmitted bytes are dropped rather than buffered, so reopening
      // the monitor shows only traffic from then on.
      if (this.Visible)
      {
        UpdateMonitorsDelegate invoked_method = new UpdateMonitorsDelegate(UpdateMonitors);
        // Invoke runs UpdateMonitors on the form's UI thread and blocks the channel's thread until
        // it finishes. The whole buffer is shown, and false marks it as transmitted.
        this.Invoke(invoked_method, new object[] { data, 0, data.Length, false });
      }
    }

    /// <summary>
    /// Event handler for channel's DataReceivedEvent.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data">Array of the data bytes</param>
    /// <param name="received_time">Timestamp of reception from driver</param>
    void channel_DataReceivedEvent(object sender, byte[] data, DateTime received_time)
    {
      if (this.Visible)
      {
        UpdateMonitorsDelegate invoked_method = new UpdateMonitorsDelegate(UpdateMonitors);
        // Same path as the transmit handler, with true so the line gets the plain received prefix.
        this.Invoke(invoked_method, new object[] { data, 0, data.Length, true });
      }
    }



    /// <summary>
    /// Write data buffer as hex bytes to rawDataMessageBox, transmitted data in color
    /// </summary>
    /// <param name="buffer">Data array to be displayed</param>
    /// <param name="offset">Array offset to display</param>
    /// <param name="count">Number of bytes to display</param>
    /// <param name="received">True, if this is received data. False, if this is for transmitted</param>
    delegate void UpdateMonitorsDelegate(byte[] buffer, int offset, int count, bool received);
    /// <summary>
    /// Builds one line of two-digit uppercase hex bytes, each followed by a space, e.g. {0x01,
    /// 0xAB} becomes "01 AB \n". Received lines are prefixed "--&gt; " in default colors.
    /// Transmitted lines get "&lt;-- " and then the hex in white on gray.
    /// </summary>
    void UpdateMonitors(byte[] buffer, int offset, int count, bool received)
    {
      // Locks on the raw message box, so writes are serialized with any other code that locks the
      // same object.
      Monitor.Enter(rawDataMessageBox);
      
      string text = "";
      for (int i = offset; i < (offset + count); i++)
      {
        text += buffer[i].ToString("X2") + " ";
      }
      text += "\n";

      if (received)
      {
        rawDataMessageBox.AppendText("--> " + text); 
      }
      else
      {
        rawDataMessageBox.AppendText("<-- ");
        rawDataMessageBox.AppendFormattedText(text, Color.Gray, Color.White); 
      }

      Monitor.Exit(rawDataMessageBox);
    }

    /// <summary>
    /// Writes one decoded frame to both panes: the raw pane gets only the direction prefix, and the
    /// interpreted pane gets the prefix followed by each frame component in its own colors.
    /// Transmitted frames use the bold overload. Each pane then gets a newline, which lies outside
    /// every recorded message range.
    /// </summary>
    public void Add(Frame frame, bool received)
    {
      RichMessage rawMessage = new RichMessage();
      RichMessage interpretedMessage = new RichMessage();
      if (received)
      {
        rawMessage.Add(new RichMessageComponent("--> ", rawDataMessageBox.BackColor, rawDataMessageBox.ForeColor));
        interpretedMessage.Add(new RichMessageComponent("--> ", rawDataMessageBox.BackColor, rawDataMessageBox.ForeColor));
      }
      else
      {
        rawMessage.Add(new RichMessageComponent("<-- ", rawDataMessageBox.BackColor, rawDataMessageBox.ForeColor));
        interpretedMessage.Add(new RichMessageComponent("<-- ", rawDataMessageBox.BackColor, rawDataMessageBox.ForeColor));
      }

      foreach (FrameComponent component in frame.Components)
        interpretedMessage.Add(new RichMessageComponent(component.Description, component.BackColor, component.ForeColor));

      if (received)
      {
        rawDataMessageBox.Add(rawMessage); 
        interpretedDataMessageBox.Add(interpretedMessage); 
      }
      else
      {
        rawDataMessageBox.Add(rawMessage, FontStyle.Bold);
        interpretedDataMessageBox.Add(interpretedMessage, FontStyle.Bold);
      }

      rawDataMessageBox.AppendText("\n");
      interpretedDataMessageBox.AppendText("\n");
    }

    private void autoScroll_Click(object sender, EventArgs e)
    {
      // The menu item starts checked, matching both boxes' default of auto-scrolling, so each
      // toggle keeps all three values in step.
      rawDataMessageBox.AutoScroll = interpretedDataMessageBox.AutoScroll = autoScrollMenuItem.Checked = !autoScrollMenuItem.Checked;
    }

    private void clearAllMessages_Click(object sender, EventArgs e)
    {
      rawDataMessageBox.Clear();
      interpretedDataMessageBox.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      // The designer container owns the context menu, so disposing it releases the popup as well.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineMonitor));
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.rawDataMessageBox = new Selnorix.GUI.RichMessageBox();
      this.popUp = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.autoScrollMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.clearAllMessagesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.tabControl2 = new System.Windows.Forms.TabControl();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.interpretedDataMessageBox = new Selnorix.GUI.RichMessageBox();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.popUp.SuspendLayout();
      this.tabControl2.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.tabControl2);
      this.splitContainer1.Panel2Collapsed = true;
      this.splitContainer1.Size = new System.Drawing.Size(592, 373);
      this.splitContainer1.SplitterDistance = 293;
      this.splitContainer1.TabIndex = 0;
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(592, 373);
      this.tabControl1.TabIndex = 0;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.rawDataMessageBox);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(584, 347);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Raw Data";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // rawDataMessageBox
      // 
      this.rawDataMessageBox.AutoScroll = true;
      this.rawDataMessageBox.ContextMenuStrip = this.popUp;
      this.rawDataMessageBox.Cursor = System.Windows.Forms.Cursors.Default;
      this.rawDataMessageBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rawDataMessageBox.HighlightColor = System.Drawing.Color.LightSkyBlue;
      this.rawDataMessageBox.Location = new System.Drawing.Point(3, 3);
      this.rawDataMessageBox.Name = "rawDataMessageBox";
      this.rawDataMessageBox.ReadOnly = true;
      this.rawDataMessageBox.Size = new System.Drawing.Size(578, 341);
      this.rawDataMessageBox.TabIndex = 0;
      this.rawDataMessageBox.Text = "";
      // 
      // popUp
      // 
      this.popUp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.autoScrollMenuItem,
            this.toolStripSeparator1,
            this.clearAllMessagesMenuItem});
      this.popUp.Name = "popUp";
      this.popUp.Size = new System.Drawing.Size(175, 54);
      // 
      // autoScrollMenuItem
      // 
      this.autoScrollMenuItem.Checked = true;
      this.autoScrollMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      this.autoScrollMenuItem.Name = "autoScrollMenuItem";
      this.autoScrollMenuItem.Size = new System.Drawing.Size(174, 22);
      this.autoScrollMenuItem.Text = "AutoScroll";
      this.autoScrollMenuItem.Click += new System.EventHandler(this.autoScroll_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(171, 6);
      // 
      // clearAllMessagesMenuItem
      // 
      this.clearAllMessagesMenuItem.Name = "clearAllMessagesMenuItem";
      this.clearAllMessagesMenuItem.Size = new System.Drawing.Size(174, 22);
      this.clearAllMessagesMenuItem.Text = "Clear All messages";
      this.clearAllMessagesMenuItem.Click += new System.EventHandler(this.clearAllMessages_Click);
      // 
      // tabControl2
      // 
      this.tabControl2.Controls.Add(this.tabPage2);
      this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl2.Location = new System.Drawing.Point(0, 0);
      this.tabControl2.Name = "tabControl2";
      this.tabControl2.SelectedIndex = 0;
      this.tabControl2.Size = new System.Drawing.Size(295, 373);
      this.tabControl2.TabIndex = 0;
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.interpretedDataMessageBox);
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(287, 347);
      this.tabPage2.TabIndex = 0;
      this.tabPage2.Text = "Interpreted Data";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // interpretedDataMessageBox
      // 
      this.interpretedDataMessageBox.AutoScroll = true;
      this.interpretedDataMessageBox.ContextMenuStrip = this.popUp;
      this.interpretedDataMessageBox.Cursor = System.Windows.Forms.Cursors.Default;
      this.interpretedDataMessageBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.interpretedDataMessageBox.HighlightColor = System.Drawing.Color.LightSkyBlue;
      this.interpretedDataMessageBox.Location = new System.Drawing.Point(3, 3);
      this.interpretedDataMessageBox.Name = "interpretedDataMessageBox";
      this.interpretedDataMessageBox.ReadOnly = true;
      this.interpretedDataMessageBox.Size = new System.Drawing.Size(281, 341);
      this.interpretedDataMessageBox.TabIndex = 0;
      this.interpretedDataMessageBox.Text = "";
      // 
      // LineMonitor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(592, 373);
      this.Controls.Add(this.splitContainer1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "LineMonitor";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LineMonitor_FormClosing);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.popUp.ResumeLayout(false);
      this.tabControl2.ResumeLayout(false);
      this.tabPage2.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
