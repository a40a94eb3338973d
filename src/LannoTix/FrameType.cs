/*
 * Names byte-sized codes for frame kinds, with zero as INVALID.
 */
namespace LannoTix
{
    public enum FrameType
    {
        INVALID = 0x00,
        ROTATIONS = 0x01,
        TRANSLATIONS = 0x02,
        MORPHS = 0x03,
        IKRIG = 0x06, // uppercase RIG
        DISCONNECT = 0xff,
    };
}
