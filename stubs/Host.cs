// Stand-in for the host program's own types: the plug-in contract, the I/O description (CIO), the
// event hub, the shared constants and texts, and the DCON command table that the host hands on to
// its plug-ins. The real host program is not here.
using System;
using System.Collections.Generic;

namespace LANNOTRA
{
    public interface IPlugin
    {
        void Execute(CIO io, bool ifOffline);
    }

    /// <summary>
    /// One module and how to reach it. slotLocate -1 means the module sits on a COM line and is
    /// reached by netAddress; otherwise it sits in that slot of the backplane.
    /// </summary>
    public class CIO
    {
        public short usePort;
        public short useBaudrate;
        public short useChecksum;
        public short slotLocate = -1;
        public short netAddress;
        public short useProtocol;
        public short useDataBit;
        public short useParity;
        public short useStopBit;
        public short useTimeout;
        public IOModule module = new IOModule();
    }

    public class IOModule
    {
        public string ID = string.Empty;
        public bool ru87K;
        public string searchedIDResult = string.Empty;
    }

    public class CmdDebug
    {
        public string cmdName;
        public string cmd;
        public string originalCmd;
        public string rec;

        public CmdDebug(string name)
        {
            cmdName = name;
        }
    }

    public static class EventCenter
    {
        public enum ConfigGrade { ConfigLost, ConfigLostWarn, NeedModifyLocateZipCode, FileNotFount, DoneSuccessful, SmartDCONSetting }

        public delegate void ConfigEventHandler(int grade, string title, string message);
        public delegate void ExceptionHandler(string exceptionSource, string msg);
        public delegate void SearchingProgressHandler(CIO io);
        public delegate void IOFoundEventHandler(CIO io);

        public static event ConfigEventHandler doConfigEvent;
        public static event ExceptionHandler ExceptionEvent;
        public static event SearchingProgressHandler SearchingEvent;
        public static event IOFoundEventHandler FindIOEvent;

        public static void Raise(string source, string message)
        {
            if (ExceptionEvent != null)
                ExceptionEvent(source, message);
        }

        internal static void RaiseSearching(CIO io)
        {
            if (SearchingEvent != null)
                SearchingEvent(io);
        }

        internal static void RaiseFound(CIO io)
        {
            if (FindIOEvent != null)
                FindIOEvent(io);
        }
    }

    public class ModuleConstant
    {
        public enum CompareMode { FullMatch, LengthMatch, PartialMatch, None }
        public enum CommProtocol { DCON, ModbusRTU, ModbusASCII }
        public enum SerialBaudrate { BR_1200 = 3, BR_2400, BR_4800, BR_9600, BR_19200, BR_38400, BR_57600, BR_115200 }
        public enum ExpandMode { Backplane, Local }
        public enum PlatformType { Neptune, XP8K, WinCE, ET7084, NeptunePro }
        public enum ErrorBit { IOTimeout = 1, ChecksumFail = 2 }
    }

    public static class Var
    {
        public static string[] parityS = { "N81", "N82", "E81", "O81" };
        /// <summary>Indexed by the baud code (SerialBaudrate).</summary>
        public static int[] BaudRateSelection = { 0, 0, 0, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        public static string[] checksumStr = { "Disable", "Enable" };
        /// <summary>Indexed by the code that IOAPI returns: 0 or an ErrorBit.</summary>
        public static string[] ErrorCodeStr = { "No Error", "IO Timeout", "Checksum Fail" };
        public static string communicationConfigInfo = "Communication Configuration Lost";
        public static string communicationConfigError = "Communication Configuration Error";
        public static string possibleInitConfigInfo = "Configuration May Need Initializing";
    }

    /// <summary>
    /// The DCON commands that the plug-in offers for a found module, by name.
    /// </summary>
    public static class CmdParser
    {
        public static bool LoadSupportCmdName(CIO io, List<string> cmdSet)
        {
            if (io.useProtocol != (short)ModuleConstant.CommProtocol.DCON)
                return false;
            cmdSet.Add("Get Module Name");
            cmdSet.Add("Get Configuration");
            return true;
        }

        public static void GetCmdByName(CIO io, ref CmdDebug cmd)
        {
            string address = io.netAddress.ToString("X2");
            if (cmd.cmdName == "Get Module Name")
                cmd.cmd = "$" + address + "M";
            else if (cmd.cmdName == "Get Configuration")
                cmd.cmd = "$" + address + "2";
        }
    }
}
