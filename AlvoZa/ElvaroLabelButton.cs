/*
 * Gives a Label button-like feedback by switching its background among three configurable colors
 * as the pointer enters, presses and leaves.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace AlvoZa
{
    /// <summary>
    /// Label控件的button样式
    /// </summary>
    public class ElvaroLabelButton : Label
    {
        /// <summary>
        /// 普通背景颜色
        /// </summary>
        [Category("外观")]
        [Description("背景颜色")]
        public Color BackColorNormal { get; set; }

        /// <summary>
        /// 鼠标进入背景颜色
        /// </summary>
        [Category("外观")]
        [Description("鼠标进入时背景颜色")]
        public Color BackColorMouseEnter { get; set; }

        /// <summary>
        /// 鼠标按下背景颜色
        /// </summary>
        [Category("外观")]
        [Description("鼠标按下时背景颜色")]
        public Color BackColorMouseDown { get; set; }

        /// <summary>
        /// The three colors are read when each event fires, so changing them later takes effect on
        /// the next pointer event.
        /// </summary>
        public ElvaroLabelButton()
        {
            RegisterEvent();
        }



        private void RegisterEvent()
        {
            //鼠标进入
            this.MouseEnter += (s, e) =>
            {
                this.BackColor = BackColorMouseEnter;
            };
            //鼠标按下
            this.MouseDown += (s, e) =>
            {
                // Nothing handles MouseUp, so the pressed color stays until the pointer leaves and
                // MouseLeave restores the normal color.
                this.BackColor = BackColorMouseDown;
            };
            //鼠标出去
            this.MouseLeave += (s, e) =>
            {
                this.BackColor = BackColorNormal;
            };
        }
    }
}
