/*
 * A transparent control that plots an integer sample array as a line around the vertical centre,
 * scaled so the largest deviation from the rounded mean fills half the height. Setting Wave,
 * Opacity or BackColor invalidates the parent's area under the control, so the parent redraws
 * beneath it first. OnPaint draws one step per pixel column, either stepping through samples or
 * drawing min-to-max bars when several samples share a column.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace WaveGraphDLL
{
    [Designer(typeof(WaveGraphDesigner))]
    public class WaveGraph : System.Windows.Forms.Control
    {
        /// <summary>
        /// Samples to plot; while null, the first paint fills it with random values.
        /// </summary>
        private int[] wave;

        /// <summary>
        /// Rounded mean of the samples and the vertical baseline: each sample is drawn at its
        /// offset from this value.
        /// </summary>
        public int WaveAverage { get; private set; }

        private int opacity = 100;

        private int alpha;

        public WaveGraph()
        {
            SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            // Opaque stops the control painting its own background, so what the parent drew
            // underneath stays visible unless OnPaint fills it.
            SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
            this.BackColor = Color.Transparent;
        }

        public int[] Wave
        {
            get
            {
                return wave;
            }
            set
            {
                wave = value;
                // Null or empty arrays give an average of 0, and a parent invalidation that
                // includes children makes the area repaint underneath too.
                WaveAverage = wave != null && wave.Length > 0 ? (int)Math.Round(wave.Average()) : 0;
                if (Parent != null) Parent.Invalidate(Bounds, true);
            }
        }

        public int Opacity
        {
            get
            {
                // The getter clamps the stored value into 1..100 and writes it back, so a set
                // value of 250 reads as 100 and 0 reads as 1.
                if (opacity > 100) opacity = 100; else if (opacity < 1) opacity = 1;
                return opacity;
            }
            set
            {
                opacity = value;
                if (Parent != null) Parent.Invalidate(Bounds, true);
            }
        }

        public bool drag;
        public bool enab;
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams CP = base.CreateParams;
                CP.ExStyle |= 0x20;
                return CP;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (wave == null) GenerateSampleWave();
            // An empty array draws nothing, not even the background, and Paint handlers are not
            // raised.
            if (wave.Length > 0)
            {
                Graphics g = e.Graphics;
                Rectangle r = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
                Color bg = Parent.BackColor;
                // Example: Opacity 50 gives 50 * 255 / 100 = 127 with integer division.
                this.alpha = Opacity * 255 / 100;
                SolidBrush bgBrush;
                if (drag)
                {
                    Color rgb;
                    if (this.BackColor != Color.Transparent)
                    {
                        // Blends BackColor over the parent colour with integer arithmetic: R 200
                        // over 100 at alpha 127 gives 99 + 50 = 149, then painted at full alpha.
                        int r1 = this.BackColor.R * this.alpha / 255 + (bg.R * (255 - this.alpha)) / 255;
                        int g1 = this.BackColor.G * this.alpha / 255 + (bg.G * (255 - this.alpha)) / 255;
                        int b1 = this.BackColor.B * this.alpha / 255 + (bg.B * (255 - this.alpha)) / 255;
                        rgb = Color.FromArgb(r1, g1, b1);
                    }
                    else rgb = bg;
                    this.alpha = 255;
                    bgBrush = new SolidBrush(Color.FromArgb(this.alpha, rgb));
                }
                else bgBrush = new SolidBrush(Color.FromArgb(this.alpha, this.BackColor));
                Pen pen = new Pen(this.ForeColor);
                if (this.BackColor != Color.Transparent || drag)
                {
                    g.FillRectangle(bgBrush, r);
                }
                int middle = r.Top + (int)Math.Round((double)r.Height / 2);
                // Samples per column: 400 samples at width 400 give 1 and the stepping branch; at
                // width 200 they give 2 and the span branch.
                double ratioX = (double)wave.Length / (r.Width + 1);
                int valueRendered = (int)Math.Ceiling(ratioX);
                int valueRenderedIndex = 0;
                if (valueRendered == 1)
                    {
                        // Maps the largest deviation from the average to half the height; Math.Max
                        // avoids dividing by zero when every sample equals the average.
                        double ratioY = Math.Floor((double)r.Height / 2) / Math.Max(1, wave.Max(i => Math.Abs(i - WaveAverage)));
                        int last = middle + (int)Math.Round((wave[0] - WaveAverage) * ratioY);
                        int lastRendered = last;
                        for (int i = (r.Left + 1); i <= r.Right; i++)
                        {
                            int idx = (int)Math.Floor((i - r.Left) * ratioX);
                            // Moves to a new sample only when the column index reaches it;
                            // otherwise the previous y repeats, giving flat steps when samples are
                            // fewer than columns.
                            if (idx > valueRenderedIndex)
                            {
                                valueRenderedIndex = idx;
                                lastRendered = middle + (int)Math.Round((wave[idx] - WaveAverage) * ratioY);
                            }
                            g.DrawLine(pen, new Point(i - 1, last), new Point(i, lastRendered));
                            last = lastRendered;
                        }
                    }
                    else
                    {
                        double ratioY = Math.Floor((double)r.Height / 2) / Math.Max(1, wave.Max(i => Math.Abs(i - WaveAverage)));
                        int firstRendered = middle + (int)Math.Round((wave[0] - WaveAverage) * ratioY);
                        int lastRendered = firstRendered;
                        for (int i = (r.Left + 1); i <= r.Right; i++)
                        {
                            int idx = (int)Math.Floor((i - r.Left) * ratioX);
                            lastRendered = middle + (int)Math.Round((wave[idx] - WaveAverage) * ratioY);
                            // A column covering several new samples copies samples
                            // valueRenderedIndex+1 through idx (with ratioX 2, column 1 copies 1
                            // and 2) and draws a vertical bar from minimum to maximum.
                            if (idx - valueRenderedIndex > 1)
                            {
                                var sub = new int[idx - valueRenderedIndex];
                                Array.Copy(wave, valueRenderedIndex+1, sub, 0, idx - valueRenderedIndex);

                                int high = (int)Math.Round((sub.Max() - WaveAverage) * ratioY);
                                int low =  (int)Math.Round((sub.Min() - WaveAverage) * ratioY);

                                if (high == low) 
                                    g.DrawLine(pen, new Point(i - 1, firstRendered), new Point(i, (middle + high)));
                                else
                                    g.DrawLine(pen, new Point(i, (middle + low)), new Point(i, (middle + high)));
                            }
                            else g.DrawLine(pen, new Point(i - 1, firstRendered), new Point(i, lastRendered));
                            valueRenderedIndex = idx;
                            firstRendered = lastRendered;
                        }
                    }
                pen.Dispose();
                bgBrush.Dispose();
                base.OnPaint(e);
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (Parent != null) Parent.Invalidate(Bounds, true);
            base.OnBackColorChanged(e);
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            Invalidate();
            base.OnParentBackColorChanged(e);
        }

        private void GenerateSampleWave()
        {
            var r = new Random();
            wave = new int[400];
            for (int i = 0; i < wave.Length; i++) wave[i] = r.Next();
            WaveAverage = (int)Math.Round(wave.Average());
        }
    }
}
