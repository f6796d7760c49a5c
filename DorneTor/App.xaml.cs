using System.Windows;

namespace DorneTor
{
    /// <summary>
    /// App.xaml 的交互逻辑: the client starts with the login window.
    /// </summary>
    public partial class App : Application
    {
    }
}
