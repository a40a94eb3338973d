using System;
using System.Collections.Generic;
using System.Linq;
using LannoTix;
using UnityEngine;
using Xunit;

public class FrameParserTests
{
    static void Put(List<byte> packet, params short[] values) =>
        values.ToList().ForEach(v => packet.AddRange(BitConverter.GetBytes(v)));

    [Fact]
    public void PacketOfMorphsThenIKRigDecodesToTheValuesPutIn()
    {
        var packet = new List<byte> { 0x03 };
        packet.AddRange(Enumerable.Range(0, 68).Select(i => (byte)(i * 3)));

        packet.AddRange(new byte[] { 0x06, 7 });
        packet.AddRange(new[] { 0.5f, 1f, -2f }.SelectMany(BitConverter.GetBytes));
        // 7 rotations of 44 bits each, every one index 0 with 0.5, -0.25, 0 packed least
        // significant bit first: 308 bits, padded to 39 bytes.
        var bits = new List<bool>();
        void Bits(int value, int count)
        {
            for (var b = 0; b < count; b++) bits.Add((value >> b & 1) == 1);
        }
        for (var r = 0; r < 7; r++)
        {
            Bits(0, 2);
            Bits(5000, 14);
            Bits(-2500, 14);
            Bits(0, 14);
        }
        packet.AddRange(Enumerable.Range(0, 39).Select(i => (byte)Enumerable.Range(0, 8)
            .Sum(b => i * 8 + b < bits.Count && bits[i * 8 + b] ? 1 << b : 0)));
        for (var d = 0; d < 4; d++) Put(packet, 32767, 0, -16384);
        for (var c = 0; c < 6; c++) Put(packet, 0, 32767, 0, 0, 0, 16384, 16384);
        for (var f = 0; f < 10; f++) Put(packet, 0, 0, 32767, 8192);
        packet.AddRange(BitConverter.GetBytes((ushort)32768));
        packet.Add(7);

        var frames = FrameParser.Parse(packet.ToArray()).ToList();

        Assert.Equal(new[] { FrameType.MORPHS, FrameType.IKRIG }, frames.Select(f => f.type));
        var weights = (float[])frames[0].value;
        Assert.Equal(68, weights.Length);
        Assert.Equal(201 / 255f, weights[67]);
        var rig = (IKRig)frames[1].value;
        // X is flipped on every vector and rotation.
        Assert.Equal(new Vector3(-0.5f, 1f, -2f), rig.root_pos);
        var q = rig.root_rot;
        Assert.Equal((-0.5f, -0.25f, 0f), (q.x, q.y, q.z));
        Assert.Equal(-Mathf.Sqrt(1 - 0.25f - 0.0625f), q.w, 4);
        Assert.Equal(7, rig.rots.Length);
        Assert.Equal(-1f, rig.r_shoulder_dir.x, 4);
        Assert.Equal(-0.5f, rig.r_shoulder_dir.z, 4);
        Assert.Equal(1f, rig.neck.direction.y, 4);
        Assert.Equal(0.5f, rig.neck.pole.z, 3);
        Assert.Equal(0.5f, rig.neck.len, 3);
        Assert.Equal(1f, rig.r_pinky.direction.z, 4);
        Assert.Equal(0.25f, rig.r_pinky.len, 3);
        Assert.Equal(1f, rig.height, 4);
    }
}
