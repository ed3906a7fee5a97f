/*
 * Lets the user change three line-monitor display settings through the standard Windows colour and
 * font pickers. Each picker button follows the same steps: load the current value into the picker,
 * show the picker modally over this form, and only on OK store the choice and raise the change
 * notification under that setting's name. Cancelling changes nothing and notifies nobody. Close
 * only closes the form, since each choice is applied the moment it is picked.
 */
using System;
using System.Windows.Forms;

namespace Selnorix
{
    /// <summary>
    /// Modeless form that picks the line monitor's back colour, font and font colour. Each choice is
    /// written to the shared DisplayOptions, whose PropertyChanged every LineMonitorTab handles.
    /// </summary>
    class DisplayOptionsDialog : Form
    {
        DisplayOptions displayOptions;
        /// <summary>
        /// One colour picker serves both colour buttons, so each handler loads its own current
        /// value first; otherwise the picker would open on whichever colour was chosen last.
        /// </summary>
        ColorDialog colorDialog;
        FontDialog fontDialog;
        FlowLayoutPanel flp;
        Button backColorButton;
        Button fontButton;
        Button fontColorButton;
        Button closeButton;

        public DisplayOptionsDialog(DisplayOptions displayOptions)
        {
            this.displayOptions = displayOptions;

            Text = "Display Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            // With GrowAndShrink the form fits the stacked buttons exactly and cannot be resized
            // by the user.
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            colorDialog = new ColorDialog();
            fontDialog = new FontDialog();

            backColorButton = new Button();
            backColorButton.AutoSize = true;
            backColorButton.Text = "Back Colour...";
            backColorButton.Click += new EventHandler(backColorButton_Click);

            fontButton = new Button();
            fontButton.AutoSize = true;
            fontButton.Text = "Font...";
            fontButton.Click += new EventHandler(fontButton_Click);

            fontColorButton = new Button();
            fontColorButton.AutoSize = true;
            fontColorButton.Text = "Font Colour...";
            fontColorButton.Click += new EventHandler(fontColorButton_Click);

            closeButton = new Button();
            closeButton.AutoSize = true;
            closeButton.Text = "Close";
            closeButton.Click += new EventHandler(closeButton_Click);

            flp = new FlowLayoutPanel();
            flp.AutoSize = true;
            flp.FlowDirection = FlowDirection.TopDown;
            flp.Controls.AddRange(new Control[] { backColorButton, fontButton, fontColorButton, closeButton });
            Controls.Add(flp);
        }

        void backColorButton_Click(object sender, EventArgs e)
        {
            colorDialog.Color = displayOptions.back_color;
            if (colorDialog.ShowDialog(this) == DialogResult.OK)
            {
                displayOptions.back_color = colorDialog.Color;
                // The name passed must be the one the listeners compare against. The value is
                // stored before the notification so that the listeners read the new colour.
                displayOptions.NotifyPropertyChanged("back_color");
            }
        }

        void fontButton_Click(object sender, EventArgs e)
        {
            fontDialog.Font = displayOptions.font;
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                displayOptions.font = fontDialog.Font;
                displayOptions.NotifyPropertyChanged("font");
            }
        }

        void fontColorButton_Click(object sender, EventArgs e)
        {
            colorDialog.Color = displayOptions.font_color;
            if (colorDialog.ShowDialog(this) == DialogResult.OK)
            {
                displayOptions.font_color = colorDialog.Color;
                displayOptions.NotifyPropertyChanged("font_color");
            }
        }

        void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
