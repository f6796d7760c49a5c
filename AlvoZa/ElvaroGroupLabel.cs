/*
 * Makes a Label act as one option in a group of sibling labels, where a click selects it and
 * clears the other labels that share its GroupTag. The Selected setter swaps the image and colors
 * between the selected and normal sets, while the hover handlers recolor only a label that is not
 * selected. Group members are found by scanning the parent's Controls, so only labels in the same
 * container take part, and only a click clears siblings; assigning Selected from code changes just
 * this label.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace AlvoZa
{
    public class ElvaroGroupLabel : Label
    {
        /// <summary>
        /// Backing field for Selected; the hover handlers read it directly to decide whether to
        /// recolor.
        /// </summary>
        private bool _Selected;

        /// <summary>
        /// 组的编号
        /// </summary>
        [Category("数据")]
        [Description("所在组标签")]
        public string GroupTag { get; set; }

        /// <summary>
        /// 是否被选中
        /// </summary>
        [Category("数据")]
        [Description("是否被选中")]
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                // An unchanged value returns at once, so whatever colors are showing, hover colors
                // included, are left as they are.
                if (value == _Selected)
                    return;
                _Selected = value;
                if (value)
                {
                    Image = ImageSelected;
                    this.BackColor = BackColorSelected;
                    this.ForeColor = ForeColorSelected;
                }
                else
                {
                    Image = ImageUnSelected;
                    this.BackColor = BackColorNormal;
                    this.ForeColor = ForeColorNormal;
                }
            }
        }

        /// <summary>
        /// 正常状态的图片
        /// </summary>
        [Category("外观")]
        [Description("正常状态的图片")]
        public System.Drawing.Image ImageUnSelected { get; set; }

        /// <summary>
        /// 被选中的图片
        /// </summary>
        [Category("外观")]
        [Description("被选中的图片")]
        public System.Drawing.Image ImageSelected { get; set; }

        /// <summary>
        /// 被选中的背景颜色
        /// </summary>
        [Category("外观")]
        [Description("被选中的背景颜色")]
        public Color BackColorSelected { get; set; }

        /// <summary>
        /// 鼠标进入的背景颜色
        /// </summary>
        [Category("外观")]
        [Description("鼠标进入的背景颜色")]
        public Color BackColorMouseEnter { get; set; }

        /// <summary>
        /// 普通状态的背景颜色
        /// </summary>
        [Category("外观")]
        [Description("普通状态的背景颜色")]
        public Color BackColorNormal { get; set; }

        /// <summary>
        /// 被选中的前景颜色
        /// </summary>
        [Category("外观")]
        [Description("被选中的前景颜色")]
        public Color ForeColorSelected { get; set; }

        /// <summary>
        /// 鼠标进入的前景颜色
        /// </summary>
        [Category("外观")]
        [Description("鼠标进入的前景颜色")]
        public Color ForeColorMouseEnter { get; set; }

        /// <summary>
        /// 普通状态的前景颜色
        /// </summary>
        [Category("外观")]
        [Description("普通状态的前景颜色")]
        public Color ForeColorNormal { get; set; }

        public ElvaroGroupLabel()
        {
            // The handlers are wired once per instance here; the appearance properties are read
            // each time an event fires, so they can be set after construction.
            RegisterEvent();
        }

        private void RegisterEvent()
        {
            //鼠标进入
            this.MouseEnter += (s, e) =>
            {
                // A selected label keeps its selected colors while the pointer passes over it, and
                // leaving does not reset them either.
                if (!_Selected)
                {
                    this.BackColor = BackColorMouseEnter;
                    this.ForeColor = ForeColorMouseEnter;
                }
            };
            //鼠标离开
            this.MouseLeave += (s, e) =>
            {
                if (!_Selected)
                {
                    this.BackColor = BackColorNormal;
                    this.ForeColor = ForeColorNormal;
                }
            };
            //单击
            this.Click += (s, e) =>
            {
                //1.如果已经是被选中的，直接忽略
                if (Selected) { return; }
                //2.如果不是被选中的，遍历当前所在容器，将同组内的Tag设为false
                foreach (Control c in Parent.Controls)
                {
                    ElvaroGroupLabel tag = c as ElvaroGroupLabel;
                    // Only ElvaroGroupLabel siblings with an equal GroupTag are matched; two
                    // labels whose GroupTag is null count as one group under string equality.
                    if (tag != null && tag.GroupTag == GroupTag)
                    {
                        // Labels already clear are skipped, and the clicked label is excluded
                        // because it is set to true after the loop.
                        if (tag.Selected && tag != this)
                        {
                            // Setting false runs that label's setter, which applies its unselected
                            // image and normal colors.
                            tag.Selected = false;
                        }
                    }
                }

                //3.无论设置与否，该Tag设为TRUE
                this.Selected = true;

            };
        }
    }
}
