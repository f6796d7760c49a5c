/*
 * Builds a sidebar tab from a Panel that holds an inner label for icon and text and a thin strip
 * marking the selected state. The content properties write straight through to the inner label.
 * The Selected setter swaps the icon, text color and background, then clears every sibling tab in
 * the same parent that has an equal GroupId. A left or middle press on the panel or the inner
 * label selects the tab and raises ClickAll, while hover only tints a tab that is not selected.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace AlvoZa
{
    public class ElvaroLeftBarButton : Panel
    {
        /// <summary>
        /// Inner label showing the icon above the text; IcoLocation places it and IcoSize sizes it.
        /// </summary>
        Label lbContent;
        /// <summary>
        /// Three-pixel strip on the right edge, visible only while the tab is selected.
        /// </summary>
        Label lbSelected;
        private System.Drawing.Image _IcoImage;
        private string _Content;
        private Font _ContentFont;
        private Point _IcoLocation;
        private Size _IcoSize;
        private bool _Selected;


        #region 外观
        /// <summary>
        /// Panel图标
        /// </summary>
        [Category("内容")]
        [Description("普通状态图标")]
        public System.Drawing.Image IcoImage
        {
            get { return _IcoImage; }
            set
            {
                _IcoImage = value;
                lbContent.Image = value;
            }
        }


        /// <summary>
        /// 选中图标
        /// </summary>
        [Category("内容")]
        [Description("选中状态图标")]
        public System.Drawing.Image IcoImageSelect { get; set; }



        /// <summary>
        /// 文字
        /// </summary>
        [Category("内容")]
        [Description("文字")]
        public string Content
        {
            get { return _Content; }
            set
            {
                _Content = value;
                lbContent.Text = value;
            }
        }


        /// <summary>
        /// 文字字体
        /// </summary>
        [Category("内容")]
        [Description("文字字体")]
        public Font ContentFont
        {
            get { return _ContentFont; }
            set
            {
                _ContentFont = value;
                lbContent.Font = value;
            }
        }

        /// <summary>
        /// 选中的颜色
        /// </summary>
        [Category("内容")]
        [Description("选中文字颜色")]
        public Color ColorSelected { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        [Category("内容")]
        [Description("内容位置")]
        public Point IcoLocation
        {
            get { return _IcoLocation; }
            set
            {
                _IcoLocation = value;
                lbContent.Location = value;
            }
        }


        /// <summary>
        /// 大小
        /// </summary>
        [Category("内容")]
        [Description("内容大小")]
        public Size IcoSize
        {
            get { return _IcoSize; }
            set
            {
                _IcoSize = value;
                lbContent.Size = value;
            }
        }

        /// <summary>
        /// UID
        /// </summary>

        public Guid Uid { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 组的编号
        /// </summary>
        [Category("内容")]
        [Description("分组编号")]
        public string GroupId { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        [Category("内容")]
        [Description("是否选中")]
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                // An unchanged value returns at once. A sibling set to false restyles and then
                // leaves at the !value check below, so clearing never cascades.
                if (_Selected == value)
                    return;
                _Selected = value;
                //设置外观
                lbContent.Image = _Selected ? IcoImageSelect : IcoImage;
                // Unselected text returns to the fixed gray 70,70,70 that InitUI also uses.
                lbContent.ForeColor = _Selected ? ColorSelected : Color.FromArgb(70, 70, 70);
                lbContent.BackColor = _Selected ? Color.WhiteSmoke : Color.Transparent;
                // The panel copies the inner label's background, so a selected tab shows
                // WhiteSmoke across its whole area.
                this.BackColor = lbContent.BackColor;
                lbSelected.Visible = _Selected;

                //如果将自己设置为选中，需要将所在容器内其他Tab设置为不选中
                if (!value || Parent == null)
                    return;
                foreach (Control c in Parent.Controls)
                {
                    ElvaroLeftBarButton tab = c as ElvaroLeftBarButton;
                    // Siblings are matched by GroupId and told apart by Uid, a Guid made per
                    // instance; a null GroupId matches other null GroupIds.
                    if (tab != null && tab.GroupId == GroupId && tab.Uid != Uid)
                    {
                        if (tab.Selected)
                        {
                            tab.Selected = false;
                        }
                    }
                }
            }
        }
        #endregion 外观




        public ElvaroLeftBarButton()
        {
            // Double buffering, with all painting done in WM_PAINT, reduces flicker when the
            // background changes on hover.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            // InitUI must run before RegisterEvent, which subscribes to lbContent's events, and
            // before any property setter writes to lbContent.
            InitUI();

            RegisterEvent();
        }

        private void InitUI()
        {
            this.BackColor = Color.Transparent;
            //1.内部item
            lbContent = new Label()
            {
                ImageAlign = ContentAlignment.TopCenter,
                TextAlign = ContentAlignment.BottomCenter,
                ForeColor = Color.FromArgb(70, 70, 70),
                BackColor = Color.Transparent,
            };
            //2.右上角
            lbSelected = new Label()
            {
                AutoSize = false,
                BackColor = Color.FromArgb(0, 125, 255),
                Location = new Point(Width - 3, 0),
                Size = new Size(3, Height),
                Anchor = AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom,
                Visible = false,
            };

            //添加
            Controls.Add(lbContent);
            // The strip is placed from the panel's size at construction. After that, its right
            // anchor keeps it on the right edge, and the SizeChanged handler keeps its height
            // equal to the panel's.
            Controls.Add(lbSelected);
        }

        private void RegisterEvent()
        {
            MouseEnter += ElvaroLeftBarButton_MouseEnter;
            MouseLeave += ElvaroLeftBarButton_MouseLeave;
            MouseDown += ElvaroLeftBarButton_MouseDown;

            // The inner label covers most of the tab and takes pointer events itself, so it is
            // wired to the same handlers.
            lbContent.MouseEnter += ElvaroLeftBarButton_MouseEnter;
            lbContent.MouseLeave += ElvaroLeftBarButton_MouseLeave;
            lbContent.MouseDown += ElvaroLeftBarButton_MouseDown;

            SizeChanged += (s, e) =>
            {
                lbSelected.Height = Height;
            };
        }



        private void ElvaroLeftBarButton_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button is ignored; left and middle presses both select.
            if (e.Button == MouseButtons.Right) return;
            // ClickAll is raised on every press after selecting, even when the tab was already
            // selected; sender is the panel or the inner label, whichever was pressed.
            Selected = true;

            //对外发布事件
            ClickAll?.Invoke(sender, e);
        }

        private void ElvaroLeftBarButton_MouseEnter(object sender, EventArgs e)
        {
            // A selected tab keeps its WhiteSmoke background; hover and leave only tint an
            // unselected one.
            if (Selected) return;
            BackColor = Color.FromArgb(250, 250, 250);
        }

        private void ElvaroLeftBarButton_MouseLeave(object sender, EventArgs e)
        {
            if (Selected) return;
            BackColor = Color.Transparent;
        }

        //声明一个事件
        public event ClickAllHandler ClickAll;

    }
}
