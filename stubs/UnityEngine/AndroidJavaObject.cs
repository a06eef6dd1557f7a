// Stand-in for the Unity engine: AndroidJavaObject (android.os.StatFs answers from the disk; other calls give defaults).
using System;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		const int BlockSize = 4096;
		string m_ClassName;
		object[] m_Args;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
			m_Args = args;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			if (m_ClassName == "android.os.StatFs" && m_Args.Length > 0)
			{
				// Fixed at 4096 here, whereas on Android StatFs reports the file system's actual
				// block size.
				if (methodName == "getBlockSize")
					return (T)(object)BlockSize;
				if (methodName == "getAvailableBlocks")
				{
					string path = Path.GetFullPath(m_Args[0].ToString());
					long free = new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace / BlockSize;
					return (T)(object)(int)Math.Min(free, int.MaxValue);
				}
			}
			return default(T);
		}

		public void Dispose() { }
	}
}
