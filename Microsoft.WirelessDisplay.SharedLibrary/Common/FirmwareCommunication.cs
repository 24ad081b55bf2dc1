/*
 * Turns a list of key/value pairs into a URL query string, sends it through HttpHelper as a plain
 * POST, a file upload or a file download, and returns the response. Each public method checks its
 * arguments, appends the pairs with AddParamToUrl, and for uploads and downloads chooses HTTPS
 * from the final URL's prefix. When ModernLogging is enabled it then logs the device type, the URL
 * after HideSecrets, the response and the elapsed milliseconds. The single shared instance holds
 * no fields, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;

namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class FirmwareCommunication
    {
        /// <summary>
        /// The only instance: the private constructor stops other code from creating more.
        /// </summary>
        public static FirmwareCommunication Instance { get; } = new FirmwareCommunication();

        private FirmwareCommunication()
        {
        }

        /// <summary>
        /// Every pair goes into the query string rather than a request body. An empty list is
        /// rejected with ArgumentNullException just like a null one.
        /// </summary>
        public async Task<string> Post(string url, List<KeyValuePair<string, string>> postData, int? timeOut = null, bool isNewHttpClient = false)
        {
            DateTime? start = null;
            if (ModernLogging.EnableLog)
            {
                // The start time is taken only when logging is on, so timing costs nothing
                // otherwise; the later HasValue check skips the log if logging was switched on
                // during the await.
                start = DateTime.Now;
            }
            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            if (postData == null || postData.Count == 0)
            {
                throw new ArgumentNullException("postData");
            }

            url = AddParamToUrl(url, postData);
            var response = await HttpHelper.PostDataToUrl(url, timeOut, isNewHttpClient);
            if (ModernLogging.EnableLog && start.HasValue)
            {
                ModernLogging.Info("Device:", ConfigurationInfoBase.CurrentDevice?.DeviceType ?? "", " Post url:", HideSecrets(url),
                    " Response:", response, " Cost time millisecond:", (DateTime.Now - start.Value).TotalMilliseconds.ToString(CultureInfo.CurrentCulture));
            }

            return response;
        }

        public async Task<string> PostFiles(string url, List<KeyValuePair<string, string>> postData, Dictionary<string, byte[]> files, int? timeout = null, bool isImage = false)
        {
            DateTime? start = null;
            if (ModernLogging.EnableLog)
            {
                start = DateTime.Now;
            }

            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            if (postData == null || postData.Count == 0)
            {
                throw new ArgumentNullException("postData");
            }

            url = AddParamToUrl(url, postData);
            var isHttps = url.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase);
            var response = String.Empty;

            // isImage only picks which HttpHelper upload method sends the files; the URL and query
            // string are built the same way for both.
            if (isImage)
            {
                response = await HttpHelper.PostImageFilesToUrl(url, files, isHttps, timeout, false);
            }
            else
            {
                response = await HttpHelper.PostFilesToUrl(url, files, isHttps, timeout, false);
            }

            if (ModernLogging.EnableLog && start.HasValue)
            {
                ModernLogging.Info("Device:", ConfigurationInfoBase.CurrentDevice?.DeviceType ?? "", " Post url:", HideSecrets(url),
                    " Response:", response, " Cost time millisecond:", (DateTime.Now - start.Value).TotalMilliseconds.ToString(CultureInfo.CurrentCulture));
            }

            return response;
        }

        public async Task<byte[]> GetFile(string url, List<KeyValuePair<string, string>> data, int? timeout)
        {
            DateTime? start = null;
            if (ModernLogging.EnableLog)
            {
                start = DateTime.Now;
            }
            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            if (data == null || data.Count == 0)
            {
                throw new ArgumentNullException("data");
            }

            url = AddParamToUrl(url, data);
            var isHttps = url.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase);
            // The result is raw bytes from the URL; like the other methods, the call is logged
            // under the "Post url:" label.
            var response = await HttpHelper.GetFileFromUrl(url, isHttps, timeout);
            if (ModernLogging.EnableLog && start.HasValue)
            {
                ModernLogging.Info("Device:", ConfigurationInfoBase.CurrentDevice?.DeviceType ?? "", " Post url:", HideSecrets(url),
                    " Response:", response, " Cost time millisecond:", (DateTime.Now - start.Value).TotalMilliseconds.ToString(CultureInfo.CurrentCulture));
            }

            return response;
        }

        public async Task<string> Post(string url, string fileName, byte[] fileContent, List<KeyValuePair<string, string>> postData, int? timeout = null)
        {
            if (String.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }

            // A null or zero-length file is rejected before timing starts, so argument errors are
            // never logged as calls.
            if (fileContent == null || fileContent.Length == 0)
            {
                throw new ArgumentNullException("fileContent");
            }

            if (postData == null || postData.Count == 0)
            {
                throw new ArgumentNullException("postData");
            }

            DateTime? start = null;
            if (ModernLogging.EnableLog)
            {
                start = DateTime.Now;
            }
            url = AddParamToUrl(url, postData);
            var isHttps = url.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase);
            var response = await HttpHelper.PostFileToUrl(url, fileContent, fileName, isHttps, timeout);
            if (ModernLogging.EnableLog && start.HasValue)
            {
                ModernLogging.Info("Device:", ConfigurationInfoBase.CurrentDevice?.DeviceType ?? "", " Post url:", HideSecrets(url),
                    " Response:", response, " Cost time millisecond:", (DateTime.Now - start.Value).TotalMilliseconds.ToString(CultureInfo.CurrentCulture));
            }

            return response;
        }

        private static string AddParamToUrl(string url, List<KeyValuePair<string, string>> postData)
        {
            if (postData != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < postData.Count; i++)
                {
                    var item = postData.ElementAt(i);
                    sb.Append((i > 0 ? "&" : "?") + item.Key + "=" + WebUtility.UrlEncode(item.Value));
                }

                url += sb.ToString();
            }

            return url;
        }

        /// <summary>
        /// The url as it may be logged: the values of the password fields (AuthorizedPassword,
        /// OldPassword, NewPassword, WiFiPwd) are masked.
        /// </summary>
        private static string HideSecrets(string url)
        {
            // The pattern masks any parameter whose name ends in Password or Pwd, in any case, not
            // only the four listed above. The value is replaced up to the next "&":
            // "?u=a&NewPassword=x1&k=2" becomes "?u=a&NewPassword=***&k=2". Because AddParamToUrl
            // has already encoded the values, a "&" inside a value cannot end the mask early.
            return Regex.Replace(url, "([?&][^=&]*(Password|Pwd)=)[^&]*", "$1***", RegexOptions.IgnoreCase);
        }
    }
}
