// Stand-in for Firebase Cloud Storage (namespace Firebase.Storage): a local folder is the bucket (the setting
// FirebaseStorage.root, by default <persistentDataPath>/FirebaseStorageBucket); files are copied in and out of it.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        private static readonly FirebaseStorage s_default = new FirebaseStorage();
        private static string s_root;

        /// <summary>Stand-in setting: the folder that holds the bucket's objects (read from persistentDataPath until set).</summary>
        public static string root
        {
            get { return s_root ?? System.IO.Path.Combine(Application.persistentDataPath, "FirebaseStorageBucket"); }
            set { s_root = value; }
        }

        /// <summary>Stand-in setting: the bucket's name in gs:// URLs.</summary>
        public static string bucket = "standin-bucket";

        public static FirebaseStorage DefaultInstance { get { return s_default; } }

        public StorageReference RootReference { get { return new StorageReference(new string[0]); } }

        public StorageReference GetReference(string _path) { return RootReference.Child(_path); }

        /// <summary>Takes a gs://bucket/path URL of this bucket.</summary>
        public StorageReference GetReferenceFromUrl(string _url)
        {
            string prefix = "gs://" + bucket;
            if (_url == null || !(_url == prefix || _url.StartsWith(prefix + "/", StringComparison.Ordinal)))
            {
                throw new ArgumentException("Not a URL of bucket " + bucket + ": " + _url);
            }
            return GetReference(_url.Substring(prefix.Length));
        }
    }

    public sealed class StorageReference
    {
        private const int ObjectNotFound = -13010;
        private const int Unknown = -13000;
        private const int ChunkSize = 64 * 1024;

        private readonly string[] m_path;

        internal StorageReference(string[] _path) { m_path = _path; }

        public StorageReference Child(string _path)
        {
            string[] names = (_path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Any(_n => _n == "." || _n == "..")) throw new ArgumentException("Invalid storage path: " + _path);
            return new StorageReference(m_path.Concat(names).ToArray());
        }

        /// <summary>Copies the object to a local file (a path or a file:// URI), reporting the bytes as they go.</summary>
        public Task GetFileAsync(string _destinationFilePath, IProgress<DownloadState> _progressHandler = null, CancellationToken _cancelToken = default(CancellationToken))
        {
            string source = ObjectPath();
            string destination = LocalPath(_destinationFilePath);
            return Task.Run(() =>
            {
                if (!File.Exists(source)) throw NotFound();
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(destination)));
                Copy(source, destination, _cancelToken, (_done, _total) => _progressHandler?.Report(new DownloadState(_done, _total)));
            }, _cancelToken);
        }

        /// <summary>Copies a local file (a path or a file:// URI) into the bucket, reporting the bytes as they go.</summary>
        public Task<StorageMetadata> PutFileAsync(string _filePath, StorageMetadata _customMetadata = null, IProgress<UploadState> _progressHandler = null, CancellationToken _cancelToken = default(CancellationToken))
        {
            string source = LocalPath(_filePath);
            string destination = ObjectPath();
            return Task.Run(() =>
            {
                if (!File.Exists(source)) throw new StorageException(Unknown, "The local file does not exist: " + source);
                if (m_path.Length == 0) throw new StorageException(Unknown, "An object needs a name.");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destination));
                string partial = destination + ".upload";
                Copy(source, partial, _cancelToken, (_done, _total) => _progressHandler?.Report(new UploadState(_done, _total)));
                File.Move(partial, destination, true);
                return new StorageMetadata();
            }, _cancelToken);
        }

        public Task DeleteAsync()
        {
            string path = ObjectPath();
            return Task.Run(() =>
            {
                if (!File.Exists(path)) throw NotFound();
                File.Delete(path);
            });
        }

        /// <summary>A file:// URL of the object.</summary>
        public Task<Uri> GetDownloadUrlAsync()
        {
            string path = ObjectPath();
            return Task.Run(() =>
            {
                if (!File.Exists(path)) throw NotFound();
                return new Uri(System.IO.Path.GetFullPath(path));
            });
        }

        public override string ToString() { return "gs://" + FirebaseStorage.bucket + "/" + string.Join("/", m_path); }

        private string ObjectPath() { return System.IO.Path.Combine(new[] { FirebaseStorage.root }.Concat(m_path).ToArray()); }

        private StorageException NotFound()
        {
            return new StorageException(ObjectNotFound, "Object does not exist at location " + string.Join("/", m_path) + ".");
        }

        private static string LocalPath(string _path)
        {
            if (_path != null && _path.StartsWith(Uri.UriSchemeFile + "://", StringComparison.OrdinalIgnoreCase)) return new Uri(_path).LocalPath;
            return _path;
        }

        /// <summary>Copies in chunks, reporting after each; a cancelled or failed copy leaves no target file.</summary>
        private static void Copy(string _source, string _target, CancellationToken _cancelToken, Action<long, long> _report)
        {
            try
            {
                using (FileStream input = File.OpenRead(_source))
                using (FileStream output = File.Create(_target))
                {
                    long total = input.Length;
                    long done = 0;
                    byte[] buffer = new byte[ChunkSize];
                    _report(0, total);
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        _cancelToken.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, read);
                        done += read;
                        _report(done, total);
                    }
                }
            }
            catch
            {
                File.Delete(_target);
                throw;
            }
        }
    }

    /// <summary>A failed storage call; ErrorCode -13010 is an object that is not there.</summary>
    public sealed class StorageException : Exception
    {
        internal StorageException(int _errorCode, string _message) : base(_message) { ErrorCode = _errorCode; }

        public int ErrorCode { get; }
    }

    public sealed class StorageMetadata
    {
    }

    /// <summary>A progress handler that calls the given action on the thread doing the transfer.</summary>
    public class StorageProgress<T> : IProgress<T>
    {
        private readonly Action<T> m_handler;

        public StorageProgress(Action<T> _handler) { m_handler = _handler; }

        /// <summary>As the SDK does, the handler runs on the main thread.</summary>
        public void Report(T _value) { StandIn.EngineLoop.Post(() => m_handler?.Invoke(_value)); }
    }

    public sealed class DownloadState
    {
        internal DownloadState(long _bytesTransferred, long _totalByteCount)
        {
            BytesTransferred = _bytesTransferred;
            TotalByteCount = _totalByteCount;
        }

        public long BytesTransferred { get; }
        public long TotalByteCount { get; }
    }

    public sealed class UploadState
    {
        internal UploadState(long _bytesTransferred, long _totalByteCount)
        {
            BytesTransferred = _bytesTransferred;
            TotalByteCount = _totalByteCount;
        }

        public long BytesTransferred { get; }
        public long TotalByteCount { get; }
    }
}
