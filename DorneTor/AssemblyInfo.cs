using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

[assembly: ComVisible(false)]

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, //主题特定资源字典所处位置
        //(未在页面中找到资源时使用，
        //或应用程序资源字典中找到时使用)
    ResourceDictionaryLocation.SourceAssembly //常规资源字典所处位置
        //(未在页面中找到资源时使用，
        //、应用程序或任何主题专用资源字典)
)]
[assembly: AssemblyVersion("1.0.4.20")]
