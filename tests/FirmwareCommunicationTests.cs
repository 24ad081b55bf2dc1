/*
 * Drives FirmwareCommunication.Instance against a one-shot HttpListener on loopback, checking the
 * query string, multipart body, log masking, timeouts and failure results of Post and PostFiles.
 * ServeOnce starts the listener before calling the sender, answers with a JSON echo of the Action
 * parameter, and returns the sender's result with the query and body the server saw. The class
 * shares the ModernLogging.EnableLog collection with SharedRulesTests, so xUnit runs the two one
 * after another and a test flipping the static logging switch never overlaps another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Xunit;

namespace Microsoft.WirelessDisplay.SharedLibrary.Tests
{
    /// <summary>
    /// The adapter transport that every adapter command rests on, against a listener on loopback.
    /// </summary>
    [Collection("ModernLogging.EnableLog")]
    public class FirmwareCommunicationTests
    {
        /// <summary>
        /// Port 0 lets the OS choose. Stopping the probe releases the port, so the caller gets a
        /// port that is free and unbound; the failure test relies on this to get a refused
        /// connection.
        /// </summary>
        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request with the text that reply makes of it, and hands the request's
        /// query and body to the test.
        /// </summary>
        private static async Task<(string Response, string Query, string Body)> ServeOnce(Func<string, Task<string>> send)
        {
            // The path is fixed; the listener below accepts any path under the port.
            int port = GetFreePort();
            string url = "http://127.0.0.1:" + port + "/cgi-bin/msupload.sh";
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end in a slash. Registering the root lets a request
                // for /cgi-bin/msupload.sh match.
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The send is started but not awaited here, because it can only finish after the
                // response below is written.
                var sending = send(url);
                // Both waits are capped at 30 seconds, so a sender that never connects fails with
                // TimeoutException instead of hanging the run.
                var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
                string body;
                // The body is read in full before answering, which the multipart test needs to
                // inspect the uploaded parts.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }

                string query = context.Request.Url.Query;
                // The answer echoes the request's Action: Action=GetVersion gives
                // {"ErrorCode":0,"Action":"GetVersion"}. Tests can then check that the sender
                // returns the response text unchanged.
                byte[] answer = Encoding.UTF8.GetBytes("{\"ErrorCode\":0,\"Action\":\"" + context.Request.QueryString["Action"] + "\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                // Closing sends the response and ends the exchange; without it the sender would
                // wait until its own timeout.
                context.Response.Close();
                return (await sending.WaitAsync(TimeSpan.FromSeconds(30)), query, body);
            }
        }

        [Fact]
        public async Task PostSendsTheParametersInTheQueryAndReturnsTheResponse()
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "GetVersion"),
                new KeyValuePair<string, string>("Name", "Meeting room 1"),
            };

            var result = await ServeOnce(url => FirmwareCommunication.Instance.Post(url, parameters));

            // Parameters travel in the query in list order, with the space in the name
            // form-encoded as +.
            Assert.Equal("?Action=GetVersion&Name=Meeting+room+1", result.Query);
            Assert.Equal("{\"ErrorCode\":0,\"Action\":\"GetVersion\"}", result.Response);
        }

        [Fact]
        public async Task PostSendsPasswordsToTheAdapterButLogsThemMasked()
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "ChangePassword"),
                new KeyValuePair<string, string>("OldPassword", "old-secret-1"),
                new KeyValuePair<string, string>("NewPassword", "new-secret-2"),
            };

            // The old switch value is saved so the finally block can restore it even if the
            // request throws.
            bool wasEnabled = ModernLogging.EnableLog;
            (string Response, string Query, string Body) result;
            using (var collector = new SharedRulesTests.CollectingListener())
            {
                // Borrows the SharedRulesTests listener to catch Informational events from
                // ModernLogging.Log while logging is on.
                collector.EnableEvents(ModernLogging.Log, EventLevel.Informational);
                try
                {
                    ModernLogging.EnableLog = true;
                    result = await ServeOnce(url => FirmwareCommunication.Instance.Post(url, parameters));
                }
                finally
                {
                    ModernLogging.EnableLog = wasEnabled;
                }

                // The adapter still receives the real passwords; only the logged text is masked.
                Assert.Equal("?Action=ChangePassword&OldPassword=old-secret-1&NewPassword=new-secret-2", result.Query);
                List<string> logged;
                lock (collector.Events)
                {
                    // Only events whose first payload is a string containing this action are kept,
                    // which drops log lines written by other calls.
                    logged = collector.Events.Select(e => e.Payload.Count > 0 ? e.Payload[0] as string : null)
                        .Where(m => m != null && m.Contains("Action=ChangePassword")).ToList();
                }

                // Exactly one line logs the request. In it both password values read ***, e.g.
                // OldPassword=***&NewPassword=*** followed by a space, and no password text
                // remains.
                Assert.Single(logged);
                Assert.Contains("OldPassword=***&NewPassword=*** ", logged[0]);
                Assert.DoesNotContain("secret", logged[0]);
            }
        }

        [Fact]
        public async Task PostFilesSendsFirmwareAsNewImageAndSignatureAsSignature()
        {
            var parameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Action", "UpgradeFirmware") };
            var files = new Dictionary<string, byte[]>
            {
                { "firmware.sbin", Encoding.ASCII.GetBytes("FIRMWARE-BYTES") },
                { "firmware.sign", Encoding.ASCII.GetBytes("SIGNATURE-BYTES") },
            };

            // The form field is chosen per file: the .sbin file goes as NewImage and the .sign
            // file as signature, each keeping its file name. Action still travels in the query,
            // not the body.
            var result = await ServeOnce(url => FirmwareCommunication.Instance.PostFiles(url, parameters, files));

            Assert.Equal("?Action=UpgradeFirmware", result.Query);
            Assert.Contains("name=\"NewImage\"; filename=\"firmware.sbin\"", result.Body);
            Assert.Contains("name=\"signature\"; filename=\"firmware.sign\"", result.Body);
            Assert.Contains("FIRMWARE-BYTES", result.Body);
            Assert.Contains("SIGNATURE-BYTES", result.Body);
            Assert.Equal("{\"ErrorCode\":0,\"Action\":\"UpgradeFirmware\"}", result.Response);
        }

        [Fact]
        public async Task PostKeepsItsOwnTimeoutAfterACallWithoutOne()
        {
            var parameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Action", "GetDeviceName") };
            // The first call passes no timeout and completes normally. The second passes 300 and
            // must still fail against a server that never answers, showing that the earlier call's
            // default did not stick to the shared instance.
            await ServeOnce(url => FirmwareCommunication.Instance.Post(url, parameters));

            // This listener accepts TCP connections but never reads or writes, so the HTTP request
            // connects and then waits for an answer that never comes.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/cgi-bin/msupload.sh";
                var error = await Assert.ThrowsAsync<DeviceCommunicationException>(
                    () => FirmwareCommunication.Instance.Post(url, parameters, 300).WaitAsync(TimeSpan.FromSeconds(20)));
                // A timeout is reported with the same error type as a refused connection.
                Assert.Equal(DeviceCommunicationErrorType.HttpServerNotResponse, error.CommunicationErrorInfo);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task PostFailsWhenNothingListensOrAParameterIsMissing()
        {
            var parameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Action", "GetVersion") };
            // The port was released by GetFreePort, so nothing listens and the connection is
            // refused.
            string url = "http://127.0.0.1:" + GetFreePort() + "/cgi-bin/msupload.sh";

            // Post turns the refused connection into DeviceCommunicationException rather than
            // passing the socket error through.
            var error = await Assert.ThrowsAsync<DeviceCommunicationException>(() => FirmwareCommunication.Instance.Post(url, parameters));
            Assert.Equal(DeviceCommunicationErrorType.HttpServerNotResponse, error.CommunicationErrorInfo);

            var files = new Dictionary<string, byte[]> { { "firmware.sbin", Encoding.ASCII.GetBytes("FIRMWARE-BYTES") } };
            // PostFiles reports the same failure as a null result instead of an exception, with or
            // without isImage.
            Assert.Null(await FirmwareCommunication.Instance.PostFiles(url, parameters, files));
            Assert.Null(await FirmwareCommunication.Instance.PostFiles(url, parameters, files, isImage: true));

            // A blank URL, an empty parameter list and null parameters are each rejected with
            // ArgumentNullException before any network call.
            await Assert.ThrowsAsync<ArgumentNullException>(() => FirmwareCommunication.Instance.Post(" ", parameters));
            await Assert.ThrowsAsync<ArgumentNullException>(() => FirmwareCommunication.Instance.Post(url, new List<KeyValuePair<string, string>>()));
            await Assert.ThrowsAsync<ArgumentNullException>(() => FirmwareCommunication.Instance.PostFiles(url, null, new Dictionary<string, byte[]>()));
        }
    }
}
