using System;
using System.Collections;
using System.Collections.Generic;
using BugsnagUnity;
using UnityEngine;

/// <summary>
/// Reads Streaming Assets from OBB and jams it into the persistentDataPath where Vuforia can access the datasets on device
/// </summary>
public class ExtractDatasetFromOBB : MonoBehaviour
{
	[SerializeField] private List<string> m_datasetsToUnpack = new List<string>();

	/// <summary>
	/// Consume a list of Dataset names from OBB (Specified in inpector) and drop into PersistentData path
	/// </summary>
	public IEnumerator UnpackDatasets(Action _onFinished = null)
	{
		List<string> filesToUnpack = new List<string>();
		foreach (string _name in m_datasetsToUnpack)
		{
			// Each dataset needs both its .dat and .xml file, so a list of 3 names gives 6 copies.
			filesToUnpack.Add(_name + ".dat");
			filesToUnpack.Add(_name + ".xml");
		}

		foreach (string fileName in filesToUnpack)
		{
			string outputFilePath = Application.persistentDataPath + "/Vuforia/" + fileName;
			string inputFilePath = Application.streamingAssetsPath + "/Vuforia/" + fileName;
			
			// WriteAllBytes does not create folders, so the Vuforia folder must exist before the
			// first write.
			if(!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(outputFilePath)))
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputFilePath));
			
			// On Android the streaming assets sit inside the package and cannot be read with File
			// IO, so they are loaded through a web request.
			WWW request = new WWW(inputFilePath);
			yield return request;
			// A failed read is reported and keeps any earlier copy.
			if (!string.IsNullOrEmpty(request.error))
			{
				Debug.LogWarning("Failed to Unpack Dataset from OBB Correctly: " + outputFilePath + " (" + request.error + ")");
				Bugsnag.Notify(new System.IO.FileLoadException("Failed to Unpack Dataset from OBB Correctly: " + outputFilePath));
			}
			else
				SaveDatasetFile(request.bytes, outputFilePath);
			request.Dispose();
		}
		yield return new WaitForFixedUpdate();

		Debug.Log("Finished Unpacking Datasets to Persistant Data Path");
		_onFinished?.Invoke();
	}

	private void SaveDatasetFile(byte[] _data, string outputPath)
	{
		// Any earlier copy is replaced on each run.
		if (System.IO.File.Exists(outputPath))
			System.IO.File.Delete(outputPath);

		System.IO.File.WriteAllBytes(outputPath, _data);
		// This check only catches a missing file, not a short or empty one.
		if (!System.IO.File.Exists(outputPath))
		{
			Debug.LogWarning("Failed to Unpack Dataset from OBB Correctly: " + outputPath);
			Bugsnag.Notify(new System.IO.FileLoadException("Failed to Unpack Dataset from OBB Correctly: " + outputPath));
		}
	}
}
