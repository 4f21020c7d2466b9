using System;
using System.Windows;
using System.Reflection;

namespace RoomCalibration
{
    public class AppLoader
    {
        public static void ReinitShit(Object address)
        {
            // use current file to access exe-file specific informations, also helps to get
            // around (the obviously existing) shortcomings of the WPF framework during init process
            Assembly a = Assembly.GetExecutingAssembly();

            // Points WPF's resource lookup at this assembly so pack URIs and XAML resources
            // resolve here even when the process's entry assembly is another one.
            typeof(Application).GetField("_resourceAssembly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, a);

            typeof(System.Windows.Navigation.BaseUriHelper).GetProperty("ResourceAssembly", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, a, null);

            // forward adress of shared memory location (as computed by managedPluginAdapter)
            Communication.SettingPtrAddress = (ulong)address;

            // Must run after SettingPtrAddress is set, because Init reads the settings table from
            // that address.
            GlobalAccessPointers.Init();
        }
    }
}
