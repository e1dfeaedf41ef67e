// Stand-in for the host's CommuIO library: the controller's COM0 to COM4, the interfaces found by a
// search, and the DCON and Modbus exchanges, answered by the modules in Wiring.Modules.
using System;
using System.Collections.Generic;
using System.IO;
using LANNOTRA;

namespace IO
{
    /// <summary>The modules found on one port.</summary>
    public class ClientInterface : List<CIO>
    {
        public int portIndex;
    }

    public static class IOAPI
    {
        public static List<ClientInterface> InterfaceContainer = new List<ClientInterface>();
        /// <summary>The open ports and the baud rate each is set to.</summary>
        internal static Dictionary<short, int> openPorts = new Dictionary<short, int>();

        public static Version GetVersion()
        {
            return typeof(IOAPI).Assembly.GetName().Version;
        }

        public static short uart_Open(short port, int baudrate, byte dataBit, byte parity, byte stopBit)
        {
            if (port < 0 || port > 4)
                throw new IOException("COM" + port.ToString() + " does not exist");
            openPorts[port] = baudrate;
            return 0;
        }

        public static short uart_ChangeBaudrate(short port, int baudrate)
        {
            if (openPorts.ContainsKey(port))
                openPorts[port] = baudrate;
            return 0;
        }

        public static short uart_ChangeFormat(short port, byte dataBit, byte parity, byte stopBit)
        {
            return 0;
        }

        public static short uart_Close(short port)
        {
            openPorts.Remove(port);
            return 0;
        }

        /// <summary>
        /// $AAM gives !AA and the module ID, $AA2 gives !AA00, the baud code and 00 or 40 (checksum
        /// off or on); any other command ?AA.
        /// </summary>
        public static short doDCONCmd(CIO io, CmdDebug cmd, ref short recDataLen, string cmdStr, ref string response, ref short chksumStatus)
        {
            string address = cmdStr.Substring(1, 2);
            CIO module = Answering(io, Convert.ToInt32(address, 16));
            if (module == null)
                return (short)ModuleConstant.ErrorBit.IOTimeout;
            string body = cmdStr.Substring(3);
            if (body == "M")
                response = "!" + address + module.module.ID;
            else if (body == "2")
                response = "!" + address + "00" + module.useBaudrate.ToString("X2") + (module.useChecksum == 0 ? "00" : "40");
            else
                response = "?" + address;
            recDataLen = (short)response.Length;
            return 0;
        }

        /// <summary>
        /// Functions 3 and 4 get the requested count of zero registers; any other function an
        /// exception reply (function + 0x80, code 1).
        /// </summary>
        public static short doModbusCmd(CIO io, CmdDebug cmd, short sendLen, byte[] sendBytes, ref short recDataLen, byte[] recBytes, ref short chksumStatus)
        {
            if (Answering(io, sendBytes[0]) == null)
                return (short)ModuleConstant.ErrorBit.IOTimeout;
            byte[] reply;
            if (sendBytes[1] == 3 || sendBytes[1] == 4)
            {
                int count = sendBytes[4] * 256 + sendBytes[5];
                reply = new byte[3 + 2 * count];
                reply[1] = sendBytes[1];
                reply[2] = (byte)(2 * count);
            }
            else
            {
                reply = new byte[] { 0, (byte)(sendBytes[1] + 0x80), 1 };
            }
            reply[0] = sendBytes[0];
            reply.CopyTo(recBytes, 0);
            recDataLen = (short)reply.Length;
            return 0;
        }

        /// <summary>
        /// The wired module that hears a command to this address: on the open port (or, for a slot
        /// command, in the slot last chosen), at the port's baud rate and with io's checksum.
        /// </summary>
        static CIO Answering(CIO io, int address)
        {
            int baudrate;
            if (!openPorts.TryGetValue(io.usePort, out baudrate))
                return null;
            foreach (CIO module in Wiring.Modules)
            {
                bool placed = io.slotLocate >= 0 ? module.slotLocate == Platform.slot
                    : module.slotLocate < 0 && module.usePort == io.usePort;
                if (placed && module.netAddress == address && module.useChecksum == io.useChecksum
                    && Var.BaudRateSelection[module.useBaudrate] == baudrate)
                    return module;
            }
            return null;
        }
    }

    public static class Modbus
    {
        /// <summary>Reads hex byte pairs separated by spaces, such as "01 03 00 00 00 02".</summary>
        public static byte[] ModbusStrToByte(string text)
        {
            string[] pairs = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (pairs.Length == 0)
                throw new FormatException("No bytes in \"" + text + "\"");
            byte[] bytes = new byte[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Length != 2)
                    throw new FormatException("\"" + pairs[i] + "\" is not a hex byte");
                bytes[i] = Convert.ToByte(pairs[i], 16);
            }
            return bytes;
        }

        public static string ModbusByteToStr(byte[] bytes, int length)
        {
            string[] pairs = new string[length];
            for (int i = 0; i < length; i++)
                pairs[i] = bytes[i].ToString("X2");
            return string.Join(" ", pairs);
        }
    }
}
