// Stand-in for the host's Utility library: the platform (Windows CE, whose backplane is COM1), the
// search options and the module search, and the host's file, log and timer helpers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IO;

namespace LANNOTRA
{
    public class SearchComportOption
    {
        public short portNumber = 1;
        public bool useN81 = true;
        public bool useN82;
        public bool useEven;
        public bool useOdd;
    }

    public static class Utility
    {
        public static short OSPlatform = (short)ModuleConstant.PlatformType.WinCE;
        public static SearchComportOption sOption = Document.LoadSearchOption();

        public static Version GetVersion()
        {
            return typeof(Utility).Assembly.GetName().Version;
        }

        public static void OpenCom(int port)
        {
            IOAPI.uart_Open((short)port, 115200, 8, 0, 1);
        }

        public static void CloseCom(int port)
        {
            IOAPI.uart_Close((short)port);
        }

        /// <summary>Probes addresses 0 to 255 on sOption.portNumber, opened by OpenCom.</summary>
        public static void SearchComport()
        {
            Search(false);
        }

        /// <summary>Probes the backplane's slots, as LoadSlotList in the plug-in numbers them.</summary>
        public static void SearchBackPlane()
        {
            OpenCom(sOption.portNumber);
            Search(true);
        }

        /// <summary>
        /// Sends $AAM (on the backplane $00M to each slot) at every baud code, checksum off and on,
        /// and keeps each module that answers in the port's ClientInterface. Ends early once the
        /// port is closed.
        /// </summary>
        static void Search(bool backPlane)
        {
            short port = sOption.portNumber;
            ClientInterface client = IOAPI.InterfaceContainer.Find(c => c.portIndex == port);
            if (client == null)
            {
                client = new ClientInterface();
                client.portIndex = port;
                IOAPI.InterfaceContainer.Add(client);
            }
            client.Clear();
            int first = 0;
            int last = 0xFF;
            if (backPlane)
            {
                if (OSPlatform != (short)ModuleConstant.PlatformType.Neptune &&
                    OSPlatform != (short)ModuleConstant.PlatformType.NeptunePro)
                    first = 1;
                last = first + Platform.GetSlotCount() - 1;
            }
            for (short code = 3; code <= 10; code++)
            {
                for (short checksum = 0; checksum <= 1; checksum++)
                {
                    for (int place = first; place <= last; place++)
                    {
                        CIO io = new CIO();
                        io.usePort = port;
                        io.useBaudrate = code;
                        io.useChecksum = checksum;
                        io.useTimeout = 200;
                        if (backPlane)
                        {
                            io.slotLocate = (short)place;
                            Platform.ChangeToSlot((byte)place);
                        }
                        else
                            io.netAddress = (short)place;
                        EventCenter.RaiseSearching(io);
                        if (!IOAPI.openPorts.ContainsKey(port))
                            return;
                        IOAPI.uart_ChangeBaudrate(port, Var.BaudRateSelection[code]);
                        string reply = string.Empty;
                        short length = 0;
                        short checksumStatus = 0;
                        string cmd = "$" + io.netAddress.ToString("X2") + "M";
                        if (IOAPI.doDCONCmd(io, new CmdDebug("Get Module Name"), ref length, cmd, ref reply, ref checksumStatus) == 0)
                        {
                            io.module.ID = reply.Substring(3);
                            io.module.searchedIDResult = reply;
                            EventCenter.RaiseFound(io);
                            client.Add(io);
                        }
                    }
                }
            }
        }
    }

    public static class FileUtil
    {
        /// <summary>The host's folder, with a trailing separator.</summary>
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        }

        public static void MKDir(string path)
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>A text file of lines under a header line.</summary>
    public class Log
    {
        string file;
        string header;

        public Log(string path, string fileName)
        {
            file = path + fileName;
        }

        public void OpenOverwrite(string headerLine)
        {
            header = headerLine;
            File.WriteAllText(file, header + Environment.NewLine);
        }

        public void Overwrite(List<string> lines)
        {
            File.WriteAllText(file, header + Environment.NewLine);
            File.AppendAllLines(file, lines);
        }

        /// <summary>
        /// Every line, header first, even while another writer holds the file open. The plug-in
        /// asks only for that, so the stand-in reads whole lines whatever the arguments.
        /// </summary>
        public List<string> ReadAll(int count, char separator, int start, bool withHeader)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
            }
            return lines;
        }
    }

    /// <summary>Milliseconds since the timer was made.</summary>
    public class HiResTimer
    {
        Stopwatch watch = Stopwatch.StartNew();

        public long Value
        {
            get { return watch.ElapsedMilliseconds; }
        }
    }

    /// <summary>Keeps Utility.sOption in a file in the host's folder.</summary>
    public static class Document
    {
        static string optionFile = FileUtil.GetAppPath() + "SearchOption.txt";

        public static void SaveSearchOption()
        {
            SearchComportOption o = Utility.sOption;
            File.WriteAllText(optionFile, string.Join(",", o.portNumber, o.useN81, o.useN82, o.useEven, o.useOdd));
        }

        internal static SearchComportOption LoadSearchOption()
        {
            SearchComportOption o = new SearchComportOption();
            if (File.Exists(optionFile))
            {
                string[] field = File.ReadAllText(optionFile).Split(',');
                o.portNumber = Convert.ToInt16(field[0]);
                o.useN81 = Convert.ToBoolean(field[1]);
                o.useN82 = Convert.ToBoolean(field[2]);
                o.useEven = Convert.ToBoolean(field[3]);
                o.useOdd = Convert.ToBoolean(field[4]);
            }
            return o;
        }
    }
}
