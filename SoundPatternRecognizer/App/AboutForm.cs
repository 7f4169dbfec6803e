/*
 * Builds a fixed-size dialog whose single label fills the client area and shows the product name
 * and version, which Application takes from the entry assembly's attributes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SoundPatternRecognizer.App
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text = "About " + Application.ProductName;
            ClientSize = new Size(300, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // CenterParent takes effect when the form is shown modally with ShowDialog.
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = Application.ProductName + "\r\nVersion " + Application.ProductVersion
            });
        }
    }
}
