using System.Windows;

namespace VptServer
{
    public partial class App : Application
    {
    }
}
