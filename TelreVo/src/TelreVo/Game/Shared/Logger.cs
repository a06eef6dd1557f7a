/*
 * Declares a plain holder of three string identifiers and logging wrappers around Unity's Debug
 * console.
 */
using System.Diagnostics;

namespace TelreVo.Game.Shared
{
    public class TransactionData
    {
        public string UserId { get; set; }
        public string PlayerId { get; set; }
        public string GameCenterId { get; set; }
    }

    public static class UniversalLogger
    {
        /// <summary>
        /// Conditional drops calls to these methods from any build without DR_ENABLE_LOG, so their
        /// argument expressions are not evaluated there either. Where logging is enabled,
        /// exceptions from Unity are swallowed so a log call cannot stop its caller.
        /// </summary>
        [Conditional("DR_ENABLE_LOG")]
        public static void LogWarning(object msg)
        {
            try
            {
                UnityEngine.Debug.Log(msg);
            }
            catch (System.Exception)
            {
            }
        }

        [Conditional("DR_ENABLE_LOG")]
        public static void LogInfo(object msg)
        {
            try
            {
                UnityEngine.Debug.Log(msg);
            }
            catch (System.Exception)
            {
            }
        }

        [Conditional("DR_ENABLE_LOG")]
        public static void LogError(object msg)
        {
            try
            {
                UnityEngine.Debug.LogError(msg);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
