// Stand-in for the two WPF types IFCoutCommon names (WPF does not run here): MessageBox.Show writes its
// text to standard error instead of showing a box, and Point3D is only a parameter type.
using System;

namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText) { Console.Error.WriteLine(messageBoxText); }
    }
}

namespace System.Windows.Media.Media3D
{
    public struct Point3D { }
}
