/*
 * Feeds FrameParser hand-built packets and checks what it decodes. A packet is a run of frames,
 * each led by a type byte: 0x03 for 68 morph weights stored as bytes, 0x06 for an IK rig, 0xFF for
 * a disconnect, and any other byte for an invalid frame. The rig built here has a count byte, a
 * root position of three floats, bit-packed rotations, 16-bit direction, chain and finger values,
 * a ushort height and one more byte. BytesConsumer, which reads the bytes for the parser, is
 * tested on its own for bit order and alignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoTix;
using UnityEngine;
using Xunit;

public class FrameParserTests
{
    /// <summary>
    /// Appends each short in BitConverter's byte order.
    /// </summary>
    static void Put(List<byte> packet, params short[] values) =>
        values.ToList().ForEach(v => packet.AddRange(BitConverter.GetBytes(v)));

    [Fact]
    public void PacketOfMorphsThenIKRigDecodesToTheValuesPutIn()
    {
        // Morph byte i is i*3, so the last weight is byte 201, which decodes to 201/255.
        var packet = new List<byte> { 0x03 };
        packet.AddRange(Enumerable.Range(0, 68).Select(i => (byte)(i * 3)));

        packet.AddRange(new byte[] { 0x06, 7 });
        packet.AddRange(new[] { 0.5f, 1f, -2f }.SelectMany(BitConverter.GetBytes));
        // 7 rotations of 44 bits each, packed least significant bit first: the index of the
        // left-out component (rotation r has index r % 4), then 0.5, -0.25 and 0. 308 bits,
        // padded to 39 bytes.
        var bits = new List<bool>();
        void Bits(int value, int count)
        {
            for (var b = 0; b < count; b++) bits.Add((value >> b & 1) == 1);
        }
        for (var r = 0; r < 7; r++)
        {
            Bits(r % 4, 2);
            // 5000 reads as 0.5 and -2500 as -0.25, so the 14-bit values are scaled by 1/10000.
            Bits(5000, 14);
            Bits(-2500, 14);
            Bits(0, 14);
        }
        // Packs the bits into bytes, lowest bit first. The 308 bits need 38.5 bytes, so the last 4
        // bits of byte 39 stay zero.
        packet.AddRange(Enumerable.Range(0, 39).Select(i => (byte)Enumerable.Range(0, 8)
            .Sum(b => i * 8 + b < bits.Count && bits[i * 8 + b] ? 1 << b : 0)));
        // 32767 decodes to about 1 and -16384 to -0.5, so with x flipped the asserted direction is
        // (-1, 0, -0.5).
        for (var d = 0; d < 4; d++) Put(packet, 32767, 0, -16384);
        // Each chain is a direction (0, 1, 0), a pole (0, 0, 0.5) and a length of 16384, which
        // decodes to 0.5.
        for (var c = 0; c < 6; c++) Put(packet, 0, 32767, 0, 0, 0, 16384, 16384);
        // Each finger is a direction (0, 0, 1) and a length of 8192, which decodes to 0.25.
        for (var f = 0; f < 10; f++) Put(packet, 0, 0, 32767, 8192);
        // Decodes to a height of 1.
        packet.AddRange(BitConverter.GetBytes((ushort)32768));
        packet.Add(7);

        var frames = FrameParser.Parse(packet.ToArray()).ToList();

        Assert.Equal(new[] { FrameType.MORPHS, FrameType.IKRIG }, frames.Select(f => f.type));
        var weights = (float[])frames[0].value;
        Assert.Equal(68, weights.Length);
        Assert.Equal(201 / 255f, weights[67]);
        var rig = (IKRig)frames[1].value;
        // X is flipped on every vector, and x and w on every rotation.
        Assert.Equal(new Vector3(-0.5f, 1f, -2f), rig.root_pos);
        // The left-out component is rebuilt from unit length: sqrt(1 - 0.5² - 0.25² - 0²) ≈ 0.829.
        var d0 = Mathf.Sqrt(1 - 0.25f - 0.0625f);
        var expected = new[]
        {
            (-0.5f, -0.25f, 0f, -d0),
            (-d0, -0.25f, 0f, -0.5f),
            (0.25f, d0, 0f, -0.5f),
            (0.25f, 0f, d0, -0.5f),
        };
        // The left-out index cycles through 0 to 3, so rotations 4 to 6 repeat the expectations
        // for 0 to 2.
        for (var r = 0; r < 7; r++)
        {
            var q = rig.rots[r];
            var (x, y, z, w) = expected[r % 4];
            Assert.Equal(new[] { x, y, z, w }, new[] { q.x, q.y, q.z, q.w }, (a, b) => Math.Abs(a - b) < 1e-4);
        }
        Assert.Equal(-1f, rig.r_shoulder_dir.x, 4);
        Assert.Equal(-0.5f, rig.r_shoulder_dir.z, 4);
        Assert.Equal(1f, rig.neck.direction.y, 4);
        Assert.Equal(0.5f, rig.neck.pole.z, 3);
        Assert.Equal(0.5f, rig.neck.len, 3);
        Assert.Equal(1f, rig.r_pinky.direction.z, 4);
        Assert.Equal(0.25f, rig.r_pinky.len, 3);
        Assert.Equal(1f, rig.height, 4);
    }

    [Fact]
    public void UnknownTypeByteIsInvalidAndDecodingGoesOnWhileByte255Disconnects()
    {
        // 0x42 is unknown and 0xFF is a disconnect. Both take only their type byte, and the
        // 68-byte morph frame after them still decodes.
        var packet = new byte[] { 0x42, 0xFF, 0x03 }.Concat(new byte[68]).ToArray();

        var frames = FrameParser.Parse(packet).ToList();

        Assert.Equal(new[] { FrameType.INVALID, FrameType.DISCONNECT, FrameType.MORPHS }, frames.Select(f => f.type));
        Assert.Null(frames[0].value);
        Assert.Null(frames[1].value);
    }

    [Fact]
    public void BytesConsumerReadsBitsLeastSignificantFirstAndAlignsBeforeWholeValues()
    {
        // 0b1010_0110: the low nibble 0110 is 6, the high nibble 1010 is 10 unsigned, -6 signed.
        var bytes = new BytesConsumer(new byte[] { 0b1010_0110, 0x34, 0x12, 0xAB });

        Assert.Equal(6, bytes.ConsumeBits(4, false));
        Assert.Equal(-6, bytes.ConsumeBits(4));
        // Two 4-bit reads end exactly on the byte boundary.
        Assert.Equal(8, bytes.BitOffset);
        // The low bit of 0x34 is 0. Align then skips to the next byte, and aligning again at a
        // boundary does not move.
        Assert.Equal(0, bytes.ConsumeBits(1));
        bytes.Align();
        Assert.Equal(16, bytes.BitOffset);
        bytes.Align();
        Assert.Equal(16, bytes.BitOffset);

        var aligned = new BytesConsumer(new byte[] { 0xFF, 0x34, 0x12, 0xAB });
        aligned.ConsumeBits(3);
        // The whole-value read first aligns to byte 1, then reads 0x34, 0x12 as the little-endian
        // 0x1234.
        Assert.Equal((ushort)0x1234, aligned.Consume<ushort>());
        Assert.Equal(3, aligned.ByteOffset);
        Assert.False(aligned.Ended);
        // After one bit of the last byte the consumer counts as ended. The next whole-value read
        // aligns past the data and throws.
        aligned.ConsumeBits(1);
        Assert.True(aligned.Ended);
        Assert.Throws<ArgumentOutOfRangeException>(() => aligned.Consume<byte>());
    }
}
