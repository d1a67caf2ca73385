using System.Windows;

namespace UnityTTSHelper
{
    public partial class App : Application
    {
    }
}
