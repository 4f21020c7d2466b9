using System.Windows;

namespace RoomCalibration
{
    public partial class App : Application
    {
    }
}
