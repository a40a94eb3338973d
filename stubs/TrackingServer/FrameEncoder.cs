// Part of the tracking-server stand-in: encodes a frame file's values exactly as the plug-in's
// FrameParser reads them. The file holds the values as decoded (x already flipped), so the
// encoder flips x back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TrackingServer
{
    public class Frame
    {
        public float[] weights { get; set; }
        public Rig rig { get; set; }

        public static Frame Load(string path) =>
            JsonSerializer.Deserialize<Frame>(File.ReadAllText(path));
    }

    public class Rig
    {
        public float[] root_pos { get; set; }
        public float[][] rots { get; set; }
        public float[][] dirs { get; set; }
        public Chain[] chains { get; set; }
        public Chain[] fingers { get; set; }
        public float height { get; set; }
    }

    public class Chain
    {
        public float[] direction { get; set; }
        public float[] pole { get; set; }
        public float len { get; set; }
    }

    public static class FrameEncoder
    {
        public const byte Morphs = 0x03, IKRig = 0x06, End = 0xFF;

        /// <summary>
        /// A packet of a MORPHS frame and an IKRIG frame.
        /// </summary>
        public static byte[] Packet(Frame frame)
        {
            var bytes = new List<byte> { Morphs };
            bytes.AddRange(frame.weights.Select(w => (byte)Math.Round(Math.Clamp(w, 0, 1) * 255)));
            var rig = frame.rig;
            bytes.AddRange(new byte[] { IKRig, 0 });
            foreach (var f in FlipX(rig.root_pos))
                bytes.AddRange(BitConverter.GetBytes(f));
            bytes.AddRange(Rotations(rig.rots));
            foreach (var dir in rig.dirs)
                Shorts(bytes, FlipX(dir));
            foreach (var chain in rig.chains)
            {
                Shorts(bytes, FlipX(chain.direction));
                Shorts(bytes, FlipX(chain.pole));
                Shorts(bytes, chain.len);
            }
            foreach (var finger in rig.fingers)
            {
                Shorts(bytes, FlipX(finger.direction));
                Shorts(bytes, finger.len);
            }
            bytes.AddRange(BitConverter.GetBytes((ushort)Math.Round(Math.Clamp(rig.height / 2, 0, 1) * 65535)));
            bytes.Add(0);
            return bytes.ToArray();
        }

        static float[] FlipX(float[] v) => new[] { -v[0], v[1], v[2] };

        // Each value normalized by 32767.
        static void Shorts(List<byte> bytes, params float[] values)
        {
            foreach (var v in values)
                bytes.AddRange(BitConverter.GetBytes((short)Math.Round(Math.Clamp(v, -1, 1) * short.MaxValue)));
        }

        /// <summary>
        /// Each rotation in 44 bits, least significant bit first: a 2-bit index of the largest
        /// component, which is left out, then the other three as 14-bit signed values times 10000.
        /// Padded to a whole byte at the end.
        /// </summary>
        static byte[] Rotations(float[][] rotations)
        {
            var bits = new List<bool>();
            void Put(int value, int count)
            {
                for (var i = 0; i < count; i++)
                    bits.Add((value >> i & 1) == 1);
            }
            foreach (var r in rotations)
            {
                // x and w negated, as the parser's flip does.
                float x = -r[0], y = r[1], z = r[2], w = -r[3];
                var norm = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
                var q = new[] { w / norm, x / norm, y / norm, z / norm };
                var largest = Enumerable.Range(0, 4).OrderByDescending(i => Math.Abs(q[i])).First();
                // The left-out component is rebuilt as positive: q and -q are the same rotation.
                if (q[largest] < 0)
                    q = q.Select(c => -c).ToArray();
                Put(largest, 2);
                // In the order w, x, y, z, the index is the left-out component's place.
                foreach (var c in q.Where((_, i) => i != largest))
                    Put((int)Math.Round(c * 10000), 14);
            }
            return Enumerable.Range(0, (bits.Count + 7) / 8)
                .Select(i => (byte)Enumerable.Range(0, 8).Sum(b => i * 8 + b < bits.Count && bits[i * 8 + b] ? 1 << b : 0))
                .ToArray();
        }
    }
}
