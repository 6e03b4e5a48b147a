// Stand-in for HandyControl's Window: a plain WPF window.
namespace HandyControl.Controls
{
    public class Window : System.Windows.Window
    {
    }
}
