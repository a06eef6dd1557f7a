/*
 * Holds a stage's random seed and recorded input bytes and moves them between InputManager and the
 * file Replay.bin in the working directory. Recording creates a fresh Replay and hands it to
 * InputManager; ending asks InputManager to fill it, then saves it. Playback loads the file and
 * passes the result to InputManager. Both paths keep the current Replay in the shared static
 * field.
 */
using System;
using System.IO;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// リプレイデータ
    /// </summary>
    [Serializable]
    public class Replay
    {
        public int  seed;
        public byte[] inputReplayBuffer;
    }

    /// <summary>
    /// リプレイ機能
    /// </summary>
    public static class ReplayManager
    {
        public static Replay replay;
        
        /// <summary>
        /// 記録開始
        /// </summary>
        public static void BeginStageRecording()
        {
            replay = new Replay();
            InputManager.Instance.OnBeginRecording(replay);
        }

        /// <summary>
        /// 記録終了と記録データ保存
        /// </summary>
        public static void EndStageRecording()
        {
            InputManager.Instance.OnEndRecording(replay);
            SaveReplay(replay);
            // Throws NullReferenceException if the buffer is still null after OnEndRecording.
            Debug.Log("[Replay] Buffer length=" + replay.inputReplayBuffer.Length);
        }

        /// <summary>
        /// 再生開始
        /// </summary>
        public static void BeginStageReplay()
        {
            replay = LoadReplay();
            InputManager.Instance.OnBeginReplay(replay);
            Debug.Log("[Replay] Buffer length=" + replay.inputReplayBuffer.Length);
        }
        
        /// <summary>
        /// 保存
        /// </summary>
        public static void SaveReplay(Replay replay)
        {
            // FileMode.Create overwrites any previous replay.
            using (var file = new FileStream("Replay.bin", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (var writer = new BinaryWriter(file))
            {
                writer.Write(replay.seed);
                var buffer = replay.inputReplayBuffer;
                // Layout is int32 seed, int32 length, then the bytes; a length of -1 stands for a
                // null buffer.
                writer.Write(buffer == null ? -1 : buffer.Length);
                if (buffer != null) writer.Write(buffer);
            }
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        public static Replay LoadReplay()
        {
            // FileMode.Open throws FileNotFoundException when nothing has been saved yet.
            using (var file = new FileStream("Replay.bin", FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new BinaryReader(file))
            {
                var loaded = new Replay();
                loaded.seed = reader.ReadInt32();
                int length = reader.ReadInt32();
                // -1 restores a null buffer; if the file is shorter than the length, ReadBytes
                // returns fewer bytes rather than throwing.
                loaded.inputReplayBuffer = length < 0 ? null : reader.ReadBytes(length);
                return loaded;
            }
		}
    }
}
