/*
 * Sets the control's drag flag while it is dragged on the design surface and clears it when the
 * mouse leaves, switching how its background is painted.
 */
namespace WaveGraphDLL
{
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    class WaveGraphDesigner: System.Windows.Forms.Design.ControlDesigner
    {
        WaveGraph myControl;

        protected override void OnMouseDragMove(int x, int y)
        {
            myControl = (WaveGraph)this.Control;
            myControl.drag = true;
            base.OnMouseDragMove(x, y);
        }

        protected override void OnMouseLeave()
        {
            myControl = (WaveGraph)this.Control;
            myControl.drag = false;
            base.OnMouseLeave();
        }
    }
}
