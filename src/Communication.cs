/*
 * Talks to a local runtime through a named memory-mapped file and a named pipe, sending two-byte
 * commands. Connect must succeed before Calibrate or Success, which write without checking the
 * pipe.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Windows;

namespace RoomCalibration
{
	class Communication
	{
		public static MemoryMappedViewAccessor acc;
		static NamedPipeClientStream pipe;
		public static UInt64 SettingPtrAddress;

		public static bool Connect()
		{
			try
			{
				acc = MemoryMappedFile.OpenExisting("Local\\hmd64Runtime").CreateViewAccessor();
			
				pipe = new NamedPipeClientStream("\\\\.\\hmd64Runtime");
				pipe.Connect();

				byte[] buffer = new byte[8];
				pipe.Read(buffer, 0, 8);
				// The first eight bytes read from the pipe become this address, in machine byte
				// order.
				SettingPtrAddress = BitConverter.ToUInt64(buffer, 0);
			}
			catch
			{
				MessageBox.Show("Cannot connect");
				return false;
			}
			return true;
			
		}

		public static void Calibrate()
		{
			byte[] buffer = new byte[2];
			// Each command is one ASCII digit followed by a terminating zero byte.
			buffer[0] = (byte)'0';
			buffer[1] = (byte)'\0';
			pipe.Write(buffer, 0, 2);
		}

		public static void Success()
		{
			byte[] buffer = new byte[2];
			buffer[0] = (byte)'1';
			buffer[1] = (byte)'\0';
			pipe.Write(buffer, 0, 2);
		}

		public static void CloseComm()
		{
			// Skips when Connect never made a pipe or the pipe has disconnected.
			if (pipe == null || !pipe.IsConnected)
			{
				return;
			}

			byte[] buffer = new byte[2];
			buffer[0] = (byte)'3';
			buffer[1] = (byte)'\0';
			pipe.Write(buffer, 0, 2);
			pipe.Close();
			pipe.Dispose();
		}
	}
}
