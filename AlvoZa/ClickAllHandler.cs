using System.Windows.Forms;

namespace AlvoZa
{
    /// <summary>
    /// ElvaroLeftBarButton的点击事件
    /// </summary>
    /// <param name="sender">被按下的控件（按钮本身或其内部标签）</param>
    /// <param name="e">鼠标参数</param>
    public delegate void ClickAllHandler(object sender, MouseEventArgs e);
}
