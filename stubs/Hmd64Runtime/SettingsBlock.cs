// Stand-in for hmd64Runtime's settings block: the values that the struct SettingPointers
// (src/Bindings.cs) points at, with the stand-in's starting values, and the runtime's four
// functions, which print what the program hands them. Not the runtime itself.
using System;
using System.Runtime.InteropServices;
using RoomCalibration;

namespace Hmd64Runtime
{
    unsafe class SettingsBlock
    {
        public SettingPointers* Values;

        // the tracker list that RefreshTrackers takes up next
        public int[] Trackers = new int[0];

        // kept alive while the program holds their function pointers
        FunctionCall saveSettings, closeSettings, setAutoipdKey, refreshTrackers;

        public SettingsBlock()
        {
            Values = New(new SettingPointers());

            // starting values as a user's saved settings, other than the program's defaults
            Values->artid = New(1);
            Values->artport = New(5001);
            Values->viconip = Text("localhost:802");
            Values->lighthouseid = New(2);
            Values->resolution = New((byte)2);
            Values->autoipdk = New(true);
            Values->nativekeys = New(false);
            Values->autoipdkey = (byte*)New((nint)Text(""));
            Values->fade_fov = New(0.5f);
            Values->fade_smt = New(0.5f);
            Values->fade_v = New(0.1f);
            Values->fade_h = New(0.1f);
            Values->separation = New(0.1f);
            Values->center3d = New(0.5f);
            Values->size = New(100.0f);
            Values->camoffset = New(0.01f);
            Values->artaxes = New((byte)1);
            Values->optitrackip = Text("127.0.0.1:1510");
            Values->optitrackcast = New((byte)1);
            Values->optitrackid = New((ushort)2);
            Values->advancedIPDDebug = New(true);
            Values->SettingStructLength = New(sizeof(SettingPointers));
            Values->available_trackers = (int*)NativeMemory.AllocZeroed(65, sizeof(int));
            Values->platform_setting = New(0);

            // the slots that the program fills
            Values->ShowSettings = New(0UL);
            Values->ShowRoomSetup = New(0UL);
            Values->AutIpdKeySetCallback = New(0UL);

            Values->SaveSettings = Function(saveSettings = SaveSettings);
            Values->CloseSettings = Function(closeSettings = CloseSettings);
            Values->SetAutoipdKey = Function(setAutoipdKey = SetAutoipdKey);
            Values->RefreshTrackers = Function(refreshTrackers = RefreshTrackers);
        }

        public ulong Address
        {
            get { return (ulong)Values; }
        }

        public void ShowSettings()
        {
            Call(*Values->ShowSettings);
        }

        public void ShowRoomSetup()
        {
            Call(*Values->ShowRoomSetup);
        }

        // a key was assigned: its name becomes the key text, then the program is told
        public void PressKey(string name)
        {
            GlobalAccessPointers.writeBytes(name, (byte*)*(nint*)Values->autoipdkey);
            Call(*Values->AutIpdKeySetCallback);
        }

        void SaveSettings()
        {
            Console.WriteLine("SaveSettings: separation " + *Values->separation + ", 3D center " + *Values->center3d
                + ", size " + *Values->size + ", camera offset " + *Values->camoffset);
        }

        void CloseSettings()
        {
            Console.WriteLine("CloseSettings: ART body " + *Values->artid + ", ART port " + *Values->artport
                + ", Vicon " + GlobalAccessPointers.readBytes(Values->viconip) + ", Lighthouse " + *Values->lighthouseid
                + ", resolution " + *Values->resolution + ", auto IPD " + *Values->autoipdk + ", native keys " + *Values->nativekeys
                + ", fade " + *Values->fade_fov + " " + *Values->fade_smt + " " + *Values->fade_v + " " + *Values->fade_h
                + ", separation " + *Values->separation + ", 3D center " + *Values->center3d + ", size " + *Values->size
                + ", camera offset " + *Values->camoffset + ", ART axes " + *Values->artaxes
                + ", OptiTrack " + GlobalAccessPointers.readBytes(Values->optitrackip) + " cast " + *Values->optitrackcast
                + " ID " + *Values->optitrackid + ", IPD debug " + *Values->advancedIPDDebug
                + ", platform setting " + *Values->platform_setting);
        }

        void SetAutoipdKey()
        {
            Console.WriteLine("SetAutoipdKey: waiting for a key (key NAME)");
        }

        void RefreshTrackers()
        {
            int count = Math.Min(Trackers.Length, 64);
            Values->available_trackers[0] = count;
            for (int i = 0; i < count; i++)
            {
                Values->available_trackers[i + 1] = Trackers[i];
            }
        }

        static T* New<T>(T value) where T : unmanaged
        {
            T* p = (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
            *p = value;
            return p;
        }

        static byte* Text(string text)
        {
            byte* p = (byte*)NativeMemory.AllocZeroed(64);
            GlobalAccessPointers.writeBytes(text, p);
            return p;
        }

        static void* Function(FunctionCall f)
        {
            return (void*)Marshal.GetFunctionPointerForDelegate(f);
        }

        static void Call(ulong slot)
        {
            ((delegate* unmanaged[Cdecl]<void>)slot)();
        }
    }
}
