using System.Windows.Controls;

namespace DortaLia.UserControls.Controls
{
    /// <summary>
    /// The login window's account box; it uses ComboBox members only.
    /// </summary>
    public class ComboxExtend : ComboBox
    {
    }
}
