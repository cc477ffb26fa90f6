/*
 * Reads little-endian primitive values and length-prefixed strings in sequence from a byte array,
 * moving one shared cursor forward after each read. Each primitive read first checks that enough
 * bytes remain before the array length and throws IndexOutOfRangeException without moving the
 * cursor. The bytes carry no type markers, so values must be read back in the order and with the
 * types they were written, in the layout BinWriter produces.
 */
using System;

namespace MELDEVEX.BinConversion
{
    public sealed class BinReader
    {
        /// <summary>
        /// Fixed at construction to the array length; every bounds check compares against it.
        /// </summary>
        private int capacity;
        public int Size { get => this.capacity; }

        /// <summary>
        /// Index of the next unread byte; it only moves forward, by the size of each value read.
        /// </summary>
        private int position;
        public int Position { get => this.position; }

        private byte[] buffer;

        public BinReader(byte[] buffer)
        {
            // A null array is replaced by an empty one, so Size is 0 and any read throws
            // IndexOutOfRangeException.
            if (buffer == null)
            {
                buffer = new byte[0];
            }
            // The caller's array is kept, not copied, so later changes to it show up in later
            // reads.
            this.buffer = buffer;
            this.capacity = buffer.Length;
            this.position = 0;
        }

        public Int64 ReadInt64()
        {
            if (position + 8 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            // The first four bytes form the low 32 bits and the next four the high 32 bits, so
            // bytes 01 00 00 00 02 00 00 00 give 0x0000000200000001, which is 8589934593.
            uint firstHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
            uint secondHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));

            return unchecked((long)(((ulong)secondHalf << 32) | (ulong)firstHalf));
        }

        public Int32 ReadInt32()
        {
            if (position + 4 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            // Byte 0 is least significant; bytes FF FF FF FF give -1 here but 4294967295 from
            // ReadUInt32.
            return unchecked(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24));
        }

        public Int16 ReadInt16()
        {
            if (position + 2 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            // The cast to short keeps only the low 16 bits, so bytes FF FF yield -1, while
            // ReadUInt16 yields 65535.
            return unchecked((short)(((buffer[position++]) | (buffer[position++] << 8))));
        }

        public byte ReadByte()
        {
            if (position + 1 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            return buffer[position++];
        }

        public UInt64 ReadUInt64()
        {
            if (position + 8 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            uint firstHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
            uint secondHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));

            return ((ulong)secondHalf << 32) | (ulong)firstHalf;
        }

        public UInt32 ReadUInt32()
        {
            if (position + 4 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            return unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
        }

        public UInt16 ReadUInt16()
        {
            if (position + 2 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            return unchecked((ushort)(((buffer[position++]) | (buffer[position++] << 8))));
        }

        public bool ReadBool()
        {
            if (position + 1 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            // Any nonzero byte counts as true, not only 1.
            return buffer[position++] == 0 ? false : true;
        }

        public unsafe float ReadFloat()
        {
            if (position + 4 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            uint floatValue = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
            // The assembled bits are reinterpreted as an IEEE 754 single, not converted
            // numerically; bytes 00 00 80 3F give 1.0f.
            return *(float*)&floatValue;
        }

        public unsafe double ReadDouble()
        {
            if (position + 8 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            uint firstHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
            uint secondHalf = unchecked((uint)(buffer[position++] | (buffer[position++] << 8) | (buffer[position++] << 16) | (buffer[position++] << 24)));
            ulong doubleValue =  unchecked(((ulong)secondHalf << 32) | (ulong)firstHalf);

            return *(double*)&doubleValue;
        }

        public string ReadString(bool charEncoding = true)
        {
            if (position + 4 > capacity)
            {
                throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
            }
            // The four-byte length counts characters, not bytes; in the default two-byte mode a
            // length of 3 uses 6 further bytes.
            uint textLength = this.ReadUInt32();
            string result = "";
            int charSize = charEncoding ? 2 : 1;

            for (int i = 0; i < textLength; i++)
            {
                // Each character is checked separately, so a truncated string throws partway with
                // the cursor already past the length and the characters read so far.
                if (position + charSize > capacity)
                {
                    throw new IndexOutOfRangeException("Trying to read a value that is larger than the buffer!");
                }
                if (!charEncoding)
                {
                    // Single-byte mode maps each byte straight to the char with that code, so byte
                    // 0x41 becomes 'A'.
                    result += ((char)buffer[position++]).ToString();
                }
                else
                {
                    // Two-byte mode reads each character as a little-endian UTF-16 code unit.
                    result += ((char)this.ReadUInt16()).ToString();
                }
            }

            return result;
        } 
    }
}
