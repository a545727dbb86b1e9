using System;
using System.IO;
using System.Linq;

namespace DeviceManagerStandIn
{
    /// <summary>
    /// Console of the device manager stand-in: prints what the back end sends and sends what is
    /// typed. Arguments: [port] [heartBeat seconds].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4401;
            int heartBeat = args.Length > 1 ? int.Parse(args[1]) : 5;
            using (var dm = new DeviceManager(port, heartBeat))
            {
                dm.Received += message => Console.WriteLine("<<< " + message);
                Console.WriteLine("listening on 127.0.0.1:{0}; commands: subscribe <category>..., start <position> [missing]..., force, stop, sample <file>, frame <file>, reset, shutdown, quit", port);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;
                    try
                    {
                        switch (words[0])
                        {
                            case "subscribe":
                                dm.Subscribe(words.Skip(1).Select(w => (DeviceCommand.EventCategoryType)Enum.Parse(typeof(DeviceCommand.EventCategoryType), w)).ToArray());
                                break;
                            case "start":
                                var positions = words.Skip(1).Select(w => (DeviceCommand.BiometricPositionType)Enum.Parse(typeof(DeviceCommand.BiometricPositionType), w)).ToArray();
                                dm.StartCapture(positions[0], positions.Skip(1).ToArray());
                                break;
                            case "force": dm.ForceCapture(); break;
                            case "stop": dm.StopCapture(); break;
                            case "sample": Save(dm.FetchSample(), words[1]); break;
                            case "frame": Save(dm.FetchFrame(), words[1]); break;
                            case "reset": dm.ResetDevice(); break;
                            case "shutdown": dm.Shutdown(); break;
                            case "quit": return 0;
                            default: Console.WriteLine("unknown command"); break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("failed: " + e.Message);
                    }
                }
            }
            return 0;
        }

        private static void Save(BioBImpl.Asn1ResponseMessage response, string file)
        {
            byte[] sample = response.ResData != null ? response.ResData.GetSample() : null;
            File.WriteAllBytes(file, sample ?? new byte[0]);
            Console.WriteLine(">>> {0} {1} ({2}), {3} bytes of {4} written to {5}", response.ResError.ErrCode, response.ResError.ErrReason,
                response.ResId, sample == null ? 0 : sample.Length, response.ResData == null ? "" : response.ResData.SampleFormat, file);
        }
    }
}
