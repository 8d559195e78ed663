/*
 * Deletes local cached data: the asset bundle directories reported by AssetBundleHandler and the
 * image render files under persistentDataPath.
 */
using System.IO;
using Wellatec.Ardent.Networking;
using Evleren.Core.Utils;
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
	public static class CacheUtils
	{
		public static void ClearEntireCache()
		{
			Debug.Log("CacheUtils: Clearing entire cache.");
			// Bundles are skipped when AssetBundleHandler has no instance, because
			// ClearStoredBundles reads its directories; image renders are still cleared.
			if (AssetBundleHandler.Instance == null)
			{
				Debug.LogWarning("CacheUtils: Could not clear stored Asset Bundles as Instance is currently null.");
			}
			else
			{
				ClearStoredBundles();	
			}
			ClearCachedImageRenders();
		}

		public static void ClearStoredBundles()
		{
			// Each directory is deleted with its contents, and only if it exists, so a repeat call
			// does nothing.
			if (Directory.Exists(AssetBundleHandler.Instance.tempBundleDirectory))
			{
				Directory.Delete(AssetBundleHandler.Instance.tempBundleDirectory, true);
			}

			if (Directory.Exists(AssetBundleHandler.Instance.bundleDirectory))
			{
				Directory.Delete(AssetBundleHandler.Instance.bundleDirectory, true);
			}
		}

		public static void ClearCachedImageRenders()
		{
			var getFilePaths = CoreFileIO.GetFilesFromDirectoryFull(Application.persistentDataPath + "/ImageRenders/", true, false);
			// Files from the ImageRenders folder and its Characters subfolder are gathered into
			// one list, and then each one is deleted.
			getFilePaths.AddRange(CoreFileIO.GetFilesFromDirectoryFull(Application.persistentDataPath + "/ImageRenders/Characters/", true, false));
			
			getFilePaths.ForEach(filePath => CoreFileIO.DeleteFile(filePath));
		}
	}
}
