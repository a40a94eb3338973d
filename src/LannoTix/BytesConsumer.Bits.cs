/*
 * Reads a byte buffer as a bit stream through one running bit cursor: ConsumeBits takes fields
 * lowest bit first and can sign-extend them, and Align moves to the next byte boundary. The file
 * also adds X-mirroring helpers for vectors and quaternions.
 */
using System;
using UnityEngine;

namespace LannoTix
{
    public partial class BytesConsumer
    {
        readonly ReadOnlyMemory<byte> bytes;
        public int BitOffset { get; private set; }
        public int ByteOffset => BitOffset / 8;

        public BytesConsumer(ReadOnlyMemory<byte> buffer)
        {
            bytes = buffer;
            BitOffset = 0;
        }

        public int ConsumeBits(int bits, bool signed = true)
        {
            int result = 0;
            for (int i = 0; i < bits; i++)
            {
                if (At(BitOffset++))
                {
                    result |= 1 << i;
                }
            }
            // Sign extension uses the field's top bit. For example, with bits = 4 and a raw value
            // of 14 (0b1110), bit 3 is set, so the result is 14 - 16 = -2.
            if (signed && ((result & (1 << (bits - 1))) != 0))
            {
                result -= 1 << bits;
            }
            return result;
        }

        public void Align()
        {
            // For example, BitOffset 13 gives 13 & 7 = 5, so 3 bits are skipped to reach 16. An
            // offset that is already aligned stays where it is.
            int align = BitOffset & 7;
            if (align != 0) BitOffset += 8 - align;
        }

        public T Consume<T>() where T : unmanaged
        {
            return Consume<T>(1)[0];
        }
    }

    public static class Vector3Extensions
    {
        public static Vector3 FlipX(this Vector3 v) => new Vector3(-v.x, v.y, v.z);
    }

    public static class QuaternionExtensions
    {
        /// <summary>
        /// Negating x and w gives the same rotation as negating y and z, because q and -q stand for
        /// one rotation.
        /// </summary>
        public static Quaternion FlipX(this Quaternion q) => new Quaternion(-q.x, q.y, q.z, -q.w);
    }
}
