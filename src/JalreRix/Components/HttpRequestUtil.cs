/*
 * Sends signed HTTP GET and POST requests. Every request carries the same set of "xj-" headers:
 * access key, device ID, a fresh nonce, a Unix timestamp, the app version, the user token when one
 * is set, an MD5 signature over those values plus a secret, and a platform marker.
 * GenDefaultHeader fills the header dictionary, GenerateSignature adds the signature, and
 * AddHeaders copies the result onto an HttpRequestMessage or HttpWebRequest. The retry wrappers
 * sit on top of the single-send methods. The device ID and user token are cached in fields and
 * mirrored to PersistentDataHelper.
 */
using JalreRix.Data;
using JalreRix.Components.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalreRix.Components
{
    /// <summary>
    /// 网络http请求器
    /// </summary>
    public partial class HttpRequestUtil : Singleton<HttpRequestUtil>
    {
        /// <summary>
        /// 应用版本
        /// </summary>
        private string appVersion = AppConfig.AppVersion;
        /// <summary>
        /// 设备唯一标识
        /// </summary>
        private string deviceId;

        /// <summary>
        /// 接口签名秘钥
        /// </summary>
        private string sk = "YOUR_SIGN_SECRET";

        /// <summary>
        /// 请求accessKey
        /// </summary>
        private string ak = "YOUR_ACCESS_KEY";
        /// <summary>
        /// 用户token
        /// </summary>
        private string userToken;

        #region 内部复用实例
        /// <summary>
        /// These instances are shared by every call. GenDefaultHeader and GenerateSignature clear
        /// and refill the StringBuilders and headerDic, so one request's headers must be copied
        /// onto it before another request is built.
        /// </summary>
        private HttpClient httpClient;
        private StringBuilder orgStr;
        private StringBuilder signature;
        private Dictionary<string, string> headerDic;
        private MD5 md5;
        #endregion

        /// <summary>
        /// md5 must exist before GenerateDeviceId runs, because that method hashes with it. An
        /// exception is shown in a message box and leaves the fields after the failing step unset.
        /// </summary>
        public HttpRequestUtil()
        {
            try
            {
                md5 = new MD5CryptoServiceProvider();
                httpClient = new HttpClient();
                deviceId = GenerateDeviceId();
                orgStr = new StringBuilder(256);
                signature = new StringBuilder(256);
                headerDic = new Dictionary<string, string>();
                userToken = PersistentDataHelper.UserToken;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 生成唯一设备标识
        /// </summary>
        /// <returns></returns>
        private string GenerateDeviceId()
        {
            // The ID comes from three sources in turn: the cached field, then the persisted ID,
            // and otherwise the MD5 of the string GetDiskSerialNumber returns. The hash is written
            // as 32 lowercase hex characters and persisted so later lookups find it.
            if (deviceId != null)
                return deviceId;

            string result = PersistentDataHelper.DeviceID;
            if (result != null)
            {
                deviceId = result;
                return deviceId;
            }

            StringBuilder sb = new StringBuilder();
            byte[] b = Encoding.UTF8.GetBytes(GetDiskSerialNumber());
            byte[] hash = md5.ComputeHash(b);

            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));

            deviceId = sb.ToString();
            PersistentDataHelper.DeviceID = deviceId;

            return deviceId;
        }

        /// <summary>
        /// 更新用户token
        /// </summary>
        /// <param name="token"></param>
        public void UpdateUserToken(string token)
        {
            // Updates both the field that GenDefaultHeader reads and the persisted value that the
            // constructor loads, so the next request carries the new token.
            userToken = token;
            PersistentDataHelper.UserToken = userToken;
        }

        /// <summary>
        /// 取消当前任务
        /// </summary>
        public void CancelPendingRequest() { httpClient.CancelPendingRequests(); }

        #region Post请求

        public string UserToken => userToken;

        /// <summary>
        /// 创建对应的json字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string CreateObjectJSON(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }

        /// <summary>
        /// 重试请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="obj"></param>
        /// <param name="maxRetryCount"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostAsyncWithRetry(string url, object obj = null, int maxRetryCount = 5, TimeSpan? delay = null)
        {
            // Makes up to maxRetryCount attempts, waiting delay (10 s by default) between them.
            // With the defaults, 5 attempts can wait 4 × 10 s = 40 s in total. If maxRetryCount is
            // 0 or less, no request is sent and a 504 response is returned.
            delay ??= TimeSpan.FromSeconds(10);

            int attempt = 0;
            while (attempt < maxRetryCount)
            {
                attempt++;
                try
                {
                    var response = await PostAsyncDefaultHeader(url, obj);
                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        if (attempt >= maxRetryCount)
                        {
                            // On the final attempt the failed response goes back to the caller so
                            // its status and body can be read. Only a null result is replaced with
                            // a 504.
                            return response ?? new HttpResponseMessage(HttpStatusCode.GatewayTimeout);
                        }

                        // A failed response that will be retried is disposed here, so its body
                        // cannot be read later.
                        response?.Dispose();
                        await Task.Delay(delay.Value);
                        continue;
                    }

                    return response;
                }
                catch (Exception)
                {
                    // An exception on the last attempt falls through to the 504 after the loop.
                    if (attempt >= maxRetryCount)
                    {
                        break;
                    }

                    await Task.Delay(delay.Value);
                    continue;
                }
            }

            return new HttpResponseMessage(HttpStatusCode.GatewayTimeout);
        }

        /// <summary>
        /// 重试请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="maxRetryCount"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetAsyncWithRetry(string url, int maxRetryCount = 5, TimeSpan? delay = null)
        {
            // Same loop as PostAsyncWithRetry. Here, though, GetAsyncDefaultHeader does not catch,
            // so network errors and cancellations land in the catch below and are retried.
            delay ??= TimeSpan.FromSeconds(10);

            int attempt = 0;
            while (attempt < maxRetryCount)
            {
                attempt++;
                try
                {
                    var response = await GetAsyncDefaultHeader(url);
                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        if (attempt >= maxRetryCount)
                        {
                            return response ?? new HttpResponseMessage(HttpStatusCode.GatewayTimeout);
                        }

                        response?.Dispose();
                        await Task.Delay(delay.Value);
                        continue;
                    }

                    return response;
                }
                catch (Exception)
                {
                    if (attempt >= maxRetryCount)
                    {
                        break;
                    }

                    await Task.Delay(delay.Value);
                    continue;
                }
            }

            return new HttpResponseMessage(HttpStatusCode.GatewayTimeout);
        }


        /// <summary>
        /// 安全方式发起网络请求 携带默认请求头
        /// </summary>
        /// <param name="url"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostAsyncDefaultHeader(string url, object obj = null, CancellationTokenSource cts = null)
        {
            // Any exception, including cancellation through cts, makes this return null, so
            // callers treat null as a send that failed before a response arrived.
            HttpResponseMessage response = null;
            try
            {
                StringContent stringContent = null;
                // With no obj, the POST is sent without a body.
                if (obj != null)
                    stringContent = new StringContent(CreateObjectJSON(obj), Encoding.UTF8, "application/json");
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                // Headers are regenerated for every request, so each send carries a new nonce,
                // timestamp and signature.
                AddHeaders(request, GenerateSignature(GenDefaultHeader()));
                if (obj != null)
                    request.Content = stringContent;
                if (cts != null)
                {
                    response = await httpClient.SendAsync(request, cts.Token);
                }
                else
                {
                    response = await httpClient.SendAsync(request);
                }
                return response;
            }
            catch (Exception)
            {
                if (response != null)
                {
                    return response;
                }

                return null;
            }
        }


        /// <summary>
        /// 安全方式发起网络Get请求 携带默认请求头
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetAsyncDefaultHeader(string url, CancellationTokenSource cts = null)
        {
            // Unlike the POST version, exceptions from SendAsync reach the caller, including
            // OperationCanceledException from cts. Only the token is used; the source is neither
            // cancelled nor disposed here.
            HttpResponseMessage response = null;
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            AddHeaders(request, GenerateSignature(GenDefaultHeader()));
            if (cts != null)
            {
                response = await httpClient.SendAsync(request, cts.Token);
            }
            else
            {
                response = await httpClient.SendAsync(request);
            }

            return response;
        }

        /// <summary>
        /// 安全方式发起网络Get请求 携带默认请求头
        /// </summary>
        /// <param name="client"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetAsyncDefaultHeader(HttpClient client, string url, CancellationTokenSource cts = null)
        {
            // Sends through the caller's client, so that client's settings apply instead of the
            // shared one's; GetNewClient, for example, sets an 8-second timeout. The finally
            // disposes the request whether SendAsync succeeds or throws.
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            try
            {
                AddHeaders(request, GenerateSignature(GenDefaultHeader()));
                if (cts != null)
                {
                    return await client.SendAsync(request, cts.Token);
                }
                else
                {
                    return await client.SendAsync(request);
                }
            }
            finally
            {
                request?.Dispose();
            }
        }


        /// <summary>
        /// 安全方式发起网络Get请求 携带默认请求头
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<HttpWebResponse> GetAsyncDefaultHeaderUsingWebRequest(string url, CancellationTokenSource cts = null)
        {
            // Without cts, FromAsync wraps the Begin/End pair into a task. With cts, the callback
            // completes tcs, and the wait ends on whichever comes first: the response or
            // cancellation of the token.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            AddHeaders(request, GenerateSignature(GenDefaultHeader()));

            if (cts != null)
            {
                var tcs = new TaskCompletionSource<HttpWebResponse>();
                request.BeginGetResponse(ar =>
                {
                    try
                    {
                        var response = (HttpWebResponse)request.EndGetResponse(ar);
                        tcs.SetResult(response);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }, null);

                var timeoutTask = Task.Delay(Timeout.Infinite, cts.Token);
                await Task.WhenAny(tcs.Task, timeoutTask);

                // This checks the token rather than which task finished. So it returns null
                // whenever the token was cancelled, even if the response had already arrived.
                if (cts.Token.IsCancellationRequested)
                    return null;

                // Here tcs has completed, so awaiting it returns the response or rethrows what
                // EndGetResponse threw, such as a WebException for an error status.
                return await tcs.Task;
            }
            else
            {
                return (HttpWebResponse)(await Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null));
            }
        }

        /// <summary>
        /// ResponseHeadersRead returns once the headers arrive and leaves the body unbuffered for
        /// the caller to stream. The caller owns the returned response.
        /// </summary>
        public async Task<HttpResponseMessage> GetStreamAsyncDefaultHeader(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            AddHeaders(request, GenerateSignature(GenDefaultHeader()));

            return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        }

        /// <summary>
        /// Unlike PostAsyncDefaultHeader, obj is always serialized, so null is sent as the JSON
        /// literal null.
        /// </summary>
        public async Task<HttpResponseMessage> PostStreamAsyncDefaultHeader(string url, object obj)
        {
            var stringContent = new StringContent(CreateObjectJSON(obj), Encoding.UTF8, "application/json");

            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            AddHeaders(request, GenerateSignature(GenDefaultHeader()));
            request.Content = stringContent;

            return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        }
        #endregion

        #region Head载荷 & 签名
        public Dictionary<string, string> GenDefaultHeader()
        {
            // Returns the shared headerDic after clearing and refilling it, so a dictionary
            // returned by an earlier call changes as well. The nonce is 32 hex digits from a GUID,
            // and the timestamp is whole Unix seconds. The token is added only when it is
            // non-empty.
            headerDic.Clear();
            headerDic.Add("ak", ak);
            headerDic.Add("device-id", deviceId);
            headerDic.Add("nonce", Guid.NewGuid().ToString("N"));
            headerDic.Add("timestamp", DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
            headerDic.Add("version", appVersion);

            if (UserToken != null && UserToken != string.Empty)
                headerDic.Add("token", UserToken);
            return headerDic;
        }


        /// <summary>
        /// Sorts the keys with the default string comparer and joins them as key=value pairs
        /// separated by "&amp;". It then appends secret=… with no "&amp;" before it, hashes the
        /// UTF-8 bytes with MD5, and adds the lowercase hex digest as "signature". Example: for
        /// keys ak, device-id, nonce, timestamp, token and version, the string reads
        /// ak=…&amp;device-id=…&amp;nonce=…&amp;timestamp=…&amp;token=…&amp;version=…secret=…. An
        /// empty dictionary would throw at list[-1].
        /// </summary>
        private Dictionary<string, string> GenerateSignature(Dictionary<string, string> dic)
        {
            orgStr.Clear();
            signature.Clear();

            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> kv in dic)
            {
                list.Add(kv.Key);
            }
            list.Sort();
            for (int i = 0; i < (list.Count - 1); i++)
            {
                orgStr.Append(string.Format("{0}={1}&", list[i], dic[list[i]]));
            }

            orgStr.Append(string.Format("{0}={1}", list[list.Count - 1], dic[list[list.Count - 1]]));
            orgStr.Append(string.Format("secret={0}", sk));

            byte[] b = Encoding.UTF8.GetBytes(orgStr.ToString());
            byte[] hash = md5.ComputeHash(b);

            for (int i = 0; i < hash.Length; i++)
                signature.Append(hash[i].ToString("x2"));
            // The signature is added after hashing, so it is not part of the signed string.
            // Running this twice on the same dictionary throws, because Add rejects a key that
            // already exists.
            dic.Add("signature", signature.ToString());
            return dic;
        }

        /// <summary>
        /// Builds the same sorted join, but appends token= with UserPrefer.token instead of the
        /// secret. The token is added to the dictionary only after the string is built, so a
        /// dictionary that already holds "token" makes this Add throw.
        /// </summary>
        private Dictionary<string, string> GenerateSignatureCheck(Dictionary<string, string> dic)
        {
            orgStr.Clear();
            signature.Clear();

            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> kv in dic)
            {
                list.Add(kv.Key);
            }
            list.Sort();
            for (int i = 0; i < (list.Count - 1); i++)
            {
                orgStr.Append(string.Format("{0}={1}&", list[i], dic[list[i]]));
            }

            orgStr.Append(string.Format("{0}={1}", list[list.Count - 1], dic[list[list.Count - 1]]));
            orgStr.Append("token=" + UserPrefer.token);
            dic.Add("token", UserPrefer.token);

            byte[] b = Encoding.UTF8.GetBytes(orgStr.ToString());
            byte[] hash = md5.ComputeHash(b);

            for (int i = 0; i < hash.Length; i++)
                signature.Append(hash[i].ToString("x2"));
            dic.Add("signature", signature.ToString());
            return dic;
        }

        /// <summary>
        /// Each key gets the "xj-" prefix, so "signature" is sent as "xj-signature". xj-platform is
        /// added last and is not part of the signed values.
        /// </summary>
        private void AddHeaders(HttpWebRequest request, Dictionary<string, string> dicHeaders)
        {
            foreach (KeyValuePair<string, string> headerInfo in dicHeaders)
            {
                request.Headers.Add("xj-" + headerInfo.Key, headerInfo.Value);
            }

            // 平台
            request.Headers.Add("xj-platform", "pc");
        }

        /// <summary>
        /// Same header layout as the HttpWebRequest overload. HttpRequestHeaders.Add throws if a
        /// name or value has an invalid format.
        /// </summary>
        private void AddHeaders(HttpRequestMessage request, Dictionary<string, string> dicHeaders)
        {
            foreach (KeyValuePair<string, string> headerInfo in dicHeaders)
            {
                request.Headers.Add("xj-" + headerInfo.Key, headerInfo.Value);
            }

            // 平台
            request.Headers.Add("xj-platform", "pc");
        }

        /// <summary>
        /// Has no attempt limit. It loops until a success status comes back, disposing failed
        /// responses, swallowing exceptions and waiting delay (10 s by default) between attempts.
        /// It returns only on success.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsyncWithRetry(string url, TimeSpan? delay = null)
        {
            delay ??= TimeSpan.FromSeconds(10);
            while (true)
            {
                try
                {
                    var response = await GetAsyncDefaultHeader(url);
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        return response;
                    }

                    response?.Dispose();
                }
                catch (Exception)
                {

                }

                await Task.Delay(delay.Value);
            }
        }
        #endregion
    }
}
