/*
 * Holds analyzer output in a docked rich text box, appending either plain text or a styled run
 * whose colours and font style apply to that run only.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Selnorix
{
    class AnalyzerMainTab : TabPage
    {
        private RichTextBox textBox;
        private Font        defaultFont;
        private Color       defaultBackColor;
        private Color       defaultFontColor;
        private int         count;

        public AnalyzerMainTab()
        {
            Text = "Analyzer";

            textBox = new RichTextBox();
            textBox.Dock = DockStyle.Fill;
            Controls.Add(textBox);

            // These defaults come from the freshly created box, and the styled overload restores
            // them after each run.
            defaultFont      = new Font(textBox.Font, FontStyle.Regular);
            defaultBackColor = textBox.BackColor;
            defaultFontColor = textBox.ForeColor;
            count = 0;
        }

        public void AddText(String text)
        {
            textBox.AppendText(text);
            count += text.Length;
        }

        public void AddText(String text, Color backColor, Color fontColor, FontStyle fontStyle)
        {
            // Starts from the box's real length rather than the running total, so with 40
            // characters present, appending "abc" selects and styles characters 40 to 42.
            count = textBox.TextLength;
            textBox.AppendText(text);
            int textLength = textBox.TextLength - count;

            textBox.Select(count, textLength);
            textBox.SelectionBackColor = backColor;
            textBox.SelectionColor     = fontColor;
            textBox.SelectionFont      = new Font(defaultFont, fontStyle);

            count += textLength;
            // Collapsing the selection to the end and resetting its style keeps later appended
            // text from inheriting this run's colours.
            textBox.Select(count, 0);
            textBox.SelectionBackColor = defaultBackColor;
            textBox.SelectionColor = defaultFontColor;
            textBox.SelectionFont  = defaultFont;
        }
    }
}
