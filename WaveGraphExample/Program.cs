/*
 * Fills a 600-sample array with a decaying sine, then hosts a WaveGraph docked to fill a white
 * window and hands it the samples.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WaveGraphDLL;

namespace WaveGraphExample
{
    // A small window holding a WaveGraph that shows a computed wave: a decaying tone.
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var wave = new int[600];
            for (int i = 0; i < wave.Length; i++)
                wave[i] = (int)(1000 * Math.Exp(-i / 200.0) * Math.Sin(i / 6.0));

            var form = new Form { Text = "WaveGraph example", ClientSize = new Size(640, 240), BackColor = Color.White };
            var graph = new WaveGraph { Dock = DockStyle.Fill, ForeColor = Color.Blue, BackColor = Color.White };
            form.Controls.Add(graph);
            graph.Wave = wave;
            Application.Run(form);
        }
    }
}
