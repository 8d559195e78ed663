using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
        /// Splits a JSON array into the JSON text of each element. Text that is not an array is returned as the only
        /// element; empty text gives no elements.
        /// </summary>
        public static string[] SplitJSONArray(string _json)
        {
            if (string.IsNullOrWhiteSpace(_json)) return new string[0];

            // Strings are kept as written (no date conversion), so each element deserializes as the response had it.
            JsonTextReader reader = new JsonTextReader(new StringReader(_json)) { DateParseHandling = DateParseHandling.None };
            if (!(JToken.ReadFrom(reader) is JArray array)) return new string[] { _json.Trim() };

            return array.Select(_item => _item.ToString(Formatting.None)).ToArray();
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
        /// With _createIfMissing, creates the folder that holds the given file path when it is missing.
        /// </summary>
        public static void CheckFileDirectory(string _filePath, bool _createIfMissing)
        {
            string directory = Path.GetDirectoryName(_filePath);
            if (_createIfMissing && !string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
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
