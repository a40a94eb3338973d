using System;
using System.Runtime.InteropServices;

namespace LannoTix
{
    public partial class BytesConsumer
    {
        /// <summary>
        /// The bit at that bit offset, the least significant bit of each byte first.
        /// </summary>
        public bool At(int bit)
        {
            return (bytes.Span[bit / 8] & (1 << (bit % 8))) != 0;
        }

        /// <summary>
        /// True when no whole byte is left to read; a partly read byte counts as read.
        /// </summary>
        public bool Ended => (BitOffset + 7) / 8 >= bytes.Length;

        /// <summary>
        /// Moves to the next byte boundary, then reads count little-endian values of T and moves
        /// past them. Throws when fewer bytes are left.
        /// </summary>
        public T[] Consume<T>(int count) where T : unmanaged
        {
            Align();
            int size = Marshal.SizeOf<T>() * count;
            var values = MemoryMarshal.Cast<byte, T>(bytes.Span.Slice(ByteOffset, size)).ToArray();
            BitOffset += size * 8;
            return values;
        }
    }
}
