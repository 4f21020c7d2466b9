// Stand-in for hmd64Runtime, the HMD runtime (C++) that loads RoomCalibration into its own
// process. It does the runtime's part and no more: the settings block, loading the program,
// the room setup's shared memory and pipe, and console commands for what the runtime would
// call from its own thread. No HMD, no tracking and no rendering behind it. Windows only.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Threading;
using RoomCalibration;

namespace Hmd64Runtime
{
    unsafe class Program
    {
        static SettingsBlock block = new SettingsBlock();
        static MemoryMappedFile shared;
        static MemoryMappedViewAccessor tracking;

        static void Main()
        {
            // the runtime's install creates the folder that the calibration file goes to
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "elletor");
            Directory.CreateDirectory(folder);

            shared = MemoryMappedFile.CreateNew("Local\\hmd64Runtime", sizeof(TrackingData));
            tracking = shared.CreateViewAccessor();
            new Thread(() => ServeRoomSetup(Path.Combine(folder, "calr"))) { IsBackground = true }.Start();

            // load the program as the runtime does
            Thread ui = new Thread(() =>
            {
                AppLoader.ReinitShit(block.Address);
                App app = new App();
                app.InitializeComponent();
                app.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();

            while (*block.Values->ShowSettings == 0)
            {
                Thread.Sleep(50);
            }
            Console.WriteLine("RoomCalibration loaded, Settings waits hidden.");
            Console.WriteLine("Commands: settings | room | key NAME | trackers ID... | pos X Y | lost | quit");

            TrackingData td = new TrackingData();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                switch (words[0])
                {
                    case "settings":
                        block.ShowSettings();
                        break;
                    case "room":
                        block.ShowRoomSetup();
                        break;
                    case "key":
                        block.PressKey(words.Length > 1 ? words[1] : "");
                        break;
                    case "trackers":
                        block.Trackers = Array.ConvertAll(words[1..], int.Parse);
                        break;
                    case "pos":
                        td.tracking = 1;
                        td.x = float.Parse(words[1]);
                        td.y = float.Parse(words[2]);
                        tracking.Write(0, ref td);
                        break;
                    case "lost":
                        td.tracking = -1;
                        tracking.Write(0, ref td);
                        break;
                    case "quit":
                        return;
                    default:
                        Console.WriteLine("unknown command");
                        break;
                }
            }
        }

        // the room setup's side of the pipe: the block's address, then 2-byte messages
        static void ServeRoomSetup(string calibrationFile)
        {
            using NamedPipeServerStream pipe = new NamedPipeServerStream("\\\\.\\hmd64Runtime");
            byte[] message = new byte[2];
            while (true)
            {
                pipe.WaitForConnection();
                pipe.Write(BitConverter.GetBytes(block.Address), 0, 8);

                while (pipe.Read(message, 0, 2) == 2 && message[0] != '3')
                {
                    if (message[0] == '0')
                    {
                        Console.WriteLine("room setup: calibrate");
                    }
                    else if (message[0] == '1')
                    {
                        using BinaryReader corners = new BinaryReader(File.OpenRead(calibrationFile));
                        Console.Write("room setup: success, corners");
                        for (int i = 0; i < 4; i++)
                        {
                            Console.Write(" (" + corners.ReadSingle() + ", " + corners.ReadSingle() + ")");
                        }
                        Console.WriteLine();
                    }
                }

                Console.WriteLine("room setup: closed");
                pipe.Disconnect();
            }
        }
    }
}
