/*
 * Holds the static smart-campus settings that App fills from configuration. When IsSmartCampus is
 * true, it adds four TY- headers to outgoing requests. The signature is an HMAC-SHA256, keyed with
 * the Base64-decoded AppSecret, over AppKey, the upper-cased method, CallStage and a millisecond
 * timestamp joined by "&". It is sent Base64-encoded.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace Get64Browser
{
    /// <summary>
    /// 智慧校园api接口工具类.
    /// </summary>
    public class SmartCampusAPIHelper
    {
        /// <summary>
        /// Off by default, so requests stay unsigned unless configuration enables this mode.
        /// </summary>
        public static bool IsSmartCampus = false;
        /// <summary>
        /// appkey
        /// </summary>
        public static string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// 环境执行阶段,正式环境传入1
        /// </summary>
        public static string CallStage = "1";

        /// <summary>
        /// appSecret
        /// </summary>
        public static string AppSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// 发送http请求时添加请求头.
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <param name="httpMethod">请求方式</param>
        public static void SetHeaders(HttpWebRequest request, string httpMethod)
        {
            if (IsSmartCampus)
            {
                // The same timestamp goes into both the signature and the TY-Timestamp header, so
                // the receiver can recompute the signature.
                string timestamp = ToJavaTimestamp();
                string signature = GetSignature(httpMethod, timestamp);
                request.Headers.Add("TY-Stage", CallStage);
                request.Headers.Add("TY-AppKey", AppKey);
                request.Headers.Add("TY-Timestamp", timestamp);
                request.Headers.Add("TY-Signature", signature);
            }
        }

        /// <summary>
        /// 转换成java时间戳.
        /// </summary>
        /// <returns></returns>
        public static string ToJavaTimestamp()
        {
            // Local now minus the Unix epoch converted to local time gives milliseconds since the
            // epoch. One tick is 100 ns, so 10,000 ticks make one millisecond.
            var startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            var javaTimestamp = (DateTime.Now.Ticks - startTime.Ticks) / 10000;
            return javaTimestamp.ToString();
        }

        /// <summary>
        /// 生成签名.
        /// </summary>
        /// <param name="httpMethod">http请求方式</param>
        /// <param name="timestamp">时间戳.</param>
        /// <returns></returns>
        public static string GetSignature(string httpMethod, string timestamp)
        {
            // For example, key K, method "post", stage "1" and timestamp 1700000000000 give
            // "K&POST&1&1700000000000".
            string plainTxt = AppKey + "&" + httpMethod.ToUpper() + "&" + CallStage + "&" + timestamp;
            return HmacSHA256Encrypt(AppSecret, plainTxt);
        }

        /// <summary>
        /// SHA256 安全加密算法.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string HmacSHA256Encrypt(string key, string content)
        {
            key = key ?? "";
            var encoding = new UTF8Encoding();

            // The secret must be valid Base64. Otherwise FormatException is thrown, and SetHeaders
            // does not catch it, so HttpPost fails.
            byte[] keyBytes = Convert.FromBase64String(key);
            byte[] contentBytes = encoding.GetBytes(content);

            using (var hmacsha256 = new HMACSHA256(keyBytes))
            {
                var result = hmacsha256.ComputeHash(contentBytes);
                return Convert.ToBase64String(result);
            }
        }
    }
}
