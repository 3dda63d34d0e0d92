// Stand-in for WPF's PresentationFramework.dll, which Mono lacks: only the host Window that
// IEULiteSDK keeps in a field, so that the SDK's classes load in the tests, and the Application
// that App derives from, so that App.GuideType loads. Built by the test project under WPF's own
// name, version and public key (delay-signed).
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Window : System.Windows.Threading.DispatcherObject
    {
    }

    public class Application : System.Windows.Threading.DispatcherObject
    {
    }
}
