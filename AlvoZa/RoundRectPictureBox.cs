using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

namespace AlvoZa
{
    /// <summary>
    /// Picture box clipped to an ellipse that fills the client rectangle; with equal width and
    /// height the result is a circle.
    /// </summary>
    public class RoundRectPictureBox : PictureBox
    {
        bool HasExecuted = false;

        public RoundRectPictureBox()
        {
            RegisterEvent();
        }

        private void RegisterEvent()
        {
            // A new size builds the clip region again at the next paint.
            Resize += (s, e) =>
            {
                HasExecuted = false;
                Invalidate();
            };
            Paint += (s, e) =>
            {
                // The clip region is built on the first paint after each size change.
                if (HasExecuted) return;
                HasExecuted = true;
                using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    gp.AddEllipse(ClientRectangle);
                    // The control keeps the region it is given, so only the one it replaces is
                    // disposed.
                    Region rg = this.Region;
                    this.Region = new Region(gp);
                    rg?.Dispose();
                }

            };
        }


    }
}
