/*
 * Implements a panel with its own vertical scroll bar, drawn as a Label, that scrolls by moving
 * each child relative to a saved position instead of using native scrolling. dicPoint maps each
 * child to its unscrolled location, and LayoutFunc derives the content depth from it and sizes the
 * bar. Each scroll path (bar drag, wheel, content drag after ActiveSlidingEffect, and
 * SetVScroolBarPosition) places the bar and then calls RepositionControls to shift all children by
 * one offset. While the panel is locked, which is the default, LayoutFunc only resizes the bar;
 * after Release it also restores and re-records the saved positions.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace AlvoZa
{
    public class ElvaroPanel : Panel
    {
        /// <summary>
        /// Drag state: whether a drag is running, the bar's Top when it began, and the pointer's
        /// screen Y when it began. curState is a field, so its members are assigned in place; read
        /// through a property, the struct would be a copy.
        /// </summary>
        struct StateStruct
        {
            public bool IsMouseDown { get; set; }
            public int VScrollBarIniY { get; set; }
            public int MouseIniY { get; set; }
        }
        /// <summary>
        /// Content height in pixels, never less than Height; it sets the bar's length and converts
        /// the bar's Top into a content offset.
        /// </summary>
        private int MaxDepth;
        private StateStruct curState;

        #region ScrollBar
        [Category("外观")]
        [Description("滚动条颜色")]
        public Color ScrollBarColor
        {
            get { return ScrollBarColor_Normal; }
            set
            {
                VScrollBar.BackColor = value;
                ScrollBarColor_Normal = value;
                // Hover and release shades keep 90% of each channel and the pressed shade keeps
                // 70%, using integer division: 200,100,50 gives 180,90,45 and 140,70,35. These
                // shades are fully opaque.
                ScrollBarColor_MouseIn = Color.FromArgb(value.R * 9 / 10, value.G * 9 / 10, value.B * 9 / 10);
                ScrollBarColor_MouseDown = Color.FromArgb(value.R * 7 / 10, value.G * 7 / 10, value.B * 7 / 10);
                ScrollBarColor_MouseUp = Color.FromArgb(value.R * 9 / 10, value.G * 9 / 10, value.B * 9 / 10);
            }
        }

        private Label VScrollBar = new Label();
        private Color ScrollBarColor_Normal = Color.LightGray;
        private Color ScrollBarColor_MouseIn = Color.DarkGray;
        private Color ScrollBarColor_MouseDown = Color.Gray;
        private Color ScrollBarColor_MouseUp = Color.DarkGray;
        #endregion

        [Category("外观")]
        [Description("滚动条宽度")]
        public int ScrollBarWidth { get; set; } = 10;

        /// <summary>
        /// Unscrolled location of each child, excluding the bar; scrolling computes new locations
        /// from these entries, never from where the children currently stand.
        /// </summary>
        private Dictionary<Control, Point> dicPoint = new Dictionary<Control, Point>();

        /// <summary>
        /// Starts locked, so until Release is called LayoutFunc neither moves children nor rewrites
        /// dicPoint.
        /// </summary>
        private bool _Lock = true;

        public ElvaroPanel()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            InitScrollBar();
            RegisterEvent();
        }

        private void InitScrollBar()
        {
            // The native scroll bar is hidden; the Label bar takes its place and stays hidden
            // until LayoutFunc finds content below the panel.
            VerticalScroll.Visible = false;
            VScrollBar.Visible = false;
            VScrollBar.Location = new Point(Width - ScrollBarWidth - 1, 0);
            VScrollBar.Width = ScrollBarWidth;
            VScrollBar.BackColor = ScrollBarColor;
            VScrollBar.Anchor = AnchorStyles.Right;
            Controls.Add(VScrollBar);
        }

        private void RegisterEvent()
        {
            // A child added through Controls, locked or not, is recorded where it stands, so
            // scrolling can move it.
            ControlAdded += (s, e) =>
            {
                if (e.Control != VScrollBar && !dicPoint.ContainsKey(e.Control))
                    dicPoint.Add(e.Control, e.Control.Location);
            };
            Layout += (s, e) =>
            {
                // While curState.IsMouseDown is set, during a drag or a wheel step, any Layout
                // raised as children move skips recomputing depth and records.
                if (curState.IsMouseDown) return;
                LayoutFunc();
            };
            RegisterEvent_VScrollBar();
            RegisterEvent_MouseWheel();
        }

        public void LayoutFunc()
        {
            //调整VScrollBar
            VScrollBar.Left = Width - ScrollBarWidth - 1;
            VScrollBar.Width = ScrollBarWidth;
            //最高处不够往下排
            MaxDepth = Height;
            if (dicPoint != null && dicPoint.Count > 0)
            {
                // Content depth is the lowest saved bottom, whatever order dicPoint is in.
                MaxDepth = dicPoint.Max(o => o.Value.Y + o.Key.Height);
            }


            // Current bottoms are counted too, covering children placed without a record and
            // children that now sit lower than their saved spot.
            foreach (Control c in Controls)
            {
                if (c.Bottom > MaxDepth)
                    MaxDepth = c.Bottom;
            }
            VScrollBar.Visible = MaxDepth > Height;
            if (MaxDepth > Height)
            {
                // Bar length is the visible fraction of the track: Height 200 and depth 800 give a
                // 50-pixel bar.
                VScrollBar.Height = Height * Height / MaxDepth;
            }

            //如果处在被调整过的状态，不要修改字典
            if (_Lock) return;

            //默认位置设置
            //resizechange
            if (dicPoint != null && dicPoint.Count > 0)
            {
                // When unlocked, each recorded child is first put back at its saved spot, undoing
                // any scroll offset, before the records are rebuilt from those positions.
                foreach (Control c in Controls)
                {
                    if (dicPoint.ContainsKey(c))
                    {
                        if (c != VScrollBar)//拖动时不适用
                            c.Location = dicPoint[c];
                    }
                }
            }
            // Rebuilding from Controls drops records of children no longer in the panel and adds
            // children that had no record.
            dicPoint.Clear();
            foreach (Control c in Controls)
            {
                if (c != VScrollBar)
                {
                    dicPoint.Add(c, c.Location);
                }
            }
            // Kept in Y order, top first.
            dicPoint = dicPoint.OrderBy(o => o.Value.Y).ToDictionary(p => p.Key, o => o.Value);
        }

        private void RegisterEvent_VScrollBar()
        {
            VScrollBar.MouseEnter += (s, e) =>
            {
                VScrollBar.BackColor = ScrollBarColor_MouseIn;
            };

            VScrollBar.MouseDown += (s, e) =>
            {
                VScrollBar.BackColor = ScrollBarColor_MouseDown;
            };

            VScrollBar.MouseUp += (s, e) =>
            {
                VScrollBar.BackColor = ScrollBarColor_MouseUp;
            };

            VScrollBar.MouseLeave += (s, e) =>
            {
                VScrollBar.BackColor = ScrollBarColor;
            };

            VScrollBar.MouseDown += (s, e) =>
            {
                if (!curState.IsMouseDown)
                {
                    curState.IsMouseDown = true;
                    // The bar's Top and the pointer's screen Y are taken at the press. Each move
                    // is measured from these, and screen coordinates stay fixed while the bar
                    // moves under the pointer.
                    curState.VScrollBarIniY = VScrollBar.Top;
                    curState.MouseIniY = MousePosition.Y;
                }
            };

            VScrollBar.MouseMove += (s, e) =>
            {
                if (curState.IsMouseDown)
                {
                    int newY = curState.VScrollBarIniY + (MousePosition.Y - curState.MouseIniY);
                    // A move past either end is clamped to it, so dragging reaches the top and the
                    // bottom.
                    newY = Math.Max(0, Math.Min(newY, Height - VScrollBar.Height));
                    VScrollBar.Location = new Point(VScrollBar.Location.X, newY);
                    // The offset scales the bar's Top by depth over Height. With Height 200, depth
                    // 800 and a 50-pixel bar at its lowest Top of 150, the offset is 600, so a
                    // content bottom of 800 lands at 200, the panel's bottom edge.
                    RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
                }
            };

            VScrollBar.MouseUp += (s, e) =>
            {
                // Releasing ends the drag and lets the next Layout run LayoutFunc again.
                curState.IsMouseDown = false;
            };
        }

        private void RegisterEvent_MouseWheel()
        {
            MouseWheel += (s, e) =>
            {
                // A hidden bar means no content lies below the edge, so the wheel does nothing.
                if (!VScrollBar.Visible) return;
                VScrollBar.BringToFront();
                // The flag keeps Layout from running LayoutFunc while children move, and each
                // branch below clears it afterwards.
                curState.IsMouseDown = true;
                // Each notch moves the bar 30 pixels whatever the Delta size: a positive Delta
                // (wheel up) moves the bar up, and a negative one moves it down.
                int deltaY = e.Delta > 0 ? 30 : -30;
                int newY = VScrollBar.Location.Y - deltaY;
                // The wheel clamps to the ends, as dragging does.
                if (newY <= 0)
                {
                    VScrollBar.Location = new Point(VScrollBar.Location.X, 0);
                    RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
                    curState.IsMouseDown = false;
                }
                else if (newY >= Height - VScrollBar.Height)
                {
                    VScrollBar.Location = new Point(VScrollBar.Location.X, Height - VScrollBar.Height);
                    RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
                    curState.IsMouseDown = false;
                }
                else
                {
                    VScrollBar.Location = new Point(VScrollBar.Location.X, newY);
                    RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
                    curState.IsMouseDown = false;
                }
            };
        }

        private void RepositionControls(int deltaX, int deltaY)
        {
            foreach (Control c in Controls)//内部控件
            {
                // Every child moves by the same offset from its saved spot, so the arrangement is
                // kept, and the bar stays where it is.
                if (c == VScrollBar) continue;
                // Every child other than the bar is in dicPoint, recorded when it was added.
                Point pCurrent = dicPoint[c];
                c.Location = new Point(pCurrent.X - deltaX, pCurrent.Y - deltaY);
            }
        }

        private void PlMouseDown(object sender, MouseEventArgs e)
        {
            if(e.Button== MouseButtons.Right) return;

            if (!VScrollBar.Visible) return;
            if (!curState.IsMouseDown)
            {
                curState.IsMouseDown = true;
                curState.VScrollBarIniY = VScrollBar.Top;
                curState.MouseIniY = MousePosition.Y;
            }
        }

        private void PlMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) return;

            if (!VScrollBar.Visible) return;
            if (curState.IsMouseDown)
            {
                // Dragging content moves the bar the opposite way: pulling the content up by 20
                // pixels moves the bar down by 20.
                int newY = curState.VScrollBarIniY - (MousePosition.Y - curState.MouseIniY);
                newY = Math.Max(0, Math.Min(newY, Height - VScrollBar.Height));
                VScrollBar.Location = new Point(VScrollBar.Location.X, newY);
                RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
            }
        }

        private void PlMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) return;

            curState.IsMouseDown = false;
        }


        /// <summary>
        /// 激活滑动效果
        /// </summary>
        public void ActiveSlidingEffect()
        {
            // Children added after this call get no handlers until ActiveSlidingEffect is called
            // again.
            Attach(this);
            RegisterInnerControls(this);
        }

        /// <summary>
        /// 递归注册事件
        /// </summary>
        /// <param name="c"></param>
        private void Attach(Control c)
        {
            if (c.Controls.Count == 0) return;
            for (int i = 0; i < c.Controls.Count; i++)
            {
                // The bar is skipped, so pressing it runs only its own drag handlers and not the
                // inverted content drag.
                if (c.Controls[i] == VScrollBar)
                {
                    continue;
                }
                // Each handler is removed before it is added, so calling ActiveSlidingEffect again
                // never subscribes a handler twice.
                c.Controls[i].MouseDown -= PlMouseDown;
                c.Controls[i].MouseMove -= PlMouseMove;
                c.Controls[i].MouseUp -= PlMouseUp;
                c.Controls[i].MouseDown += PlMouseDown;
                c.Controls[i].MouseMove += PlMouseMove;
                c.Controls[i].MouseUp += PlMouseUp;
                // Descendants at every depth get the handlers, so a press on a nested control also
                // drags the content.
                Attach(c.Controls[i]);
            }
        }

        /// <summary>
        /// 递归遍历，让内部控件鼠标经过时获取焦点
        /// </summary>
        /// <param name="c"></param>
        private void RegisterInnerControls(Control c)
        {
            if (c.Controls.Count == 0) return;
            foreach (Control i in c.Controls)
            {
                // The same remove-then-add step keeps one subscription per control; unlike Attach,
                // this walk includes the bar.
                i.MouseEnter -= CMouseEnter;
                //子控件
                i.MouseEnter += CMouseEnter;
                RegisterInnerControls(i);
            }

        }

        /// <summary>
        /// 鼠标进入内部控件，panel获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CMouseEnter(object sender, EventArgs e)
        {
            // Taking focus lets the panel receive MouseWheel, which Windows Forms sends to the
            // focused control.
            Focus();
        }

        /// <summary>
        /// 返回当前字典
        /// </summary>
        /// <returns></returns>
        public Dictionary<Control, Point> GetDicPoints()
        {
            // The live dictionary is returned, not a copy. LayoutFunc and AddControl replace it
            // with a new sorted one, after which an earlier reference no longer tracks the panel.
            return dicPoint;
        }

        public void SetDicPoint(Dictionary<Control, Point> dicp)
        {
            // The given dictionary is used as is from now on; every child other than the bar needs
            // an entry, because RepositionControls indexes it directly.
            dicPoint = dicp;
        }

        /// <summary>
        /// 获取当前控件的原始位置
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public Point GetOriginalLocation(Control c)
        {
            // Keys compare by reference. A control with no record gives Point.Empty, which cannot
            // be told apart from a control saved at 0,0.
            foreach (var f in dicPoint.Keys)
            {
                if (f == c)
                {
                    return dicPoint[f];
                }
            }

            return Point.Empty;
        }

        /// <summary>
        /// 外部控件调整了Panel布局时，重新获取控件位置
        /// </summary>
        public void UpdateDictionary()
        {
            // Positions are taken where the children stand now, including any current scroll
            // offset.
            dicPoint.Clear();
            foreach (Control c in Controls)
            {
                if (c != VScrollBar)
                {
                    dicPoint.Add(c, c.Location);
                }
            }
        }

        /// <summary>
        /// 清空Panel控件
        /// </summary>
        public void ControlsClear()
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] != VScrollBar)
                {
                    // Decrementing i after RemoveAt keeps the index on the control that slid into
                    // the removed slot, so no control is skipped.
                    Controls.RemoveAt(i--);
                }
            }

        }

        /// <summary>
        /// 返回当前Panel控件集合
        /// </summary>
        /// <returns></returns>
        public List<Control> GetControls()
        {
            List<Control> li = new List<Control>();
            foreach (Control c in Controls)
            {
                if (c != VScrollBar)
                    li.Add(c);
            }

            return li;
        }

        /// <summary>
        /// 锁住Panel，使得当前添加的元素不会刷新Panel,V滚动条将被保留
        /// </summary>
        public void Lock()
        {
            _Lock = true;
        }

        /// <summary>
        /// 释放Panel，可以刷新布局
        /// </summary>
        public void Release()
        {
            _Lock = false;
           
        }

        public void SetVScroolBarPosition(int y)
        {
            if (!VScrollBar.Visible) return;
            // A request for the top when the bar is already there returns without moving anything.
            if (VScrollBar.Top == 0 && y == 0) return;
            // Locking for the move keeps any layout it raises from restoring or re-recording
            // positions.
            bool wasLocked = _Lock;
            Lock();
            // y is the bar's Top in pixels; values past the bottom stop at Height minus the bar's
            // length.
            int newY = Math.Min(y, Height - VScrollBar.Height);
            VScrollBar.Location = new Point(VScrollBar.Location.X, newY);
            RepositionControls(0, MaxDepth * VScrollBar.Top / Height);
            // A panel that the caller locked stays locked.
            if (!wasLocked) Release();
        }

        public void AddControl(Control c, Point p)
        {
            // The saved position is recorded before the control joins, so the Layout raised by
            // Controls.Add already counts it in the depth.
            dicPoint[c] = p;
            // Sorting by Y again keeps the records top first, and it replaces dicPoint with a new
            // dictionary.
            dicPoint = dicPoint.OrderBy(o => o.Value.Y).ToDictionary(o => o.Key, o => o.Value);
            // The control is placed at its unscrolled spot and follows the current scroll only
            // from the next scroll step.
            c.Location = p;
            Controls.Add(c);
        }

        public void RemoveControl(Control c)
        {
            dicPoint.Remove(c);
            Controls.Remove(c);
        }
    }
}
