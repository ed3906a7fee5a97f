/*
 * Derives from RichTextBox without adding any state or behaviour.
 */
using System.Windows.Forms;

namespace Selnorix
{
    class CommChannelTextBox : System.Windows.Forms.RichTextBox
    {
        // Constructor.
        public CommChannelTextBox()
        {
            
        }
    }
}
