using System;
using System.Runtime.InteropServices;

namespace RoomCalibration
{
    // Settings der C++-Applikation sind in einer Datenstruktur hinterlegt,
    // deren Aufbau im Folgenden festgelegt wird.

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe struct SettingPointers
    {
        /// <summary>
        /// Every field is a pointer into native memory. Pack = 1 adds no padding, so field order
        /// and count must match the native table exactly.
        /// </summary>
        unsafe public int* artid;                        // ID des zu verwendenden Rigid-Bodies zur IP-D-Kompensation
        unsafe public int* artport;                      // Port der ARTTracking-Applcation, die IP-D-Kompensation liefert
        unsafe public byte* viconip;                     // IP-Adresse und Portnummer einer Vicon-Software
        unsafe public int* lighthouseid;                 // Zu verwendende Valve Lighthouse-Base-Station zur IP-D-Kompensation
        /// <summary>
        /// The target slot receives a function address as a 64-bit value; AttachControls writes it
        /// there.
        /// </summary>
        public ulong* ShowSettings;                      // auszuführende Funktion um Fenster sichtbar zu machen (UnmFunctionCall)
        public ulong* ShowRoomSetup;                     // Fenster um Roomsetup auszuloesen (UnmFunctionCall)
        public void* SaveSettings;                       // Funktion zur Uebermittlung der Parameter an die C++-App
        public void* CloseSettings;                      // auszuführende Funktion um Fenster wieder auszublenden
        public void* SetAutoipdKey;                      // Funktion um Zuweisung von Tasten fuer Autoipd zu starten
        unsafe public bool* autoipdk;                    // Autoipd aktiv
        unsafe public bool* nativekeys;                  // Nutze Standardtasten
        unsafe public byte* resolution;                  // Auflösung
        public ulong* AutIpdKeySetCallback;              // Funktion um nach Tastenzuweisung den Schalter-Text zu ändern
        unsafe public byte* autoipdkey;                  // Speicherstelle fuer Buttontext. Wird veraendert, wenn mit neuer Belegung keine Ueberschneidungen vorliegen
        unsafe public float* fade_fov;                   // Oeffnungswinkel vom Einblenden
        unsafe public float* fade_smt;                   // geglaettete Sichtbarkeit vom Einblenden
        unsafe public float* fade_v;                     // vertikale Abdunkelung
        unsafe public float* fade_h;                     // horizontale Abdunkelung
        unsafe public float* separation;                 // Separationsregulation
        unsafe public float* center3d;                   // 3D-Position
        unsafe public float* size;                       // Bildgröße
        unsafe public float* camoffset;                  // CameraOffset
        unsafe public byte* artaxes;                     // Koordinatenachsen-Repraestentation zu Rigid Bodies durch ART-Tracking-Software
        unsafe public byte* optitrackip;                 // IP-Adresse von OptiTrack-Tracking-Kameras
        unsafe public byte* optitrackcast;               // Multicast / Unicast von OptiTrack-Trackingdaten
        unsafe public UInt16* optitrackid;               // ID des zu verwendenden Rigid-Body-Versuchsträgers
        unsafe public bool* advancedIPDDebug;            // debug mode ON/OFF
        unsafe public int* SettingStructLength;          // Länge der Strukturdefinition, muss mit C++-Code uebereinstimmen
        /// <summary>
        /// Points to an int array: element 0 is the count, followed by that many tracker IDs.
        /// </summary>
        unsafe public int* available_trackers;           // Anzahl und IDs der verfügbaren Tracker
        unsafe public int* platform_setting;             // Einstellungen für Plattformsteuerung
        public void* RefreshTrackers;                    // Funktion zum Aktualisieren der verfügbaren Tracker
    }

    // To be able to transfer function pointers to C++
    // Overall signature has to be declared as deletegte
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void UnmFunctionCall();
    /// <summary>
    /// This has no UnmanagedFunctionPointer attribute, so delegates made from native pointers use
    /// the platform default calling convention.
    /// </summary>
    delegate void FunctionCall();
    delegate void SetTextCall(string text);

    // Settingstruktur zu managed code machen
    class GlobalAccessPointers
    {
        unsafe public static SettingPointers settingPointers;
        public static FunctionCall SaveSettings;
        public static FunctionCall CloseSettings;
        public static FunctionCall SetAutoipdKey;
        public static FunctionCall RefreshTrackers; 
        public static SetTextCall KeySetCallback;
        /// <summary>
        /// The static field keeps the delegate reachable. Its function pointer stays valid only
        /// while the delegate is not collected, and native code holds that pointer.
        /// </summary>
        private static UnmFunctionCall autoipdcallback;
        /// <summary>
        /// Holding showSettings here keeps the delegate alive for its native pointer, and lets
        /// Defaults call it.
        /// </summary>
        private static UnmFunctionCall ShowSettings;

        /// <summary>
        /// PtrToStructure copies the table of pointers once, so native changes to the table itself
        /// after this call are not seen. The values they point to are still read live.
        /// </summary>
        unsafe public static void Init()
        {
            // obtain settingspointers first!
            settingPointers = (SettingPointers)Marshal.PtrToStructure((IntPtr)Communication.SettingPtrAddress, typeof(SettingPointers));

            // GetDelegateForFunctionPointer throws if any of these native function pointers is
            // null.
            SaveSettings = Marshal.GetDelegateForFunctionPointer<FunctionCall>((IntPtr)settingPointers.SaveSettings);
            CloseSettings = Marshal.GetDelegateForFunctionPointer<FunctionCall>((IntPtr)settingPointers.CloseSettings);
            SetAutoipdKey = Marshal.GetDelegateForFunctionPointer<FunctionCall>((IntPtr)settingPointers.SetAutoipdKey);
            RefreshTrackers = Marshal.GetDelegateForFunctionPointer<FunctionCall>((IntPtr)settingPointers.RefreshTrackers);

            autoipdcallback = AutoIpdKeySet;
            IntPtr p = Marshal.GetFunctionPointerForDelegate(autoipdcallback);

            *settingPointers.AutIpdKeySetCallback = (ulong)p.ToPointer();
        }

        /// <summary>
        /// Each char is cut to its low byte, so only characters below 256 survive. The buffer must
        /// hold text.Length + 1 bytes; "localhost:801" needs 14.
        /// </summary>
        unsafe public static void writeBytes(string text, byte* to)
        { 
            // the neccessary chars are treated as Strings
            // to go from .Net string to byte array we use some utility function
            byte* iter = to;

            for (int i = 0; i < text.Length; i++)
            {
                // we can omit nullbyte setting since we pass in already initialized buffers
                // although they might be empty
                *iter = (byte)(text[i]);

                ++iter;
            }

            // set nullbyte for our char array
            *iter = 0;
        }

        /// <summary>
        /// Each byte becomes the char with the same code until the first zero, so this reverses
        /// writeBytes for text below 256.
        /// </summary>
        unsafe public static string readBytes(byte* from)
        {
            // read Nullbyte-Terminated String
            string us = "";
            for (byte* iter = from; *iter != 0; ++iter)
            {
                us = us + (System.Char)(*iter);
            }

            return us;
        }

        unsafe public static void AutoIpdKeySet()
        {
            // The autoipdkey slot holds the address of the text buffer, hence the double
            // dereference. KeySetCallback must be assigned before native code triggers this.
            KeySetCallback(readBytes((byte*)*(nint*)settingPointers.autoipdkey));
        }

        /// <summary>
        /// showSettings must not be null, since GetFunctionPointerForDelegate throws on null. If
        /// showRoomSetup is null, its native slot is left unchanged.
        /// </summary>
        unsafe public static void AttachControls(UnmFunctionCall showSettings, UnmFunctionCall showRoomSetup)
        {
            IntPtr p = Marshal.GetFunctionPointerForDelegate(showSettings);

            *settingPointers.ShowSettings = (ulong)p.ToPointer();

            if (showRoomSetup != null)
            {
                p = Marshal.GetFunctionPointerForDelegate(showRoomSetup);

                *settingPointers.ShowRoomSetup = (ulong)p.ToPointer();
            }

            ShowSettings = showSettings;
        }

        /// <summary>
        /// This writes straight into native buffers and ends by calling ShowSettings, so
        /// AttachControls must have run first.
        /// </summary>
        unsafe public static void Defaults()
        {
            // setup defaults
            *settingPointers.artid = 0;
            *settingPointers.artport = 5000;
            writeBytes("localhost:801", settingPointers.viconip);
            *settingPointers.lighthouseid = 1;
            *settingPointers.resolution = 1;
            *settingPointers.autoipdk = false;
            *settingPointers.nativekeys = true;

            *settingPointers.fade_fov = 0.0f;
            *settingPointers.fade_smt = 0.2f;
            *settingPointers.fade_v = 0.04f;
            *settingPointers.fade_h = 0.04f;
            *settingPointers.separation = 0.0f;
            *settingPointers.center3d = 0.32f;
            *settingPointers.size = 90.0f;
            *settingPointers.camoffset = -0.015f;
            *settingPointers.artaxes = 0;
            writeBytes("127.0.0.1", settingPointers.optitrackip);
            *settingPointers.optitrackcast = 0;
            *settingPointers.optitrackid = 1;
            *settingPointers.advancedIPDDebug = false;

            ShowSettings();
        }

        unsafe public static bool GetAvailable(out int[] ids)
        {
            ids = null;

            if (settingPointers.available_trackers != null)
            {
                // Asks the native side to update the list before the count and IDs are read.
                RefreshTrackers();

                ids = new int[*settingPointers.available_trackers];

                for (int i = 0; i < ids.Length; i++)
                {
                    // The IDs start at index 1 because index 0 holds the count. For example, {2,
                    // 7, 9} yields ids = [7, 9].
                    ids[i] = (settingPointers.available_trackers[i + 1]);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same as GetAvailable without RefreshTrackers, so the IDs may be stale. Returns false
        /// with ids null when no list is provided.
        /// </summary>
        unsafe public static bool GetAvailableNoRefresh(out int[] ids)
        {
            ids = null;

            if (settingPointers.available_trackers != null)
            {
                ids = new int[*settingPointers.available_trackers];

                for (int i = 0; i < ids.Length; i++)
                {
                    ids[i] = (settingPointers.available_trackers[i + 1]);
                }

                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
