// Replacement for Firebase Storage: keeps uploaded bytes in files under Application.persistentDataPath/storage/<bucket>/<path>; download URLs are file:// URLs of those files.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();

        // "gs://bucket/some/path"
        public StorageReference GetReferenceFromUrl(string fullUrl)
        {
            if (fullUrl == null || !fullUrl.StartsWith("gs://", StringComparison.Ordinal))
                throw new ArgumentException("The storage Uri could not be parsed: " + fullUrl);
            string[] parts = fullUrl.Substring(5).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) throw new ArgumentException("The storage Uri has no bucket: " + fullUrl);
            return new StorageReference(parts[0], string.Join("/", parts.Skip(1)));
        }
    }

    public class StorageReference
    {
        readonly string bucket, path;

        internal StorageReference(string bucket, string path) { this.bucket = bucket; this.path = path; }

        public StorageReference Child(string pathString)
        {
            string[] parts = (path + "/" + pathString).Split('/', StringSplitOptions.RemoveEmptyEntries);
            return new StorageReference(bucket, string.Join("/", parts));
        }

        string FilePath { get { return Path.GetFullPath(Path.Combine(UnityEngine.Application.persistentDataPath, "storage", bucket, path)); } }

        public Task<StorageMetadata> PutBytesAsync(byte[] bytes)
        {
            try
            {
                if (bytes == null) throw new ArgumentNullException("bytes");
                if (path.Length == 0) throw new FirebaseException("Cannot upload to the root of a bucket.");
                string file = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, bytes);
                return Task.FromResult(new StorageMetadata(new Uri(file)));
            }
            catch (Exception e) { return Task.FromException<StorageMetadata>(e); }
        }
    }

    public class StorageMetadata
    {
        public Uri DownloadUrl { get; }
        internal StorageMetadata(Uri downloadUrl) { DownloadUrl = downloadUrl; }
    }
}
