/*
 * Turns a list of byte arrays into one array and back again. Pack sizes the buffer in a first
 * pass, then writes the count and each length-prefixed entry. Unpack reads the same layout and
 * checks every length against the bytes left, returning null instead of throwing when the input is
 * not exactly one packed list. A null entry is written as empty, so it unpacks as an empty array.
 */
using System;
using System.Collections.Generic;

namespace Assets.Utilities.Data
{
    /// <summary>
    /// Packs byte arrays into one: the entry count, then each entry's length and bytes (32-bit little-endian lengths).
    /// A packed array can itself be an entry; empty entries are kept.
    /// </summary>
    public static class DataPacker
    {
        private const int LengthSize = 4;

        public static byte[] Pack(IList<byte[]> entries)
        {
            // Starts at 4 for the count, and each entry adds 4 for its length plus its bytes:
            // entries of 3 and 0 bytes give 4 + 7 + 4 = 15.
            int size = LengthSize;
            for (int i = 0; i < entries.Count; i++)
            {
                size += LengthSize + (entries[i]?.Length ?? 0);
            }

            var packed = new byte[size];
            WriteLength(packed, 0, entries.Count);
            int offset = LengthSize;
            for (int i = 0; i < entries.Count; i++)
            {
                // A null entry is written with length 0, which matches the 0 counted for it in the
                // sizing pass.
                byte[] entry = entries[i] ?? Array.Empty<byte>();
                WriteLength(packed, offset, entry.Length);
                offset += LengthSize;
                Buffer.BlockCopy(entry, 0, packed, offset, entry.Length);
                offset += entry.Length;
            }

            return packed;
        }

        /// <summary>
        /// The entries of a packed array, or null if the array is not one.
        /// </summary>
        public static IList<byte[]> Unpack(byte[] packed)
        {
            if (packed == null || packed.Length < LengthSize)
            {
                return null;
            }

            int count = BitConverter.ToInt32(packed, 0);
            // Each entry needs at least its 4-byte length, so a 12-byte array can hold at most (12
            // - 4) / 4 = 2 entries. Rejecting a larger count here also keeps a huge count from
            // sizing the list.
            if (count < 0 || count > (packed.Length - LengthSize) / LengthSize)
            {
                return null;
            }

            var entries = new List<byte[]>(count);
            int offset = LengthSize;
            for (int i = 0; i < count; i++)
            {
                // Checks that the length field itself fits, so a truncated array gives null
                // instead of an exception.
                if (packed.Length - offset < LengthSize)
                {
                    return null;
                }

                int length = BitConverter.ToInt32(packed, offset);
                offset += LengthSize;
                // Comparing against the bytes left, not offset + length, keeps the check from
                // overflowing int.
                if (length < 0 || length > packed.Length - offset)
                {
                    return null;
                }

                var entry = new byte[length];
                Buffer.BlockCopy(packed, offset, entry, 0, length);
                entries.Add(entry);
                offset += length;
            }

            // Bytes left after the last entry mean the input was not one packed array, so it is
            // rejected.
            return offset == packed.Length ? entries : null;
        }

        private static void WriteLength(byte[] buffer, int offset, int length)
        {
            BitConverter.GetBytes(length).CopyTo(buffer, offset);
        }
    }
}
