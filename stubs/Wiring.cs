// Stand-in for the modules on the controller's serial lines and backplane (a device). Each wired
// module is a CIO: port, address or slot, baud code, checksum and module.ID. The example host and
// the tests fill the list; IOAPI answers commands from it.
using System.Collections.Generic;
using LANNOTRA;

namespace IO
{
    public static class Wiring
    {
        public static List<CIO> Modules = new List<CIO>();
    }
}
