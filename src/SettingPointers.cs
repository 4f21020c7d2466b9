using System.Runtime.InteropServices;

namespace RoomCalibration
{
	unsafe internal struct SettingPointers
	{
		public int* artid;
		public int* artport;
		public byte* viconip;
		public int* lighthouseid;
		public byte* resolution;
		public byte** autoipdkey;
		public bool* nativekeys;
		public bool* autoipdk;
		public float* separation;
		public float* center3d;
		public float* size;
		public float* camoffset;
		public float* fade_fov;
		public float* fade_smt;
		public float* fade_h;
		public float* fade_v;
		public bool* advancedIPDDebug;

		public int* platform_setting;
		public byte* available_trackers;

		//builder
		public byte* artaxes;
		public byte* optitrackip;
		public byte* optitrackcast;
		public ushort* optitrackid;

		//functions
		public void* SaveSettings;
		public void* CloseSettings;
		public void* SetAutoipdKey;
		public void* RefreshTrackers;
		public ulong* AutIpdKeySetCallback;
		public ulong* ShowSettings;
		public ulong* ShowRoomSetup;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	unsafe internal delegate void UnmFunctionCall();

	internal delegate void FunctionCall();
	internal delegate void SetTextCall(string text);
}
