using System;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Windows file attribute flags as a file item lists them (space separated names in XML).
    /// </summary>
    [Flags]
    public enum FileAttributes
    {
        ReadOnly = 0x1,
        Hidden = 0x2,
        System = 0x4,
        Directory = 0x10,
        Archive = 0x20,
        Device = 0x40,
        Normal = 0x80,
        Temporary = 0x100,
        SparseFile = 0x200,
        ReparsePoint = 0x400,
        Compressed = 0x800,
        Offline = 0x1000,
        NotContentIndexed = 0x2000,
        Encrypted = 0x4000,
        IntegrityStream = 0x8000,
        Virtual = 0x10000,
        NoScrubData = 0x20000
    }

    /// <summary>
    /// The kind of an ARP cache entry, as the IP helper reports it.
    /// </summary>
    public enum ArpCacheTypes
    {
        Other = 1,
        Invalid = 2,
        Dynamic = 3,
        Static = 4
    }

    /// <summary>
    /// The neighbor state of an ARP cache entry.
    /// </summary>
    public enum ArpStateTypes
    {
        Unreachable,
        Incomplete,
        Probe,
        Delay,
        Stale,
        Reachable,
        Permanent
    }

    /// <summary>
    /// The kind of a route table entry.
    /// </summary>
    public enum RouteTypes
    {
        Other = 1,
        Invalid = 2,
        Direct = 3,
        Indirect = 4
    }
}
