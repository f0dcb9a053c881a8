/*
 * Provides MD5 hashing, a millisecond timestamp and request signing. sign sorts the entries by
 * key, joins them as key=value pairs, appends the api key and hashes the result with MD5Encrypt.
 * UCSDK and AccountManager call these helpers.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Utils
{
    public Utils()
    {

    }

    public static string MD5Encrypt(string str)
    {
        using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
        {
            byte[] buffer = provider.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each of the 16 digest bytes becomes two lowercase hex digits, 32 characters in
                // all.
                builder.Append(buffer[i].ToString("x2"));
            }
            return builder.ToString().ToLower();
        }
    }

    /// <summary>    
    /// DateTime转换为Unix时间戳格式  
    /// </summary>    
    /// <param name="time">DateTime</param>    
    /// <returns>long</returns>    
    //将c#DateTime时间格式转换为Unix时间戳格式
    public static long ConvertDateTimeInt(System.DateTime time)
    {
        // The epoch is taken in local time to line up with a local input such as DateTime.Now. A
        // tick is 100 ns, so dividing the tick difference by 10000 gives milliseconds, a 13-digit
        // count for current times.
        System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
        return (time.Ticks - startTime.Ticks) / 10000;//除10000调整为13位
    }

    public static string sign(Dictionary<string, object> reqMap, string apiKey)
    {
        Dictionary<string, object> sortMap = reqMap.OrderBy(p => p.Key).ToDictionary(o => o.Key, o => o.Value);
        StringBuilder signSrc = new StringBuilder();
        foreach (KeyValuePair<String, System.Object> kv in sortMap)
        {
            // The sign and signType entries never enter the hashed string, and null values are
            // dropped; for example, {b=2, a=1, signType=MD5} with key K hashes "a=1b=2K".
            if ("sign".Equals(kv.Key) || "signType".Equals(kv.Key))
            {
                continue;
            }
            if (kv.Value != null)
            {
                signSrc.Append(kv.Key).Append("=").Append(kv.Value);
            }
        }
        signSrc.Append(apiKey);
        // Strips every '&', including any that appear inside values or the key.
        string srcString = signSrc.ToString().Replace("&", string.Empty).ToString();
        string signMd5 = MD5Encrypt(srcString).ToLower();
        Debug.Log("signMd5 > " + signMd5);
        return signMd5;
    }
}
