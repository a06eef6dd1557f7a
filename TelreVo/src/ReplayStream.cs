/*
 * A fixed-size byte array with separate write and read cursors, encoding bytes, Int16, Int32,
 * UInt32 and float values in little-endian order. Writes append at writeOffset after a capacity
 * check; reads advance readOffset without one, so callers check ReadBytesAvailable, the gap
 * between the two cursors, first. Wrapping an existing array with setWriteToEnd makes all of it
 * readable for playback, and ToArray copies only the written prefix for saving.
 */
using System;
using UnityEngine;
using MiscUtil.Conversion;

/// <summary>
/// バイトストリーム(およびビットコンバーター)
/// </summary>
public class ReplayStream
{
    private byte[] buffer;
    private int writeOffset;
    private int readOffset;

    public ReplayStream(int size) : this(new byte[size], false) { }

    public ReplayStream(byte[] buffer, bool setWriteToEnd)
    {
        this.buffer = buffer;
        // With setWriteToEnd the array counts as already full of data and nothing more can be
        // written; reading always starts at zero.
        writeOffset = setWriteToEnd ? buffer.Length : 0;
        readOffset = 0;
    }

    /// <summary>
    /// Fixed little-endian so saved bytes read back the same whatever the platform's native byte
    /// order.
    /// </summary>
    private static LittleEndianBitConverter bitConverter = EndianBitConverter.Little;  // for little-endian platform.

    /// <summary> 読み込み残りバイト数取得 </summary>
    public int ReadBytesAvailable
    {
         get { return writeOffset - readOffset; }
    }

    //=========================================================================
    /// <summary> 
    /// 操作バッファ リセット
    /// </summary>
    public void Reset()
    {
         // Marks the whole array as written, not only the part written so far, so all of it
         // becomes readable from the start.
         writeOffset = buffer.Length;
         readOffset = 0;
    }

    //=========================================================================
    /// <summary> 
    /// バイトバッファをバイト配列に圧縮/格納(シリアライズ)
    /// </summary>
    public byte[] ToArray()
    {
         // For example, after 9 bytes have been written this returns a new 9-byte array, whatever
         // the buffer's capacity.
         byte[] bytes = new byte[writeOffset];
         Array.Copy(buffer, bytes, writeOffset);
         return bytes;
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、先読みUInt32
    /// </summary>
    public uint PeekUint()
    {
         // Does not move readOffset and does not compare against writeOffset.
         return bitConverter.ToUInt32(buffer, readOffset);
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、書き込みUInt32
    /// </summary>
    public void WriteUInt(uint val)
    {
        // CheckWrite only tests that one byte is free, so a 4-byte write with 2 bytes left passes
        // it and depends on the converter's own range handling.
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += sizeof(uint);
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、読み出しUInt32
    /// </summary>
    public uint ReadUInt()
    {
        uint val = bitConverter.ToUInt32(buffer, readOffset);
        readOffset += sizeof(uint);
        return val;
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、書き込みInt16
    /// </summary>
    public void WriteInt16(Int16 val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += sizeof(Int16);
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、読み出しInt16
    /// </summary>
    public Int16 ReadInt16()
    {
        Int16 val = bitConverter.ToInt16(buffer, readOffset);
        readOffset += sizeof(Int16);
        return val;
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、書き込みInt32
    /// </summary>
    public void WriteInt32(Int32 val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += sizeof(Int32);
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、読み出しInt32
    /// </summary>
    public Int32 ReadInt32()
    {
        // Reads never check writeOffset; reading past the written data returns whatever bytes the
        // array holds there.
        Int32 val = bitConverter.ToInt32(buffer, readOffset);
        readOffset += sizeof(Int32);
        return val;
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、書き込みByte
    /// </summary>
    public void WriteByte(byte val)
    {
        CheckWrite();
        buffer[writeOffset++] = val;
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、読み出しByte
    /// </summary>
    public byte ReadByte()
    {
         // Post-increment returns the byte at the old offset and then advances by one.
         return buffer[readOffset++];
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、書き込みFloat
    /// </summary>
    public void WriteFloat(float val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += sizeof(float);
    }

    //=========================================================================
    /// <summary> 
    /// ビットコンバーター、読み出しFloat
    /// </summary>
    public float ReadFloat()
    {
        float val = bitConverter.ToSingle(buffer, readOffset);
        readOffset += sizeof(float);
        return val;
    }

    //=========================================================================
    /// <summary> 
    /// バッファ書き込みチェック
    /// </summary>
    public void CheckWrite()
    {
        // Throws once writeOffset has reached the array's length.
        if (writeOffset >= buffer.Length)
        {
            throw new ArgumentOutOfRangeException("ReplayStream Write");
        }
    }
}
