/*
 * Builds one window that shows several AlvoZa controls with sample settings, and runs it as the
 * application's main form. Main starts the message loop on an STA thread. ExampleForm's
 * constructor lays everything out in fixed client coordinates: three grouped left-bar buttons that
 * report clicks into a label, a scrolling panel filled with thirteen rows, two grouped tab labels,
 * a label button, a round picture box over a generated bitmap, and two further buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlvoZa;

namespace AlvoZa.Example
{
    /// <summary>
    /// Opens one form that shows every control of the AlvoZa library.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Visual styles must be enabled before the first form is created, or the controls draw
            // with the classic look.
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }

    public class ExampleForm : Form
    {
        public ExampleForm()
        {
            Text = "AlvoZa";
            ClientSize = new Size(560, 380);

            // Left bar: three buttons of one group; ClickAll tells which one was pressed.
            Label clicked = new Label { Location = new Point(10, 250), Size = new Size(150, 20), Text = "clicked: -" };
            // Buttons are stacked 75 pixels apart with a height of 70, so button i = 2 sits at y =
            // 160 and ends at 230, above the label at 250.
            for (int i = 0; i < 3; i++)
            {
                ElvaroLeftBarButton button = new ElvaroLeftBarButton
                {
                    Location = new Point(10, 10 + 75 * i),
                    Size = new Size(90, 70),
                    GroupId = "left",
                    Content = "Tab " + (i + 1),
                    IcoLocation = new Point(0, 0),
                    IcoSize = new Size(87, 70),
                    ColorSelected = Color.RoyalBlue,
                };
                // The lambda captures the button declared inside this iteration, so each handler
                // reports its own Content rather than the last one's.
                button.ClickAll += (s, e) => clicked.Text = "clicked: " + button.Content;
                Controls.Add(button);
            }
            Controls.Add(clicked);

            // Scrolling panel: more rows than fit, one of them added through AddControl.
            ElvaroPanel panel = new ElvaroPanel { Location = new Point(120, 10), Size = new Size(200, 200), BorderStyle = BorderStyle.FixedSingle, ScrollBarColor = Color.Silver };
            // Twelve rows 40 pixels apart start as low as y = 5 + 40 × 11 = 445, well past the
            // panel's 200-pixel height.
            for (int i = 0; i < 12; i++)
            {
                panel.Controls.Add(new Label { Location = new Point(5, 5 + 40 * i), Size = new Size(170, 35), BackColor = Color.Honeydew, Text = "Row " + (i + 1) });
            }
            // Row 13 is placed at y = 5 + 40 × 12 = 485, directly below row 12, which ends at 480.
            panel.AddControl(new Label { Size = new Size(170, 35), BackColor = Color.MistyRose, Text = "Row 13 (AddControl)" }, new Point(5, 5 + 40 * 12));
            panel.Release();
            panel.PerformLayout();
            panel.ActiveSlidingEffect();
            Controls.Add(panel);

            // Two tab labels of one group.
            for (int i = 0; i < 2; i++)
            {
                Controls.Add(new ElvaroGroupLabel
                {
                    Location = new Point(340 + 100 * i, 10),
                    Size = new Size(90, 30),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = "Group " + (i + 1),
                    GroupTag = "tabs",
                    BackColorNormal = Color.Gainsboro,
                    ForeColorNormal = Color.Black,
                    BackColorSelected = Color.SteelBlue,
                    ForeColorSelected = Color.White,
                    BackColorMouseEnter = Color.LightSteelBlue,
                    ForeColorMouseEnter = Color.Black,
                    BackColor = Color.Gainsboro,
                });
            }

            Controls.Add(new ElvaroLabelButton
            {
                Location = new Point(340, 60),
                Size = new Size(190, 30),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "Label button",
                BackColor = Color.LightGray,
                BackColorNormal = Color.LightGray,
                BackColorMouseEnter = Color.Silver,
                BackColorMouseDown = Color.Gray,
            });

            // The picture is a plain 80 × 80 orange bitmap, the same size as the box that shows
            // it.
            Bitmap picture = new Bitmap(80, 80);
            using (Graphics g = Graphics.FromImage(picture))
            {
                g.Clear(Color.Orange);
            }
            Controls.Add(new RoundRectPictureBox { Location = new Point(340, 110), Size = new Size(80, 80), Image = picture });
            Controls.Add(new ElvaroButtonEx { Location = new Point(340, 210), Size = new Size(120, 30), Text = "Button" });
            Controls.Add(new ElvaroDownloadButton { Location = new Point(340, 260), Size = new Size(120, 30), BackColor = Color.LightGreen });
        }
    }
}
