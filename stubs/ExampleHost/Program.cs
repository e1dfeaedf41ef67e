// Example host: stands in for the host program that loads the plug-in. It wires a few modules and
// calls the plug-in the way the host does.
using System;
using IO;
using LANNOTRA;

static class Program
{
    [STAThread]
    static void Main()
    {
        Wiring.Modules.Add(new CIO { usePort = 2, netAddress = 1, useBaudrate = 10, module = { ID = "7060" } });
        Wiring.Modules.Add(new CIO { usePort = 2, netAddress = 2, useBaudrate = 6, useChecksum = 1, module = { ID = "7017" } });
        Wiring.Modules.Add(new CIO { usePort = 1, slotLocate = 1, useBaudrate = 10, module = { ID = "87017" } });
        Wiring.Modules.Add(new CIO { usePort = 1, slotLocate = 2, useBaudrate = 10, module = { ID = "87024" } });
        new Logger().Execute(new CIO(), false);
    }
}
