/*
 * Renders a WaveGraph into a bitmap and checks, pixel by pixel, where one period of a sine wave is
 * drawn. The 200 by 101 size gives rows 0 to 100, with row 50 in the middle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WaveGraphDLL;
using Xunit;

namespace Tests
{
    public class WaveGraphTests
    {
        [Fact]
        public void DrawsTheWaveBetweenItsHighestAndLowestRows()
        {
            // One period of a sine over 200 pixels: the peak a quarter in, the trough three quarters in.
            var wave = new int[200];
            // An amplitude of 1000 over 200 samples puts the maximum at i = 50, the minimum at i =
            // 150 and a zero crossing at i = 100.
            for (int i = 0; i < wave.Length; i++) wave[i] = (int)Math.Round(1000 * Math.Sin(2 * Math.PI * i / wave.Length));
            using (var parent = new Panel { BackColor = Color.White, Size = new Size(200, 101) })
            using (var graph = new WaveGraph { Size = parent.Size, BackColor = Color.White, ForeColor = Color.Black })
            using (var bitmap = new Bitmap(200, 101))
            {
                parent.Controls.Add(graph);
                // Assigning null before the array shows that the property accepts null without
                // throwing.
                graph.Wave = null;
                graph.Wave = wave;
                // An opacity above 100 is taken as 100, and a Paint handler draws after the wave.
                graph.Opacity = 250;
                graph.Paint += (sender, e) => e.Graphics.FillRectangle(Brushes.Red, 199, 0, 1, 1);
                graph.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                // The red pixel survives only if the Paint handler runs after the wave has been
                // drawn.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(199, 0).ToArgb());

                Func<int, int, bool> inked = (x, y) => bitmap.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
                // Two rows are accepted at each extreme to allow for rounding when values are
                // scaled to pixels. The peak lands in the bottom rows, so larger values are drawn
                // lower.
                Assert.True(inked(150, 0) || inked(150, 1), "trough at the top row");
                Assert.True(inked(50, 99) || inked(50, 100), "peak at the bottom row");
                Assert.True(inked(100, 50), "zero crossing in the middle");
                Assert.False(inked(50, 0), "nothing drawn above the peak");
            }
        }
    }
}
