/*
 * Decodes a byte buffer into a stream of typed frames. Parse reads a one-byte frame type and
 * passes the shared BytesConsumer to the matching decoder, which moves it past that frame's
 * payload. Because every decoder reads from that one cursor, fields must be read in exactly the
 * order they were written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LannoTix
{
    public class FrameParser
    {
        /// <summary>
        /// Packs to three consecutive shorts (6 bytes), so it can be read straight from the buffer;
        /// dividing by 32767 turns (16384, 0, -32767) into about (0.5, 0, -1).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Vector3Int16 {
            public short x;
            public short y;
            public short z;
            public static Vector3 operator /(Vector3Int16 vec, float divisor) {
                return new Vector3(vec.x / divisor, vec.y / divisor, vec.z / divisor);
            }
        }

        /// <summary>
        /// The enumerator is lazy, so bytes are consumed only as the caller iterates; an unknown
        /// type byte yields INVALID with a null value.
        /// </summary>
        public static IEnumerable<(FrameType type, object value)> Parse(ReadOnlyMemory<byte> buf) 
        {
            var bytes = new BytesConsumer(buf);
            while (!bytes.Ended)
            {
                var frameType = bytes.Consume<byte>();
                yield return frameType switch {
                    (byte)FrameType.MORPHS => (FrameType.MORPHS, ParseMorphFrame(bytes)),
                    (byte)FrameType.IKRIG => (FrameType.IKRIG, ParseIKRig(bytes)),
                    (byte)FrameType.DISCONNECT => (FrameType.DISCONNECT, null),
                    _ => (FrameType.INVALID, null),
                };
            }
        }

        private static Quaternion DeserializeQ(BytesConsumer bits) {
            int largestIndex = bits.ConsumeBits(2, false);
            // reconstruct largest component of quaternion
            var a = bits.ConsumeBits(14, true) / 10000f;
            var b = bits.ConsumeBits(14, true) / 10000f;
            var c = bits.ConsumeBits(14, true) / 10000f;
            // Rebuilds the omitted component from unit length, so a=0.6, b=c=0 gives 0.8; Abs
            // keeps rounding from giving a negative root and NaN.
            var d = Mathf.Sqrt(Mathf.Abs(1f - (a * a + b * b + c * c)));
            // For 1 to 3 the rebuilt value takes an axis slot and the first decoded value moves to
            // w.
            return largestIndex switch {
                0 => new Quaternion(a, b, c, d),
                1 => new Quaternion(d, b, c, a),
                2 => new Quaternion(b, d, c, a),
                3 => new Quaternion(b, c, d, a),
                _ => Quaternion.identity,
            };
        }
        
        private static float[] ParseMorphFrame(BytesConsumer bytes) {
            // Maps each of 68 bytes to 0..1, so 255 becomes 1 and 51 becomes 0.2.
            return bytes.Consume<byte>(68).Select(v => v / (float)byte.MaxValue).ToArray();
        }
        
        public static IKRig ParseIKRig(BytesConsumer bytes) {
            bytes.Consume<byte>(); // discard id
            const float max = short.MaxValue;
            var ikrig = new IKRig();
            ikrig.root_pos = bytes.Consume<Vector3>().FlipX();
            ikrig.rots = Enumerable.Range(0, 7).Select(_ => DeserializeQ(bytes).FlipX()).ToArray();
            ikrig.dirs = bytes.Consume<Vector3Int16>(4).Select(v => (v / max).FlipX()).ToArray();
            // Member initializers run in source order, so each chain reads direction, then pole,
            // then length; ToArray forces all reads before the next field.
            ikrig.chains = Enumerable.Range(0, 6).Select(_ => new Chain {
                direction = (bytes.Consume<Vector3Int16>() / max).FlipX(),
                pole = (bytes.Consume<Vector3Int16>() / max).FlipX(),
                len = bytes.Consume<short>() / max
            }).ToArray();
            ikrig.fingers = Enumerable.Range(0, 10).Select(_ => new Chain {
                direction = (bytes.Consume<Vector3Int16>() / max).FlipX(),
                len = bytes.Consume<short>() / max
            }).ToArray();
            // Scales into 0..2, so 32768 gives about 1.
            ikrig.height = bytes.Consume<ushort>() / (float)ushort.MaxValue * 2;
            bytes.Consume<byte>(); // discard id
            return ikrig;
        }
    }
}
