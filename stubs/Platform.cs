// Stand-in for the host's Platform library: the controller's version, its 8 backplane slots and
// the slot that backplane commands reach.
using System;

namespace LANNOTRA
{
    public static class Platform
    {
        internal static byte slot;

        public static Version GetVersion()
        {
            return typeof(Platform).Assembly.GetName().Version;
        }

        public static int GetSlotCount()
        {
            return 8;
        }

        public static void ChangeToSlot(byte slotIndex)
        {
            slot = slotIndex;
        }
    }
}
