/*
 * Exercises AlvoZa's WinForms controls without a user by invoking their protected On… handlers
 * through reflection. Each test builds controls, often inside a throwaway Form so that group
 * members share a parent. It then feeds them clicks, mouse presses, wheel turns or paint events,
 * and checks selection state, colours, scroll positions and clip regions. Colours are compared
 * with ToArgb because a named Color and an equal ARGB Color are not equal under Color's Equals.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlvoZa;
using Xunit;

namespace Tests
{
    public class AlvoZaTests
    {
        /// <summary>Raises a control's own event through its protected On… method, as Windows would.</summary>
        private static void Raise(Control c, string method, EventArgs e)
        {
            // The method is looked up on Control with the argument's runtime type as the
            // signature, so OnMouseDown resolves by MouseEventArgs; Invoke still dispatches
            // virtually to the control's override.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// One click at point (0, 0); delta is the wheel amount, where −120 is one notch down in
        /// the tests below.
        /// </summary>
        private static MouseEventArgs Mouse(MouseButtons button, int delta = 0) => new MouseEventArgs(button, 1, 0, 0, delta);

        /// <summary>
        /// Every label gets the same six distinct colours so each state can be told by colour, and
        /// it is added to form so labels with one tag are siblings.
        /// </summary>
        private static ElvaroGroupLabel GroupLabel(Form form, string tag)
        {
            var label = new ElvaroGroupLabel
            {
                GroupTag = tag,
                BackColorNormal = Color.White, ForeColorNormal = Color.Black,
                BackColorSelected = Color.Blue, ForeColorSelected = Color.Yellow,
                BackColorMouseEnter = Color.Gray, ForeColorMouseEnter = Color.Red,
            };
            form.Controls.Add(label);
            return label;
        }

        [Fact]
        public void GroupLabel_ClickSelectsOneOfItsGroupAndColoursFollow()
        {
            using (var form = new Form())
            {
                var a1 = GroupLabel(form, "a");
                var a2 = GroupLabel(form, "a");
                var b1 = GroupLabel(form, "b");
                // b1 is clicked first so the later asserts can show that a click in group a leaves
                // group b's selection alone.
                Raise(b1, "OnClick", EventArgs.Empty);
                Raise(a1, "OnClick", EventArgs.Empty);
                Assert.True(a1.Selected);
                Assert.Equal(Color.Blue.ToArgb(), a1.BackColor.ToArgb());

                // Clicking a2 deselects a1 and restores its normal colours while b1 stays
                // selected: selection is exclusive only within one GroupTag.
                Raise(a2, "OnClick", EventArgs.Empty);
                Assert.True(a2.Selected);
                Assert.False(a1.Selected);
                Assert.True(b1.Selected);
                Assert.Equal(Color.White.ToArgb(), a1.BackColor.ToArgb());
                Assert.Equal(Color.Black.ToArgb(), a1.ForeColor.ToArgb());

                // An unselected label takes the mouse-enter colours on hover and returns to its
                // normal colours on leave.
                Raise(a1, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Color.Gray.ToArgb(), a1.BackColor.ToArgb());
                Assert.Equal(Color.Red.ToArgb(), a1.ForeColor.ToArgb());
                Raise(a1, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.White.ToArgb(), a1.BackColor.ToArgb());

                // A selected label keeps its selected colours on hover, and after leaving its fore
                // colour is still the selected yellow.
                Raise(a2, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Color.Blue.ToArgb(), a2.BackColor.ToArgb());
                Raise(a2, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.Yellow.ToArgb(), a2.ForeColor.ToArgb());
            }
        }

        [Fact]
        public void LeftBarButton_SelectionIsExclusiveAndOnlyLeftPressClicks()
        {
            using (var form = new Form())
            {
                var buttons = Enumerable.Range(0, 3).Select(i => new ElvaroLeftBarButton { GroupId = "g" }).ToArray();
                form.Controls.AddRange(buttons);
                object clicked = null;
                foreach (var b in buttons)
                {
                    b.ClickAll += (s, e) => clicked = s;
                }

                // Setting Selected directly also clears the previously selected button with the
                // same GroupId.
                buttons[0].Selected = true;
                buttons[1].Selected = true;
                Assert.False(buttons[0].Selected);
                Assert.True(buttons[1].Selected);

                // A left press selects the button and raises ClickAll with that button as sender.
                Raise(buttons[2], "OnMouseDown", Mouse(MouseButtons.Left));
                Assert.True(buttons[2].Selected);
                Assert.False(buttons[1].Selected);
                Assert.Same(buttons[2], clicked);

                clicked = null;
                // A right press neither selects the button nor raises ClickAll.
                Raise(buttons[0], "OnMouseDown", Mouse(MouseButtons.Right));
                Assert.False(buttons[0].Selected);
                Assert.Null(clicked);
            }
        }

        [Fact]
        public void Panel_BarSizesToDepthWheelClampsAndAddRemoveChangeWhatScrolls()
        {
            using (var form = new Form { ClientSize = new Size(300, 300) })
            {
                var panel = new ElvaroPanel { Location = new Point(0, 0), Size = new Size(100, 200) };
                form.Controls.Add(panel);
                form.Show();
                var rows = Enumerable.Range(0, 4).Select(i => new Panel { Size = new Size(80, 200) }).ToArray();
                for (int i = 0; i < rows.Length; i++)
                {
                    panel.AddControl(rows[i], new Point(0, 200 * i));
                }
                Label bar = panel.Controls.OfType<Label>().Single();
                Assert.True(bar.Visible);
                // Four 200-pixel rows make the content 800 deep in a 200-pixel panel, so the bar,
                // the panel's only Label, is 200 × 200 / 800 = 50 high.
                Assert.Equal(200 * 200 / 800, bar.Height);

                // One notch down moves the bar 30 pixels, and the content moves by that offset
                // scaled by content over visible height: 800 × 30 / 200 = 120, so row 0 goes to
                // −120 and row 2 to 280.
                Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, -120));
                Assert.Equal(30, bar.Top);
                Assert.Equal(-800 * 30 / 200, rows[0].Top);
                Assert.Equal(400 - 800 * 30 / 200, rows[2].Top);

                // Ten more notches would take the bar to 330, but it clamps at 200 − 50 = 150,
                // where content shifts 600 and the last row sits at 0.
                for (int i = 0; i < 10; i++) Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, -120));
                Assert.Equal(150, bar.Top);
                Assert.Equal(0, rows[3].Top);

                // Scrolling back clamps the bar at 0, which returns row 3 to its placed y of 600.
                for (int i = 0; i < 10; i++) Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, 120));
                Assert.Equal(0, bar.Top);
                Assert.Equal(600, rows[3].Top);

                var extra = new Panel { Size = new Size(80, 200) };
                // A fifth row makes the depth 1000 and the bar 40 high, so the bar travels 160 and
                // a full scroll shifts content 1000 × 160 / 200 = 800: extra ends at 0 and row 3
                // at −200.
                panel.AddControl(extra, new Point(0, 800));
                Assert.Equal(200 * 200 / 1000, bar.Height);
                for (int i = 0; i < 10; i++) Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, -120));
                Assert.Equal(0, extra.Top);
                Assert.Equal(-200, rows[3].Top);

                for (int i = 0; i < 10; i++) Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, 120));
                // Removing the row brings the depth back to 800, so the bar is 50 high again and
                // one notch moves row 1 from 200 to 80.
                panel.RemoveControl(extra);
                Assert.DoesNotContain(extra, panel.GetControls());
                Assert.Equal(200 * 200 / 800, bar.Height);
                Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, -120));
                Assert.Equal(200 - 800 * 30 / 200, rows[1].Top);

                // A child added straight to Controls scrolls from where it was put.
                Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, 120));
                // plain still counts toward the depth, now 1000, so one notch moves it 1000 × 30 /
                // 200 = 150, from 800 to 650.
                var plain = new Panel { Location = new Point(0, 800), Size = new Size(80, 200) };
                panel.Controls.Add(plain);
                Raise(panel, "OnMouseWheel", Mouse(MouseButtons.None, -120));
                Assert.Equal(800 - 1000 * 30 / 200, plain.Top);
            }
        }

        [Fact]
        public void Panel_ScrollBarColorDerivesHoverAndPressedColours()
        {
            using (var form = new Form())
            {
                // Hover scales each RGB channel to 90 percent and a press to 70 percent: 200, 100,
                // 50 becomes 180, 90, 45 and then 140, 70, 35. Releasing returns to the hover
                // colour, and leaving returns to the base colour.
                var panel = new ElvaroPanel { ScrollBarColor = Color.FromArgb(200, 100, 50) };
                form.Controls.Add(panel);
                Label bar = panel.Controls.OfType<Label>().Single();
                Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), bar.BackColor.ToArgb());
                Raise(bar, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Color.FromArgb(180, 90, 45).ToArgb(), bar.BackColor.ToArgb());
                Raise(bar, "OnMouseDown", Mouse(MouseButtons.Left));
                Assert.Equal(Color.FromArgb(140, 70, 35).ToArgb(), bar.BackColor.ToArgb());
                Raise(bar, "OnMouseUp", Mouse(MouseButtons.Left));
                Assert.Equal(Color.FromArgb(180, 90, 45).ToArgb(), bar.BackColor.ToArgb());
                Raise(bar, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), bar.BackColor.ToArgb());
            }
        }

        [Fact]
        public void RoundPictureBox_FirstPaintClipsToTheClientEllipse()
        {
            using (var box = new RoundRectPictureBox { Size = new Size(80, 60) })
            using (var bitmap = new Bitmap(80, 60))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // A single paint over the client rectangle is enough to set the region to the 80 ×
                // 60 ellipse, whose bounds equal that rectangle.
                Raise(box, "OnPaint", new PaintEventArgs(g, box.ClientRectangle));
                Assert.Equal(new RectangleF(0, 0, 80, 60), box.Region.GetBounds(g));
            }
        }

        [Fact]
        public void LabelButton_ColoursFollowEnterDownLeave()
        {
            // The button works alone, outside any form; leaving straight after a press, with no
            // mouse-up, still restores the normal colour.
            var button = new ElvaroLabelButton { BackColorNormal = Color.White, BackColorMouseEnter = Color.Gray, BackColorMouseDown = Color.Black };
            Raise(button, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(Color.Gray.ToArgb(), button.BackColor.ToArgb());
            Raise(button, "OnMouseDown", Mouse(MouseButtons.Left));
            Assert.Equal(Color.Black.ToArgb(), button.BackColor.ToArgb());
            Raise(button, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(Color.White.ToArgb(), button.BackColor.ToArgb());
        }
    }
}
