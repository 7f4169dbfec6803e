// Stand-in for the companion program SR-BALL-APP-000-v6.1.1-20211204.exe, a host program that
// SoundPatternRecognizer starts and that is not rebuilt here: it only shows a small window saying so.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Companion
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new Form { Text = "SR-BALL-APP-000-v6.1.1-20211204", ClientSize = new Size(360, 80) };
            form.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "Stand-in for the companion program SR-BALL-APP-000-v6.1.1-20211204.exe"
            });
            Application.Run(form);
        }
    }
}
