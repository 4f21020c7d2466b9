/*
 * Fixed-layout record of an id, a tracking value and x, y, z.
 */
using System.Runtime.InteropServices;

namespace RoomCalibration
{
	/// <summary>
	/// Sequential with Pack = 1 packs five 4-byte fields into 20 bytes without padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	unsafe internal struct TrackingData
	{
		public int id;
		public int tracking;
		public float x;
		public float y;
		public float z;
	}
}
