using System.Windows;

namespace belreren
{
    public partial class App : Application
    {
    }
}
