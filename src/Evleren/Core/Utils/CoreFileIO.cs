using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;

namespace Evleren.Core.Utils
{
    /// <summary>
    /// File and JSON helpers shared by the data accessors, the asset downloaders and the caches.
    /// </summary>
    public static class CoreFileIO
    {
        #region JSON

        /// <summary>
        /// Splits a JSON array into the raw text of each element, keeping nested objects, arrays and strings whole.
        /// Text that is not an array is returned as the only element; empty text gives no elements.
        /// </summary>
        public static string[] SplitJSONArray(string _json)
        {
            List<string> items = new List<string>();
            string json = _json?.Trim();
            if (string.IsNullOrEmpty(json)) return items.ToArray();
            if (json[0] != '[') return new string[] { json };

            int depth = 0;
            int itemStart = 1;
            bool inString = false;
            for (int i = 1; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    // An escaped character (\" or \\) never ends the string.
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                    continue;
                }

                switch (c)
                {
                    case '"':
                        inString = true;
                        break;
                    case '{':
                    case '[':
                        depth++;
                        break;
                    case '}':
                    case ']':
                        if (depth == 0)
                        {
                            AddArrayItem(items, json, itemStart, i);
                            return items.ToArray();
                        }
                        depth--;
                        break;
                    case ',':
                        if (depth == 0)
                        {
                            AddArrayItem(items, json, itemStart, i);
                            itemStart = i + 1;
                        }
                        break;
                }
            }

            throw new FormatException("CoreFileIO: JSON array is not closed.");
        }

        private static void AddArrayItem(List<string> _items, string _json, int _start, int _end)
        {
            string item = _json.Substring(_start, _end - _start).Trim();
            if (item.Length > 0) _items.Add(item);
        }

        /// <summary>
        /// Serialises the list as one JSON array, each element as a single object post would send it.
        /// </summary>
        public static string CreateJSONArray<T>(List<T> _data)
        {
            return JsonConvert.SerializeObject(_data);
        }

        #endregion

        #region Files

        /// <summary>
        /// Whether the folder that holds the given file path exists; with _createIfMissing it is created first.
        /// </summary>
        public static bool CheckFileDirectory(string _filePath, bool _createIfMissing)
        {
            string directory = Path.GetDirectoryName(_filePath);
            if (string.IsNullOrEmpty(directory)) return true;

            if (!Directory.Exists(directory) && _createIfMissing) Directory.CreateDirectory(directory);

            return Directory.Exists(directory);
        }

        public static bool CheckFileExists(string _filePath)
        {
            return File.Exists(_filePath);
        }

        /// <summary>
        /// Deletes the file if it is there.
        /// </summary>
        public static void DeleteFile(string _filePath)
        {
            if (File.Exists(_filePath)) File.Delete(_filePath);
        }

        /// <summary>
        /// Full paths of the files in a folder (and its subfolders with _includeSubfolders). A missing folder gives
        /// an empty list, and is created with _createIfMissing.
        /// </summary>
        public static List<string> GetFilesFromDirectoryFull(string _directory, bool _createIfMissing = false, bool _includeSubfolders = false)
        {
            if (!Directory.Exists(_directory))
            {
                if (_createIfMissing) Directory.CreateDirectory(_directory);
                return new List<string>();
            }

            SearchOption searchOption = _includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return new List<string>(Directory.GetFiles(Path.GetFullPath(_directory), "*", searchOption));
        }

        /// <summary>
        /// Writes the texture to the path as a PNG, creating the folder when missing. PNG is lossless, so _quality
        /// leaves it unchanged.
        /// </summary>
        public static void SaveImage(Texture2D _image, string _filePath, int _quality)
        {
            CheckFileDirectory(_filePath, true);
            File.WriteAllBytes(_filePath, _image.EncodeToPNG());
        }

        /// <summary>
        /// Extracts a zip into the folder that holds it, then deletes the zip.
        /// </summary>
        public static void UnzipCompressedFile(string _zipFilePath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(_zipFilePath));

            new FastZip().ExtractZip(_zipFilePath, directory, null);

            File.Delete(_zipFilePath);
        }

        #endregion
    }
}
