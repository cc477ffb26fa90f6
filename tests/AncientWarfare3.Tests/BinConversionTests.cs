/*
 * Checks that values written by BinWriter come back unchanged from BinReader when read with the
 * same types in the same order, and that a read needing more bytes than remain throws.
 */
using System;
using MELDEVEX.BinConversion;
using Xunit;

namespace AncientWarfare3.Tests
{
	public class BinConversionTests
	{
		[Fact]
		public void WrittenValuesAreReadBackInOrder()
		{
			BinWriter writer = new BinWriter();
			writer.Write(long.MinValue + 3);
			writer.Write(-123456789);
			writer.Write((short)-1234);
			writer.Write((byte)200);
			writer.Write(ulong.MaxValue - 5);
			writer.Write(4000000000u);
			writer.Write((ushort)65000);
			writer.Write(true);
			writer.Write(-1.5f);
			writer.Write(Math.PI);
			writer.Write("Legion ÄÖ");
			writer.Write("ascii Ä", false);

			BinReader reader = new BinReader(writer.ToArray());
			Assert.Equal(long.MinValue + 3, reader.ReadInt64());
			Assert.Equal(-123456789, reader.ReadInt32());
			Assert.Equal((short)-1234, reader.ReadInt16());
			Assert.Equal((byte)200, reader.ReadByte());
			Assert.Equal(ulong.MaxValue - 5, reader.ReadUInt64());
			Assert.Equal(4000000000u, reader.ReadUInt32());
			Assert.Equal((ushort)65000, reader.ReadUInt16());
			Assert.True(reader.ReadBool());
			Assert.Equal(-1.5f, reader.ReadFloat());
			Assert.Equal(Math.PI, reader.ReadDouble());
			Assert.Equal("Legion ÄÖ", reader.ReadString());
			Assert.Equal("ascii ?", reader.ReadString(false));
			// Position equals Size only when every written byte has been consumed.
			Assert.Equal(reader.Size, reader.Position);
		}

		[Fact]
		public void ReadingPastTheEndThrows()
		{
			BinWriter writer = new BinWriter();
			writer.Write((short)7);
			BinReader reader = new BinReader(writer.ToArray());
			// Asking for four bytes when two remain throws, and the next line proves the failed
			// read left the position unmoved.
			Assert.Throws<IndexOutOfRangeException>(() => reader.ReadInt32());
			Assert.Equal((short)7, reader.ReadInt16());
			Assert.Throws<IndexOutOfRangeException>(() => reader.ReadByte());
		}
	}
}
