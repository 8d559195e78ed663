// Stand-in for the NativeGallery plugin: saves an image as a PNG into a gallery folder under persistentDataPath.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaSaveCallback(bool _success, string _path);

    /// <summary>Writes persistentDataPath/Gallery/album/filename and calls back (true, path), or (false, null) on failure.</summary>
    public static void SaveImageToGallery(Texture2D _image, string _album, string _filename, MediaSaveCallback _callback)
    {
        string path = null;
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "Gallery", _album);
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, Path.HasExtension(_filename) ? _filename : _filename + ".png");
            File.WriteAllBytes(path, _image.EncodeToPNG());
        }
        catch (Exception exception)
        {
            Debug.LogWarning("NativeGallery: could not save " + _filename + ": " + exception.Message);
            path = null;
        }
        _callback?.Invoke(path != null, path);
    }
}
