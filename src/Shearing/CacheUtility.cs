/*
 * Stores byte blobs in append-only files under the temporary cache path and records where each
 * blob starts in a key-to-location index kept under the persistent data path. The key is built
 * from the caller's arguments, and the first argument also names the data file, so related entries
 * share one file. Each record is a four-byte length followed by the data. The index stores the
 * offset of that length prefix, and LoadFromCache seeks there, reads the length, then reads the
 * data asynchronously. The cache and its nested CacheDictionary are both lazily created
 * singletons; the dictionary reads the index file when it is first built and rewrites it on every
 * save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace Shearing
{
    /// <summary>
    /// 缓存数据管理器，用于缓存一些比较消耗服务器数据的请求。
    /// 比如建筑物树木的劈分等
    /// </summary>
    public class CacheUtility
    {
        #region  静态变量
        /// <summary>
        /// The index file puts a space between fields and a newline between entries, which is why
        /// DataIndex strips both characters from keys.
        /// </summary>
        private const string SPLIT = " ";
        private const string NEW_LINE = "\n";

        private static CacheUtility _instance;

        /// <summary>
        /// Once a data file is larger than this many bytes (100,000,000), the next save to it
        /// truncates the file and drops every index entry that points into it.
        /// </summary>
        const long FileMaxLength = 100000000;
        string savePath = Application.temporaryCachePath;
        #endregion

        #region 单例生成
        private CacheUtility() { }
        /// <summary>
        /// Lazily created singleton with no locking.
        /// </summary>
        public static CacheUtility Instance()
        {
            if (_instance == null)
            {
                _instance = new CacheUtility();
            }
            return _instance;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 从缓存中加载数据
        /// </summary>
        /// <param name="onReadComplete">数据读取成功后执行的函数。参数为byte[] data,存储着读取的数据。如果为null,则表示没有读取到数据</param>
        /// <param name="args">用于索引缓存（字典中key是根据这些参数连接而成）</param>
        public void LoadFromCache(Action<byte[]> onReadComplete, params string[] args)
        {
            string dataIndex = DataIndex(args);
            CacheLocation dataLocation = CacheDictionary.Instance().GetCacheLocation(dataIndex);
            Debug.Log("尝试加载缓存，索引为：" + dataIndex);
            // An unknown key is reported as null at once, without touching the disk.
            if (dataLocation == null)
            {
                onReadComplete(null);
                return;
            }
            FileStream fs = null;
            string path = dataLocation.Path;
            int offset = dataLocation.Offset;

            try
            {
                fs = new FileStream(path, FileMode.Open);
                // The offset points at the record's length prefix, not at the data itself.
                fs.Seek(offset, SeekOrigin.Begin);
                byte[] lengthBytes = new byte[sizeof(Int32)];
                fs.Read(lengthBytes, 0, sizeof(Int32));
                // BitConverter uses the platform's byte order, which matches how SaveToCache wrote
                // the prefix.
                int dataLength = BitConverter.ToInt32(lengthBytes, 0);
                // Each load reads into its own buffer; the callback ends the read and closes the
                // stream, and a failed read gives null.
                byte[] data = new byte[dataLength];
                fs.BeginRead(data, 0, dataLength, result => {
                    FileStream localFileStream = (FileStream)result.AsyncState;
                    try { localFileStream.EndRead(result); } catch (Exception e) { Debug.LogError(e); data = null; } finally { localFileStream.Close(); }
                    onReadComplete(data);
                }, fs);
                // The read callback now owns the stream; clearing the local keeps the finally
                // block from closing a stream that the pending read still uses.
                fs = null;

            }
            catch (FileNotFoundException)
            {
                // Only a missing file is caught here; other exceptions reach the caller.
                Debug.Log("chche not exist :" + dataIndex);
                onReadComplete(null);
            }
            finally
            {
                // This closes the stream only when something failed before BeginRead took it over.
                if (fs != null)
                    fs.Close();
            }
        }
        /// <summary>
        /// 保存数据到缓存
        /// </summary>
        /// <param name="onWriteComplete">数据写入后执行的函数。参数表示是否写入成功</param>
        /// <param name="data">要写入的数据</param>
        /// <param name="args">用于索引缓存（字典中key是根据这些参数连接而成）</param>
        public void SaveToCache(Action<bool> onWriteComplete, byte[] data, params string[] args)
        {
            string dataIndex = DataIndex(args);
            Debug.Log("尝试写数据到缓存，索引为：" + dataIndex);
            // Example: args ("tree", "12", "34") give the key "tree1234" and the file
            // savePath/tree, which every key whose first argument is "tree" shares.
            string path = savePath + "/" + args[0];
            FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
            // Example: a file of 100,000,200 bytes is over the limit, so its index entries are
            // removed and the file is reopened with Create, which empties it, and the new record
            // starts at offset 0.
            if (fs.Length > FileMaxLength)
            {
                CacheDictionary.Instance().DeleteIndicesToFile(path);
                fs.Close();
                fs = new FileStream(path, FileMode.Create);
            }
            byte[] lengthBytes = BitConverter.GetBytes(data.Length);
            fs.Seek(0, SeekOrigin.End);
            // The record's offset is the file length before its prefix is written; the cast to int
            // holds while files stay near the size limit.
            int start = (int)fs.Length;

            // The prefix is written synchronously and the data asynchronously on the same stream,
            // so the length always comes before its data.
            fs.Write(lengthBytes, 0, 4);
            // The callback ends the write, closes the stream and reports whether it succeeded.
            fs.BeginWrite(data, 0, data.Length, result => {
                FileStream localFileStream = (FileStream)result.AsyncState;
                bool written = true;
                try { localFileStream.EndWrite(result); } catch (Exception e) { Debug.LogError(e); written = false; } finally { localFileStream.Close(); }
                onWriteComplete(written);
            }, fs);

            // The index entry is recorded and saved right away, without waiting for the
            // asynchronous write callback.
            CacheDictionary.Instance().SetCacheIndex(dataIndex, path, start);
            CacheDictionary.Instance().Save();
        }
        #endregion 

        #region 辅助
        /// <summary>
        /// Joins args with no separator, then strips spaces and newlines, so ("tree", "1", "23")
        /// and ("tree", "12", "3") both give "tree123".
        /// </summary>
        string DataIndex(params string[] args)
        {
            string index = string.Empty;
            foreach (var str in args)
            {
                index += str;
            }
            return index.Replace(SPLIT, string.Empty).Replace(NEW_LINE, string.Empty);
        }

        /// <summary>
        /// Pair of a data-file path and the byte offset of a record's length prefix; neither value
        /// can change after construction.
        /// </summary>
        class CacheLocation
        {
            string path;
            int offset;
            public CacheLocation(string path, int offset)
            {
                this.path = path;
                this.offset = offset;
            }
            public string Path { get { return path; } }
            public int Offset { get { return offset; } }
        }

        /// <summary>
        /// In-memory index from key to CacheLocation, loaded from the CacheDic file on first use
        /// and written back by Save.
        /// </summary>
        class CacheDictionary
        {
            Dictionary<string, CacheLocation> cacheDic = new Dictionary<string, CacheLocation>();

            string path = Application.persistentDataPath + "/CacheDic";
            bool needSave = false;
            static CacheDictionary _instance;

            CacheDictionary()
            {
                ReadFromDisk();
            }
            public static CacheDictionary Instance()
            {
                if (_instance == null)
                {
                    _instance = new CacheDictionary();
                }
                return _instance;
            }

            /// <summary>
            /// The finalizer writes the index once more when the singleton is collected.
            /// </summary>
            ~CacheDictionary()
            {
                Save();
            }

            /// <summary>
            /// An existing key is replaced, so the newest save for a key wins, although its old
            /// record stays in the file.
            /// </summary>
            public void SetCacheIndex(string dataIndex, string path, int offset)
            {
                CacheLocation location = new CacheLocation(path, offset);
                if (cacheDic.ContainsKey(dataIndex))
                {
                    cacheDic.Remove(dataIndex);
                }
                cacheDic.Add(dataIndex, location);
                needSave = true;
            }

            public CacheLocation GetCacheLocation(string dataIndex)
            {
                if (!cacheDic.ContainsKey(dataIndex))
                    return null;
                return cacheDic[dataIndex];
            }

            public bool HasKey(string dataIndex)
            {
                return cacheDic.ContainsKey(dataIndex);
            }

            /// <summary>
            /// Matching keys are collected first and removed afterwards, because a Dictionary
            /// cannot be changed while it is being enumerated.
            /// </summary>
            public void DeleteIndicesToFile(string filePath)
            {
                List<string> removeIndex = new List<string>();
                foreach (var entry in cacheDic)
                {
                    if (entry.Value.Path == filePath)
                    {
                        removeIndex.Add(entry.Key);
                    }
                }
                foreach (var key in removeIndex)
                {
                    cacheDic.Remove(key);
                }
            }

            public void Save()
            {
                FileStream fs = null;
                try
                {
                    // Truncate needs the file to exist already; ReadFromDisk creates it when the
                    // dictionary is built. Each save rewrites the whole index.
                    fs = new FileStream(path, FileMode.Truncate);
                    string result = string.Empty;
                    foreach (var kv in cacheDic)
                    {
                        // Each entry becomes "key path offset"; a path that contains a space
                        // splits into more than three fields and is skipped on reload.
                        result += kv.Key + SPLIT + kv.Value.Path + SPLIT + kv.Value.Offset;
                        result += NEW_LINE;
                    }
                    result.Remove(result.Length - NEW_LINE.Length);
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(result);
                    fs.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                finally
                {
                    if (fs != null)fs.Close();
                }
            }

            void ReadFromDisk()
            {
                cacheDic.Clear();
                try
                {
                    // Opening with OpenOrCreate and closing at once makes sure the index file
                    // exists before it is read and before Save truncates it.
                    FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
                    fs.Close();
                    string result = File.ReadAllText(path, System.Text.Encoding.UTF8);
                    string[] lines = result.Split(NEW_LINE.ToCharArray());
                    foreach (var line in lines)
                    {
                        string[] fields = line.Split(SPLIT.ToCharArray());
                        // Lines without exactly three fields, such as the empty piece after the
                        // last newline, are ignored. A non-numeric offset throws and is logged,
                        // which keeps only the entries read before it.
                        if (fields.Length == 3)
                        {
                            cacheDic.Add(fields[0], new CacheLocation(fields[1], Int32.Parse(fields[2])));
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        #endregion
    }
}
