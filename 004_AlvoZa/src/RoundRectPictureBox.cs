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
            Paint += (s, e) =>
            {
                // The clip region is built only on the first paint, so resizing afterwards keeps
                // the first ellipse.
                if (HasExecuted) return;
                HasExecuted = true;
                using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    gp.AddEllipse(ClientRectangle);
                    using (Region rg = new Region(gp))
                    {
                        // Region is assigned from a region that is disposed right after; the
                        // control keeps its own region from this assignment.
                        this.Region = rg;
                    }
                }

            };
        }


    }
}
