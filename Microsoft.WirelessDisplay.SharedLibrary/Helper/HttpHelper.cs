/*
 * Sends HTTP and HTTPS requests to a device or URL: GETs that return text or bytes, HEAD pings,
 * and multipart uploads. Requests go through HttpClient instances cached in a shared dictionary
 * keyed by scheme and timeout, which PreparedClient looks up or creates while holding a one-slot
 * semaphore. HTTPS clients and Ping accept a server certificate only when its hash matches the
 * string last stored by SetCertVerify. Initialize empties the cache so later calls build fresh
 * clients. GET failures are wrapped in DeviceCommunicationException, while the upload methods
 * report any failure by returning null.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    /// <summary>
    /// Http Related Helper
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Http Mode
        /// </summary>
        public enum HttpMode { Http, Https };
        /// <summary>
        /// Expected certificate hash as a hex string, shared by every HTTPS client and by Ping;
        /// compared case-insensitively in ValidateServerCertficate.
        /// </summary>
        private static string certVerify;
        /// <summary>
        /// Cached clients keyed by "scheme:timeout", e.g. isHttps true with timeout 5000 gives
        /// "True:5000", and a null timeout gives "True:". Callers with the same key share one
        /// client.
        /// </summary>
        private static Dictionary<string, HttpClient> httpClients = new Dictionary<string, HttpClient>();

        /// <summary>
        /// Initialize Method
        /// </summary>
        public static void Initialize()
        {
            // After clearing, the next request for each scheme and timeout pair builds a new
            // client with a new handler.
            httpClients.Clear();
        }

        /// <summary>
        /// Set the SSL cert verify string
        /// </summary>
        /// <param name="cert">SSL cert verify string</param>
        public static void SetCertVerify(string cert)
        {
            // The validation callback reads this field when it runs, so a new value also applies
            // to clients that were cached before this call.
            certVerify = cert;
        }

        /// <summary>
        /// Send data async post to url
        /// </summary>
        /// <param name="urlPath">url</param>
        /// <param name="isNewHttpClient">Force create new Http client</param>
        /// <returns></returns>
        public static async Task<string> PostDataToUrl(string urlPath, int? timeOut,bool isNewHttpClient=false)
        {
            return await PostDataToDevice(urlPath, urlPath.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase), timeOut, isNewHttpClient);
        }

        /// <summary>
        /// Send data async post to device
        /// </summary>
        /// <param name="urlPath">url</param>
        /// <param name="isHttps">is using Https connection</param>
        /// <param name="timeOut">timeout</param>
        /// <param name="isNewHttpClient">is New HttpClient</param>
        /// <returns></returns>
        private static async Task<string> PostDataToDevice(string urlPath, bool isHttps, int? timeOut, bool isNewHttpClient)
        {
            // The client may be shared with other callers that use the same scheme and timeout.
            var httpClient = PreparedClient(isHttps, timeOut, isNewHttpClient);
            string result;
            try
            {
                // The request is a GET with no body. The status code is not checked, so an error
                // response's body is returned as text like any other.
                var request = new HttpRequestMessage
                {
                    RequestUri = new Uri(urlPath),
                    Method = HttpMethod.Get
                };
                request.Headers.Add("Connection", new string[] { "Keep-Alive" });
                var response = await httpClient.SendAsync(request);
                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed URI, a network error or a timeout, is wrapped.
                // The exception's constructor logs it with the URL as detail.
                throw new DeviceCommunicationException(DeviceCommunicationErrorType.HttpServerNotResponse, ex, "Url:" + urlPath);
            }
            return result;
        }

        /// <summary>
        /// Ping url
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="isHttps">is https connection</param>
        public static bool Ping(string url, bool isHttps)
        {
            // Uses HttpWebRequest on its own, independent of the cached HttpClients. The result is
            // true only when GetResponse returns; an exception of any kind gives false.
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.ProtocolVersion = HttpVersion.Version10;

                if (isHttps)
                {
                    // This sets the process-wide TLS protocol for ServicePointManager, not just
                    // for this request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    request.ServerCertificateValidationCallback = ValidateServerCertficate;
                }

                request.Proxy = null;
                // Timeout in milliseconds: with no answer within 3 seconds, GetResponse throws and
                // the method returns false.
                request.Timeout = 3000;
                // Redirects are not followed.
                request.AllowAutoRedirect = false;
                request.Method = "HEAD";
                // The response is disposed at once; only the fact that one arrived matters.
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false, never rethrown.
                ModernLogging.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Create the Http client, one for each scheme and timeout
        /// </summary>
        /// <param name="isHttps">is use SSL</param>
        /// <param name="timeout">time out</param>
        /// <param name="newHttpClient">force create new Http client</param>
        /// <returns>Http client</returns>
        private static HttpClient PreparedClient(bool isHttps, int? timeout, bool newHttpClient)
        {
            // The semaphore allows one caller at a time, so two callers with the same key can't
            // both create and store a client. Wait blocks the calling thread.
            semaphoreSlim.Wait();
            var clientKey = isHttps + ":" + timeout;
            // When newHttpClient is true, the cached entry is replaced, so later callers with that
            // key also get the new client.
            if (!httpClients.TryGetValue(clientKey, out var httpClient) || newHttpClient)
            {
                var httpClientHandler = new HttpClientHandler();
                httpClientHandler.UseProxy = false;

                if (isHttps)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                    // For HTTPS, acceptance of the server certificate is decided by
                    // ValidateServerCertficate's hash comparison.
                    httpClientHandler.ServerCertificateCustomValidationCallback =
                        (httpRequestMessage, cert, chain, sslPolicyErrors) => { return ValidateServerCertficate(httpRequestMessage, cert, chain, sslPolicyErrors); };
                }

                httpClient = new HttpClient(httpClientHandler);

                //set time out
                if (timeout != null)
                {
                    // The timeout is in milliseconds; when it is null, HttpClient keeps its
                    // default timeout of 100 seconds.
                    httpClient.Timeout = TimeSpan.FromMilliseconds((double)timeout);
                }
                httpClients[clientKey] = httpClient;
            }
            semaphoreSlim.Release();
            return httpClient;
        }

        /// <summary>
        /// Server Certificate Validation Callback method
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="cert">cert</param>
        /// <param name="chain">chain</param>
        /// <param name="sslPolicyErrors">sslPolicyErrors</param>
        /// <returns>whether is validated </returns>
        private static bool ValidateServerCertficate(
            object sender,
            X509Certificate cert,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // A missing certificate is rejected without touching the telemetry record.
            if (cert == null)
            {
                return false;
            }
            var certRawData = cert.GetCertHash();
            // BitConverter gives bytes such as {0xAB, 0x01} as "AB-01". Removing the dashes gives
            // "AB01", which is compared with certVerify ignoring case.
            bool isSucc = certVerify.Equals(BitConverter.ToString(certRawData, 0).Replace("-", string.Empty), StringComparison.CurrentCultureIgnoreCase);
            if (!isSucc)
            {
                // A mismatch is recorded as an SSL error for device detection, and the certificate
                // is still rejected.
                TelemetryDataManager.SetRecordData("DetectDeviceErrorCode", TelemetryInfo.DetectDeviceError.SslError);
            }
            return isSucc;

        }

        /// <summary>
        /// Post file to url
        /// </summary>
        /// <param name="url">url to post to</param>
        /// <param name="file">file content</param>
        /// <param name="fileName">file name</param>
        /// <param name="isHttps">use https or not</param>
        /// <param name="timeOut">timeout</param>
        /// <returns>http response</returns>
        public static async Task<string> PostFileToUrl(string url, byte[] file, string fileName, bool isHttps, int? timeOut)
        {
            // Never forces a new client, so the cached client for this scheme and timeout is
            // reused.
            var httpClient = PreparedClient(isHttps, timeOut, false);
            var httpContent = new ByteArrayContent(file);
            httpContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            // The part name and file name are sent with explicit quotes.
            httpContent.Headers.ContentDisposition.Name = "\"NewImage\"";
            httpContent.Headers.ContentDisposition.FileName = "\"" + fileName + "\"";
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // A random GUID serves as the multipart boundary.
            var boundary = Guid.NewGuid().ToString();
            var form = new MultipartFormDataContent(boundary);
            form.Headers.Remove("Content-Type");
            // Content-Type is rebuilt by hand so that the boundary appears unquoted, instead of
            // the quoted form that MultipartFormDataContent writes.
            form.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            form.Add(httpContent);
            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(url, form);
            }
            catch (Exception ex)
            {
                // A network error or timeout returns null rather than throwing.
                return null;
            }

            try
            {
                // A non-success status also returns null, so a caller can't tell a failed status
                // from a lost connection.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                return null;
            }

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Post files to url
        /// </summary>
        /// <param name="url">url to post to</param>
        /// <param name="files">files content,with filename and content</param>
        /// <param name="isHttps">use https or not</param>
        /// <param name="timeout">timeout</param>
        /// <param name="isNewHttpClient">force create new HttpClient</param>
        /// <returns>http response</returns>
        public static async Task<string> PostFilesToUrl(string url, Dictionary<string, byte[]> files, bool isHttps, int? timeout, bool isNewHttpClient)
        {
            var httpClient = PreparedClient(isHttps, timeout, isNewHttpClient);
            var boundary = Guid.NewGuid().ToString();
            var form = new MultipartFormDataContent(boundary);
            form.Headers.Remove("Content-Type");
            form.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            // Only keys with a .sbin or .sign extension, matched case-insensitively, are sent; all
            // other entries are skipped. For example, "fw.SBIN" becomes a "NewImage" part,
            // "fw.sign" becomes a "signature" part, and "notes.txt" or a key without an extension
            // is dropped. The key itself is used as the file name.
            foreach (var key in files.Keys)
            {
                var fileExtension = System.IO.Path.GetExtension(key);
                if (fileExtension.Equals(".sbin", StringComparison.CurrentCultureIgnoreCase))
                {
                    var httpContentFile = new ByteArrayContent(files[key]);
                    httpContentFile.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                    httpContentFile.Headers.ContentDisposition.Name = "\"NewImage\"";
                    httpContentFile.Headers.ContentDisposition.FileName = "\"" + key + "\"";
                    httpContentFile.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    form.Add(httpContentFile);
                }
                else if (fileExtension.Equals(".sign", StringComparison.CurrentCultureIgnoreCase))
                {
                    var httpContentSign = new ByteArrayContent(files[key]);
                    httpContentSign.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                    httpContentSign.Headers.ContentDisposition.Name = "\"signature\"";
                    httpContentSign.Headers.ContentDisposition.FileName = "\"" + key + "\"";
                    httpContentSign.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    form.Add(httpContentSign);
                }
            }

            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(url, form);
            }
            catch (Exception ex)
            {
                return null;
            }
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                return null;
            }
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Sends every entry as a PNG part named by its key, so key "logo" gives name "logo" and
        /// file name "logo.png". Failures return null, as in PostFilesToUrl.
        /// </summary>
        public static async Task<string> PostImageFilesToUrl(string url, Dictionary<string, byte[]> files, bool isHttps, int? timeout, bool isNewHttpClient)
        {
            var httpClient = PreparedClient(isHttps, timeout, isNewHttpClient);
            var boundary = Guid.NewGuid().ToString();
            var form = new MultipartFormDataContent(boundary);
            form.Headers.Remove("Content-Type");
            form.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            foreach (var item in files)
            {
                var httpContentFile = new ByteArrayContent(item.Value);
                httpContentFile.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                httpContentFile.Headers.ContentDisposition.Name = "\"" + item.Key + "\"";
                httpContentFile.Headers.ContentDisposition.FileName = "\""+item.Key+".png\"";
                httpContentFile.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                // Each part also carries a "binary" Content-Encoding header.
                httpContentFile.Headers.ContentEncoding.Add("binary");
                form.Add(httpContentFile);
            }

            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(url, form);
            }
            catch (Exception ex)
            {
                return null;
            }
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                return null;
            }
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Get file from url
        /// </summary>
        /// <param name="urlPath">url path to get file from</param>
        /// <param name="isHttp">url protocol is http or not</param>
        /// <param name="timeout">request time out</param>
        /// <returns>file data</returns>
        public static async Task<byte[]> GetFileFromUrl(string urlPath, bool isHttp, int? timeout)
        {
            // isHttp is passed on as PreparedClient's isHttps, so true selects the HTTPS client
            // with the certificate check.
            var httpClient = PreparedClient(isHttp, timeout, false);
            byte[] result;
            try
            {
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(urlPath),
                    Method = HttpMethod.Get
                };
                request.Headers.Add("Connection", new string[] { "Keep-Alive" });
                var response = await httpClient.SendAsync(request);
                // The whole body is buffered into an array, and the status code is not checked.
                result = GetBytesAsync(await response.Content.ReadAsStreamAsync());
            }
            catch (Exception ex)
            {
                throw new DeviceCommunicationException(DeviceCommunicationErrorType.HttpServerNotResponse, ex, "Url:" + urlPath);
            }
            return result;
        }

        /// <summary>
        /// Get Bytes from stream
        /// </summary>
        /// <param name="input">input stream</param>
        /// <returns>output bytes array</returns>
        public static byte[] GetBytesAsync(System.IO.Stream input)
        {
            // Copies synchronously from the stream's current position to its end. The input stream
            // is left open for the caller.
            using (var memoryStream = new System.IO.MemoryStream())
            {
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// An initial count of 1 makes PreparedClient's lookup-and-create run one caller at a time.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);
    }
}
