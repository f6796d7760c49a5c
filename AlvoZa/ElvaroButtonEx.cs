/*
 * Defines an empty Button subclass whose constructor adds no behavior.
 */
using System.Windows.Forms;

namespace AlvoZa
{
    public class ElvaroButtonEx : Button
    {
        public ElvaroButtonEx()
        {

        }
    }
}
