// Stands in for MiscUtil.Conversion's LittleEndianBitConverter: numbers least significant byte first, on any platform.
using System;
using System.Buffers.Binary;

namespace MiscUtil.Conversion
{
	public sealed class LittleEndianBitConverter : EndianBitConverter
	{
		/// <summary>
		/// A null array makes these readers and the CopyBytes writers throw
		/// ArgumentOutOfRangeException in this stub, unlike MiscUtil, which throws
		/// ArgumentNullException.
		/// </summary>
		public short ToInt16(byte[] value, int startIndex)
		{
			return BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(value, startIndex, sizeof(short)));
		}

		public int ToInt32(byte[] value, int startIndex)
		{
			return BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(value, startIndex, sizeof(int)));
		}

		public uint ToUInt32(byte[] value, int startIndex)
		{
			return BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(value, startIndex, sizeof(uint)));
		}

		public float ToSingle(byte[] value, int startIndex)
		{
			return BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(value, startIndex, sizeof(float)));
		}

		/// <summary>
		/// Writes the value's bytes into buffer at index; throws when they don't all fit.
		/// </summary>
		public void CopyBytes(short value, byte[] buffer, int index)
		{
			BinaryPrimitives.WriteInt16LittleEndian(new Span<byte>(buffer, index, sizeof(short)), value);
		}

		public void CopyBytes(int value, byte[] buffer, int index)
		{
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(buffer, index, sizeof(int)), value);
		}

		public void CopyBytes(uint value, byte[] buffer, int index)
		{
			BinaryPrimitives.WriteUInt32LittleEndian(new Span<byte>(buffer, index, sizeof(uint)), value);
		}

		public void CopyBytes(float value, byte[] buffer, int index)
		{
			BinaryPrimitives.WriteSingleLittleEndian(new Span<byte>(buffer, index, sizeof(float)), value);
		}
	}
}
