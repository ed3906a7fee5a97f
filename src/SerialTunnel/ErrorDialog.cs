using System.ComponentModel;
using System.Windows.Forms;

namespace SerialTunnel
{
    /// <summary>
    /// Designed with Visual Studio's Windows Form Designer
    /// </summary>
    public partial class ErrorDialog : Form
    {
        /// <summary>
        /// The form shows itself as soon as it is built, and the label auto-sizes to fit the
        /// message.
        /// </summary>
        public ErrorDialog(string error)
        {
            InitializeComponent();
            this.errorLabel.Text = error;
            this.Show();
        }
    }
}
