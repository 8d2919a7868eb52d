/*
 * Turns HttpRequestUtil's signed requests into calls that return response bodies as strings. It
 * also fetches route data whose payload is AES-GCM text, decrypted with AesDecryptor. Post, Get,
 * GetNewClient and GetWithWebRequest each retry a fixed number of times. They return the body on
 * success, and the raw body for some error statuses; otherwise they return a small JSON error
 * object with code 504. GetRouteDatas and GetDyRouteData build on Get: they parse the envelope,
 * decrypt and deserialize, and turn any failure into null. GetRouteDatas also sets
 * AppState.Shared.NotSupportRegion from the envelope code.
 */
using JalreRix.Data;
using JalreRix.Data.DTO;
using JalreRix.Components.Utils;
using JalreRix.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalreRix.Components
{
    /// <summary>
    /// HTTP 工具类（GET 请求）
    /// </summary>
    public class RemoteClient
    {
        /// <summary>
        /// Uses the singleton, so every RemoteClient shares one HttpClient, device ID and user
        /// token.
        /// </summary>
        private HttpRequestUtil httpRequester = HttpRequestUtil.Instance;

        #region public api

        /// <summary>
        /// 获取服务器路由数据
        /// </summary>
        /// <param name="retrys"></param>
        /// <param name="intervalDelay"></param>
        /// <returns></returns>
        public async Task<GetRouteDataResult?> GetRouteDatas(int retrys = 999, int intervalDelay = 5)
        {
            try
            {
                // Asks for page 1 with up to 999 items. It passes its own retry settings to Get,
                // so the defaults allow up to 999 attempts 5 s apart. Get returns error JSON
                // rather than an empty string when it gives up, so that JSON reaches the
                // deserializer with code 504.
                var resStr = await Get(APIConfig.routeListV2 + "?page_index=1&page_size=999", retrys, intervalDelay);
                if (string.IsNullOrEmpty(resStr))
                {
                    return null;
                }

                var routesDto = JsonSerializer.Deserialize<RoutesDataRawDto>(resStr);
                // Code 10002 marks the region as unsupported and ends with null, and 200 clears
                // the flag. Any other code leaves the flag as it was and still decrypts the list
                // if one is present.
                if (routesDto != null && routesDto.Code == 10002)
                {
                    AppState.Shared.NotSupportRegion = true;
                    return null;
                }

                if (routesDto != null && routesDto.Code == 200)
                {
                    AppState.Shared.NotSupportRegion = false;
                }

                try
                {
                    if (routesDto != null && routesDto.Data?.List != null)
                    {
                        // Data.List is Base64 AES-GCM text whose plaintext is a JSON array of
                        // routes. RandomIntervals is passed through untouched.
                        var routesJson = DecryptServer(routesDto!.Data!.List!);
                        var datas = JsonSerializer.Deserialize<List<RouteDataDto>>(routesJson);
                        if (datas == null)
                        {
                            return null;
                        }

                        return new GetRouteDataResult(datas, routesDto.Data.RandomIntervals);
                    }
                }
                catch (Exception)
                {
                    // Decryption failures (bad Base64, a tag mismatch) and JSON errors all become
                    // null here.
                    return null;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 服务器解密
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public string DecryptServer(string jsonStr)
        {
            string key = "YOUR_ROUTE_AES_KEY";
            // The string key goes through AesDecryptor's UTF-8 encoding and fit-to-32-bytes step
            // before use.
            return AesDecryptor.Decrypt(jsonStr, key);
        }


        /// <summary>
        /// 获取动态路由
        /// </summary>
        /// <param name="countryCode"></param>
        /// <param name="retrys"></param>
        /// <param name="intervalDelay"></param>
        /// <returns></returns>
        public async Task<DynamicConnectInfoDatum?> GetDyRouteData(string countryCode, int retrys = 3, int intervalDelay = 5)
        {
            try
            {
                var resStr = await Get(
                    APIConfig.dynamicConnInfo + $"?country_code={countryCode}");

                if (string.IsNullOrEmpty(resStr))
                {
                    return null;
                }

                // Unlike GetRouteDatas, the envelope code is not checked. Only Data.Detail is
                // used: it is decrypted the same way and read as one DynamicConnectInfoDatum.
                var dto = JsonSerializer.Deserialize<DynamicConnectInfoDto>(resStr);
                try
                {
                    if (dto != null && dto.Data?.Detail != null)
                    {
                        string key = "YOUR_ROUTE_AES_KEY";
                        return JsonSerializer.Deserialize<DynamicConnectInfoDatum>(AesDecryptor.Decrypt(dto.Data.Detail, key));
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<string> Post(string url, object obj, int retrys = 3, int intervalDelay = 7)
        {
            // Makes up to retrys attempts. A null response means PostAsyncDefaultHeader swallowed
            // an error; it is retried at once, because continue skips the delay. Non-2xx statuses
            // make EnsureSuccessStatusCode throw into the catch.
            TimeSpan delay = TimeSpan.FromSeconds(intervalDelay);
            int attempt = 0;
            HttpResponseMessage response = null;
            while (attempt < retrys)
            {
                attempt++;
                try
                {
                    response = await httpRequester.PostAsyncDefaultHeader(url, obj);
                    if (response == null)
                    {
                        continue;
                    }

                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    if (attempt > retrys)
                    {
                        break;
                    }

                    // For the statuses HandleErrorResponse lists, the error body becomes the
                    // result so the caller can parse the server's JSON error. Any other failure
                    // waits delay before the next attempt.
                    string errorStr = HandleErrorResponse(response);
                    if (errorStr != string.Empty)
                    {
                        return errorStr;
                    }

                    await Task.Delay(delay);
                    continue;
                }
            }
            // With the defaults, three 500 responses cause three 7-second waits, including one
            // after the last attempt, before this fallback returns.
            return RequestErrorJson((int)HttpStatusCode.GatewayTimeout);
        }




        /// <summary>
        /// Get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<string> Get(string url, int retrys = 3, int intervalDelay = 7)
        {
            // Same flow as Post. Here, though, GetAsyncDefaultHeader lets exceptions through, so
            // timeouts and network errors reach the catch and are retried after the delay.
            TimeSpan delay = TimeSpan.FromSeconds(intervalDelay);
            int attempt = 0;
            HttpResponseMessage response = null;
            while (attempt < retrys)
            {
                attempt++;
                try
                {
                    response = await httpRequester.GetAsyncDefaultHeader(url);
                    if (response == null)
                    {
                        continue;
                    }

                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    if (attempt > retrys)
                    {
                        break;
                    }

                    string errorStr = HandleErrorResponse(response);
                    if (errorStr != string.Empty)
                    {
                        return errorStr;
                    }

                    await Task.Delay(delay);
                    continue;
                }
            }
            return RequestErrorJson((int)HttpStatusCode.GatewayTimeout);
        }

        /// <summary>
        /// Get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<string> GetNewClient(string url, int retrys = 5, float intervalDelay = 1f)
        {
            // Creates a client per call with an 8-second timeout and disposes it when the method
            // returns. intervalDelay is in fractional seconds. The delay runs after each failed
            // attempt outside the catch, while a null response skips it via continue.
            TimeSpan delay = TimeSpan.FromSeconds(intervalDelay);
            int attempt = 0;
            HttpResponseMessage response = null;
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(8);

                while (attempt < retrys)
                {
                    attempt++;
                    try
                    {
                        response = await httpRequester.GetAsyncDefaultHeader(httpClient, url);
                        if (response == null)
                        {
                            continue;
                        }

                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                        if (attempt > retrys)
                        {
                            break;
                        }

                        string errorStr = HandleErrorResponse(response);
                        if (errorStr != string.Empty)
                        {
                            return errorStr;
                        }
                    }

                    await Task.Delay(delay);
                }
            }

            return RequestErrorJson((int)HttpStatusCode.GatewayTimeout);
        }

        /// <summary>
        /// HttpWebRequest throws WebException for error statuses, so those failures reach the catch
        /// with response still null and are retried.
        /// </summary>
        public async Task<string> GetWithWebRequest(string url, int retrys = 3, int intervalDelay = 5)
        {
            TimeSpan delay = TimeSpan.FromSeconds(intervalDelay);
            int attempt = 0;
            HttpWebResponse response = null;
            while (attempt < retrys)
            {
                attempt++;
                try
                {
                    response = await httpRequester.GetAsyncDefaultHeaderUsingWebRequest(url);
                    if (response == null)
                    {
                        continue;
                    }

                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception($"Unexpected status code: {response.StatusCode}");
                    }

                    // 读取响应内容
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        return await streamReader.ReadToEndAsync();
                    }
                }
                catch (Exception)
                {
                    // Unlike the other loops, this uses >=, so the last failure breaks out without
                    // a final wait.
                    if (attempt >= retrys)
                    {
                        break;
                    }

                    // The body is read only when a response arrived with a status other than 200,
                    // such as another 2xx code. A non-empty body is returned instead of retrying.
                    string errorStr = response == null || response.StatusCode == HttpStatusCode.OK
                        ? null
                        : new StreamReader(response.GetResponseStream()).ReadToEnd();
                    if (!string.IsNullOrEmpty(errorStr))
                    {
                        return errorStr;
                    }
                }

                await Task.Delay(delay);
            }

            return RequestErrorJson((int)HttpStatusCode.GatewayTimeout);
        }

        #endregion

        #region private

        /// <summary>
        /// 异常响应原文
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private string HandleErrorResponse(HttpResponseMessage response)
        {
            // Passes the body through only for the listed status numbers. No response or any other
            // status gives the empty string, which the callers take as a signal to retry. .Result
            // waits synchronously for the body.
            if (response == null)
            {
                return string.Empty;
            }

            switch ((int)response.StatusCode)
            {
                case 400:
                case 401:
                case 404:
                case 1000:
                case 1002:
                case 1003:
                case 1004:
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 请求错误
        /// </summary>
        /// <param name="httpStatusCode"></param>
        /// <returns></returns>
        private string RequestErrorJson(int httpStatusCode)
        {
            // Builds the fallback body in a code/msg shape; for example, 504 gives {"code": 504,
            // "msg": ""}.
            return $"{{\"code\": {httpStatusCode}, \"msg\": \"\"}}";
        }

        /// <summary>
        /// 输出响应体结果
        /// </summary>
        /// <param name="jsonStr"></param>
        public void PrintResponseDataJson(string jsonStr, string tag = "")
        {
            // Writes through System.Diagnostics.Trace, so the output goes to whichever trace
            // listeners are configured.
            Trace.WriteLine("tag: " + tag + " " + jsonStr);
        }
        #endregion
    }
}
