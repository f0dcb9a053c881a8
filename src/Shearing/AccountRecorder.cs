/*
 * Keeps one AccountInfo on disk. Writing turns it into JSON, encrypts it with NetCryptoHelper's
 * DES routines and writes it to a fixed file under the persistent data path; reading reverses
 * those steps. Reads and writes use FileStream's Begin/End pattern, and the stream is passed as
 * the async state so the callback can finish and dispose it. A read reports only through its
 * callback, which gets null whenever there is nothing usable. Clear empties the file instead of
 * deleting it, and a later read turns that into null.
 */
using System;
using UnityEngine;
using Mapbox.Json;
using System.IO;
using System.Text;

namespace Shearing
{
    /// <summary>
    /// 用户账号信息记录器
    /// </summary>
    public static class AccountRecorder
    {
        const string ACCOUNT_INFORMATION_TXT = "/Accountinformation.txt";

        /// <summary>
        /// 写入账户信息
        /// </summary>
        public static void WriteAccountInfo(AccountInfo info)
        {
            string content = JsonConvert.SerializeObject(info);
            content = NetCryptoHelper.EncryptDes(content, NetCryptoHelper.Deskey, NetCryptoHelper.DesIv);
            // FileMode.Create truncates an existing file, so each write replaces the previous
            // account instead of appending to it.
            FileStream fileStream = new FileStream(Application.persistentDataPath + ACCOUNT_INFORMATION_TXT, FileMode.Create);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            fileStream.BeginWrite(bytes, 0, bytes.Length, asynResult => {
                FileStream localFileStream = (FileStream)asynResult.AsyncState;

                try {
                    localFileStream.EndWrite(asynResult);
                } catch (Exception e) { Debug.LogError(e); } finally { localFileStream.Dispose(); }
            }, fileStream);
        }

        /// <summary>
        /// 读取账户信息
        /// </summary>
        public static void ReadAccountInfo(Action<AccountInfo> onReadFinished)
        {
            FileStream fileStream = null;
            try
            {
                // FileMode.Open throws when the file has never been written; the callback then
                // gets null synchronously, before this method returns.
                fileStream = new FileStream(Application.persistentDataPath + ACCOUNT_INFORMATION_TXT, FileMode.Open);
            }
            catch(Exception e)
            {
                Debug.LogError(e);
                onReadFinished(null);
                return;
            }
            // The buffer is sized to the whole file so that one read takes all of it; after Clear
            // the length is zero and the content decodes to an empty string.
            byte[] resultByte = new byte[fileStream.Length];

            fileStream.BeginRead(resultByte, 0, (int)fileStream.Length, asynResult => {
                FileStream localFileStream = (FileStream)asynResult.AsyncState;

                try {
                    localFileStream.EndRead(asynResult);
                    string content = Encoding.UTF8.GetString(resultByte);
                    if(!string.IsNullOrEmpty(content))
                    {
                        content = NetCryptoHelper.DecryptDes(content, NetCryptoHelper.Deskey, NetCryptoHelper.DesIv);
                        AccountInfo info = JsonConvert.DeserializeObject<AccountInfo>(content);
                        onReadFinished(info);
                    }
                    else
                    {
                        onReadFinished(null);
                    }

                } catch (Exception e) {
                    // A decryption or JSON failure also ends up here, so callers see the same null
                    // as for a missing file.
                    Debug.LogError(e); onReadFinished(null);
                } finally {
                    localFileStream.Dispose();
                }
            }, fileStream);
        }

        /// <summary>
        /// 清除账户信息
        /// </summary>
        public static void Clear()
        {
            // Create on an existing file truncates it to zero bytes, and ReadAccountInfo then
            // reports null for the empty file.
            FileStream fileStream = new FileStream(Application.persistentDataPath + ACCOUNT_INFORMATION_TXT, FileMode.Create);
            fileStream.Dispose();
        }

    }
}
