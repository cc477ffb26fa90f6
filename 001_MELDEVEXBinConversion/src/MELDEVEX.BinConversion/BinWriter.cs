/*
 * Builds a byte array by appending little-endian primitive values and length-prefixed strings,
 * growing its backing array whenever the next value would not fit. A single write index counts the
 * filled bytes and never passes the capacity, so each growth only has to add the size of the value
 * about to be written. The layout matches what BinReader reads, and ToArray returns the filled
 * part once writing is done.
 */
using System;

namespace MELDEVEX.BinConversion
{
    public sealed class BinWriter
    {
        /// <summary>
        /// Length of the backing array, which can exceed the number of bytes actually written.
        /// </summary>
        private int capacity;
        public int Capacity { get => this.capacity; }

        private byte[] buffer;

        /// <summary>
        /// Number of bytes written so far, and the position of the next byte; it stays at or below
        /// capacity.
        /// </summary>
        private int index;

        public BinWriter(int capacity)
        {
            this.capacity = capacity;
            this.buffer = new byte[capacity];
            this.index = 0;
        }

        public BinWriter()
        {
            this.capacity = 0;
            this.buffer = new byte[0];
            this.index = 0;
        }

        /// <summary>
        /// Array.Resize copies the existing bytes into a larger array, so written data and the
        /// write index stay valid; because it is public, it can also reserve space ahead of a run
        /// of writes.
        /// </summary>
        public void IncreaseCapacity(int requiredBytes)
        {
            Array.Resize(ref buffer, capacity + requiredBytes);
            this.capacity += requiredBytes;
        }

        public void Write(long value)
        {
            // Because index never exceeds capacity, growing by the full eight bytes always leaves
            // enough room; with index 10 and capacity 12 the array grows to 20 and bytes 10 to 17
            // are written.
            if (index + 8 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(long));
            }
            // Shifts take each byte from least to most significant, so 0x0102030405060708 is
            // stored as 08 07 06 05 04 03 02 01.
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
            this.buffer[index++] = unchecked((byte)(value >> 16));
            this.buffer[index++] = unchecked((byte)(value >> 24));
            this.buffer[index++] = unchecked((byte)(value >> 32));
            this.buffer[index++] = unchecked((byte)(value >> 40));
            this.buffer[index++] = unchecked((byte)(value >> 48));
            this.buffer[index++] = unchecked((byte)(value >> 56));
        }

        public void Write(int value)
        {
            if (index + 4 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(int));
            }
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
            this.buffer[index++] = unchecked((byte)(value >> 16));
            this.buffer[index++] = unchecked((byte)(value >> 24));
        }

        public void Write(short value)
        {
            if (index + 2 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(short));
            }
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
        }

        public void Write(byte value)
        {
            if (index + 1 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(byte));
            }
            this.buffer[index++] = value;
        }

        public void Write(UInt64 value)
        {
            if (index + 8 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(ulong));
            }
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
            this.buffer[index++] = unchecked((byte)(value >> 16));
            this.buffer[index++] = unchecked((byte)(value >> 24));
            this.buffer[index++] = unchecked((byte)(value >> 32));
            this.buffer[index++] = unchecked((byte)(value >> 40));
            this.buffer[index++] = unchecked((byte)(value >> 48));
            this.buffer[index++] = unchecked((byte)(value >> 56));
        }

        public void Write(UInt32 value)
        {
            if (index + 4 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(uint));
            }
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
            this.buffer[index++] = unchecked((byte)(value >> 16));
            this.buffer[index++] = unchecked((byte)(value >> 24));
        }

        public void Write(UInt16 value)
        {
            if (index + 2 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(ushort));
            }
            this.buffer[index++] = unchecked((byte)(value));
            this.buffer[index++] = unchecked((byte)(value >> 8));
        }

        public void Write(bool value)
        {
            if (index + 1 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(bool));
            }
            // true is stored as 1 and false as 0, though BinReader treats any nonzero byte as
            // true.
            this.buffer[index++] = unchecked((byte)(value ? 1 : 0));
        }

        public unsafe void Write(float value)
        {
            if (index + 4 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(float));
            }
            // The float's bits are copied unchanged into an integer so they can be split into
            // bytes; 1.0f becomes 00 00 80 3F.
            uint floatAsInt = *(uint*)&value;
            this.buffer[index++] = unchecked((byte)(floatAsInt));
            this.buffer[index++] = unchecked((byte)(floatAsInt >> 8));
            this.buffer[index++] = unchecked((byte)(floatAsInt >> 16));
            this.buffer[index++] = unchecked((byte)(floatAsInt >> 24));
        }

        public unsafe void Write(double value)
        {
            if (index + 8 > this.capacity)
            {
                this.IncreaseCapacity(sizeof(double));
            }
            ulong doubleAsLong = unchecked((ulong)*(long*)&value);
            this.buffer[index++] = unchecked((byte)(doubleAsLong));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 8));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 16));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 24));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 32));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 40));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 48));
            this.buffer[index++] = unchecked((byte)(doubleAsLong >> 56));
        }

        public void Write(string value, bool charEncoding = true)
        {
            // Null is rejected before anything is written, which leaves the buffer unchanged.
            if (value == null)
            {
                throw new ArgumentException("value can not be null!");
            }
            // Room for the whole string is reserved at once: four bytes for the length plus one or
            // two per character, so "AB" in two-byte mode needs 8 bytes.
            int requiredBytes = (value.Length * (charEncoding ? 2 : 1)) + 4;
            if (index + requiredBytes > this.capacity)
            {
                this.IncreaseCapacity(requiredBytes);
            }
            // The prefix is the character count, not the byte count, which matches what ReadString
            // loops over.
            this.Write((uint)value.Length);
            if (!charEncoding)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // Single-byte mode keeps only ASCII, and any character above 127 is stored as
                    // '?', so "é" does not round-trip.
                    if (value[i] > 127)
                    {
                        this.buffer[index++] = unchecked((byte)'?');
                    }
                    else {
                        this.buffer[index++] = unchecked((byte)value[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // Each UTF-16 code unit goes through Write(ushort), whose own check passes
                    // because room was reserved above; "AB" yields 02 00 00 00 41 00 42 00.
                    this.Write((ushort)value[i]);
                }
            }
        }

        public byte[] ToArray()
        {
            // When the array has unused tail bytes a trimmed copy is returned; capacity 16 after
            // writing 10 bytes gives a 10-byte array.
            if (this.index < capacity)
            {
                byte[] cutData = new byte[this.index];
                Array.Copy(this.buffer, cutData, this.index);
                return cutData;
            }

            // When every byte is filled, the internal array itself is returned rather than a copy.
            return this.buffer;
        }
    }
}
