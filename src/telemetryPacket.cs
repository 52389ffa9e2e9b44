using System.Runtime.InteropServices;

namespace rfDisplayF120xx
{
    // The game's telemetry datagram: a run of 32-bit little-endian floats. Only the values
    // the display uses are named; the size is the shortest packet the program takes.
    [StructLayout(LayoutKind.Explicit, Size = 152)]
    public struct telemetryPacket
    {
        [FieldOffset(28)] public float speed;       // m/s
        [FieldOffset(132)] public float gear;       // 10 means reverse
        [FieldOffset(144)] public float lap;
        [FieldOffset(148)] public float engineRate; // tens of rpm
    } // END : struct telemetryPacket
} // END : namespace
