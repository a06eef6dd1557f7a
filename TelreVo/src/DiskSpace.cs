/*
 * Reports the free bytes on the storage that holds the app's persistent data path, read from
 * Android's StatFs through JNI.
 */
using UnityEngine;

public class DiskSpace
{
	public static long FreeSpace
	{
        get {
            long result = -1;
            using(AndroidJavaObject statFs = new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath))
            {
                // Both int results are widened to long before they are multiplied, so a product
                // such as 4096 × 3,000,000 does not overflow int.
                long blockSize = statFs.Call<int>("getBlockSize");
                long availableBlocks = statFs.Call<int>("getAvailableBlocks");

                //Return total free space available
                result = blockSize * availableBlocks;
            }
            return result;
		}
	}

}
