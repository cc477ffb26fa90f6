/*
 * Keeps one loader, holding one XmlSerializer, per data type, created on first request. Reading
 * loads the whole file in chunks of up to 64 KB, then deserializes on a worker thread; writing
 * serializes to memory on a worker thread, then writes the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

// Reads and writes XML data files (like CustomBattleData) off the main thread, reporting read progress; one loader per type.
internal class AsyncFileLoader<T> : Assets.Scripts.IAsyncFileLoader
{
    private static AsyncFileLoader<T> instance;
    private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

    public static AsyncFileLoader<TData> GetLoader<TData>()
    {
        // Each TData has its own static field, so loaders of different types never share a
        // serializer.
        return AsyncFileLoader<TData>.instance ?? (AsyncFileLoader<TData>.instance = new AsyncFileLoader<TData>());
    }

    // Progress goes to 0.9 while the file is read, to 1 when it is deserialized
    public async Task<T> DeserializeFromFile(string path, IProgress<float> progress)
    {
        byte[] bytes;
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
        {
            bytes = new byte[fs.Length];
            int read = 0;
            while (read < bytes.Length)
            {
                int n = await fs.ReadAsync(bytes, read, Math.Min(65536, bytes.Length - read));
                // A file that ends before its reported length stops the read with an error instead
                // of looping.
                if (n <= 0)
                    throw new EndOfStreamException(path);
                read += n;
                // For example, a 200000-byte file reports about 0.29 after its first 65536 bytes;
                // an empty file reports nothing until 1.
                progress?.Report(0.9f * read / bytes.Length);
            }
        }
        T result = await Task.Run(() =>
        {
            using (MemoryStream ms = new MemoryStream(bytes))
                return (T)serializer.Deserialize(ms);
        });
        progress?.Report(1f);
        return result;
    }

    public async Task SerializeToFile(string path, T data)
    {
        byte[] bytes = await Task.Run(() =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                return ms.ToArray();
            }
        });
        // FileMode.Create replaces an existing file, which is opened only after serialization has
        // succeeded.
        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            await fs.WriteAsync(bytes, 0, bytes.Length);
    }
}
