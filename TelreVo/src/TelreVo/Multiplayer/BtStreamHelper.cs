/*
 * Reads and writes a compact byte format: strings as one length byte plus up to 255 UTF-8 bytes,
 * ints as four BitConverter bytes in platform byte order, and raw byte runs. Each call works at a
 * caller-held index that it advances by ref. A read or write that does not fit logs an error and
 * leaves the index alone rather than throwing, so callers detect failure through null strings or
 * their own index checks.
 */
using UnityEngine;
using System;

namespace TelreVo.Multiplayer
{
    public class BtStreamHelper
    {
        public static int BUFFER_SIZE = 256;

        /// <summary>
        /// Never grows byStream; without four free bytes nothing is written.
        /// </summary>
        public static void WriteInt(ref byte[] byStream, ref int iIndex, int iValue)
        {
            byte[] byData = PackInt(iValue);
            WriteBytes(ref byStream, ref iIndex, byData);
        }

        /// <summary>
        /// On a short stream ReadBytes returns zeros, so the result is 0.
        /// </summary>
        public static int ReadInt(byte[] byStream, ref int iIndex)
        {
            byte[] byOutput = ReadBytes(byStream, ref iIndex, 4);
            return UnpackInt(byOutput, 0);
        }

        public static void WriteString(ref byte[] byStream, ref int iIndex, string szValue)
        {
            byte[] byData = PackString(szValue);
            WriteBytes(ref byStream, ref iIndex, byData);
        }

        /// <summary>
        /// Reads the length byte and then length + 1 bytes including the prefix; for
        /// [3,'a','b','c'] the index moves by 4 and "abc" is returned, while an overflow yields
        /// zeros that unpack to null.
        /// </summary>
        public static string ReadString(byte[] byStream, ref int iIndex)
        {
            if (iIndex < 0 || iIndex >= byStream.Length)
            {
                Debug.LogError("BtManager.ReadString unable to read, IndexOutOfBound: " + iIndex + " >= " + byStream.Length);
                return null;
            }
            byte byLength = byStream[iIndex];
            byte[] byOutput = ReadBytes(byStream, ref iIndex, byLength + 1);
            return UnpackString(byOutput, 0);
        }

        public static void WriteBytes(ref byte[] byStream, ref int iIndex, byte[] byValue)
        {
            // All or nothing: either the whole value fits and the index advances, or nothing is
            // copied.
            bool bWindowOK = (iIndex + byValue.Length) > byStream.Length ? false : true;
            if (bWindowOK)
            {
                Buffer.BlockCopy(byValue, 0, byStream, iIndex, byValue.Length);
                iIndex = iIndex + byValue.Length;
            }
            else
            {
                Debug.LogError("BtManager.WriteBytes unable to write, IndexOutOfBound: " + iIndex + " + " + byValue.Length + " > " + byStream.Length);
                return;
            }
        }

        public static byte[] ReadBytes(byte[] byStream, ref int iIndex, int iSize)
        {
            bool bWindowOK = (iIndex + iSize) > byStream.Length ? false : true;
            // Always returns an iSize-byte array, which stays zero-filled when the window does not
            // fit.
            byte[] byReadout = new byte[iSize];
            if (bWindowOK)
            {
                Buffer.BlockCopy(byStream, iIndex, byReadout, 0, iSize);
                iIndex = iIndex + iSize;
            }
            else
            {
                Debug.LogError("BtManager.ReadBytes unable to read, IndexOutOfBound: " + iIndex + " + " + iSize + " > " + byStream.Length);
            }
            return byReadout;
        }

        public static byte[] PackInt(int value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// The cap counts characters first, then the string is shortened until its UTF-8 bytes
        /// fit the one-byte prefix. For example, 200 three-byte characters make 600 bytes.
        /// </summary>
        public static byte[] PackString(string value)
        {
            int iMaxLength = value.Length;
            string szNormalized = value;
            if (iMaxLength > 255)
            {
                Debug.LogError("[BtManager] PackString ERROR! String too long!");
                iMaxLength = 255;
                szNormalized = value.Substring(0, iMaxLength);
            }

            byte[] bValue = GetBytes(szNormalized);
            if (bValue.Length > 255)
            {
                Debug.LogError("[BtManager] PackString ERROR! String too long in bytes!");
            }
            while (bValue.Length > 255)
            {
                szNormalized = szNormalized.Substring(0, szNormalized.Length - 1);
                // After a character is cut, a high surrogate left at the end is cut as well, so a
                // pair is never split.
                if (szNormalized.Length > 0 && char.IsHighSurrogate(szNormalized[szNormalized.Length - 1]))
                {
                    szNormalized = szNormalized.Substring(0, szNormalized.Length - 1);
                }
                bValue = GetBytes(szNormalized);
            }
            // At most 255 here, so the cast keeps the exact length.
            byte byLength = (byte)bValue.Length;
            byte[] data = new byte[bValue.Length + 1];
            data[0] = byLength;
            Buffer.BlockCopy(bValue, 0, data, 1, bValue.Length);

            return data;
        }

        public static string UnpackString(byte[] byMessage, int iOffset)
        {
            if (iOffset < 0 || iOffset >= byMessage.Length)
            {
                Debug.LogError("BtManager.UnpackString unable to read, IndexOutOfBound: " + iOffset + " >= " + byMessage.Length);
                return null;
            }
            byte length = byMessage[iOffset];
            // Rejects a length byte that claims more bytes than remain.
            if (iOffset + 1 + length > byMessage.Length)
            {
                Debug.LogError("BtManager.UnpackString unable to read, IndexOutOfBound: " + (iOffset + 1) + " + " + length + " > " + byMessage.Length);
                return null;
            }
            byte[] value = new byte[length];

            Buffer.BlockCopy(byMessage, iOffset + 1, value, 0, length);
            string output = GetString(value);

            return output;
        }

        /// <summary>
        /// Copies four bytes from iOffset without its own bounds check.
        /// </summary>
        public static int UnpackInt(byte[] byMessage, int iOffset)
        {
            byte[] value = new byte[4];
            Buffer.BlockCopy(byMessage, iOffset, value, 0, value.Length);
            return BitConverter.ToInt32(value, 0);
        }

        public static byte[] GetBytes(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        public static string GetString(byte[] bytes)
        {
            // Null or empty input returns null, so a zero-length string read comes back as null.
            if (bytes == null || bytes.Length == 0)
                return null;

            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public static byte[] AppendBytes(byte[] byFirst, byte[] bySecond)
        {
            byte[] byNew = new byte[byFirst.Length + bySecond.Length];
            Buffer.BlockCopy(byFirst, 0, byNew, 0, byFirst.Length);
            Buffer.BlockCopy(bySecond, 0, byNew, byFirst.Length, bySecond.Length);

            return byNew;
        }

        public static bool MatchKey(string key, string message)
        {
            // Compares the leading characters of message with key for an exact match.
            return message.Length >= key.Length && message.Substring(0, key.Length) == key;
        }

        /// <summary>
        /// Reads at most 256 bytes per call until the stream ends or the buffer is full, returning
        /// the byte count; data beyond the buffer's size is left unread.
        /// </summary>
        public static int ReadAllBytesFromStream(System.IO.Stream stream, byte[] buffer)
        {
            int offset = 0; int totalCount = 0;
            while (true)
            {
                int count = System.Math.Min(256, buffer.Length - offset);
                if (count <= 0) break;
                int bytesRead = stream.Read(buffer, offset, count);
                if (bytesRead == 0) break;
                offset += bytesRead;
                totalCount += bytesRead;
            }
            return totalCount;
        }
    }
}
