/*
 * Defines a Panel subclass that, as shown here, adds no members or behavior.
 */
using System.Windows.Forms;

namespace AlvoZa
{
    public class ElvaroDownloadButton : Panel
    {
        public ElvaroDownloadButton()
        {
        }
    }
}
