/*
 * Builds a User-Agent header for an HttpClient from the one that the platform WebView reports.
 * SetUserAgentAsync calls GetUserAgent, which loads a tiny page that hands navigator.userAgent
 * back through ScriptNotify, and UserAgentTaskWithTimeout turns that into a string or null. The
 * first non-empty result is adjusted and written into the client's default headers. The
 * userAgentString and userAgentReady fields carry the outcome between attempts.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.UI.Xaml.Controls;

namespace de.spring.mobile.streaming.uahelper
{
    class UserAgentHelper
    {
        private string userAgentString;
        private bool userAgentReady;

        private const string Html = "<!DOCTYPE html>" +
                               "<html><body onload=\"window.external.notify(navigator.userAgent);\">" +
                               "</body></html>";

        /// <summary>
        /// Returns void, so callers cannot await it and the header may still be unset right after
        /// the call returns. It tries up to 20 times, and each try waits up to 1000 ms for its own
        /// new WebView.
        /// </summary>
        public async void SetUserAgentAsync(HttpClient client)
        {
            // In unit test mode no WebView is created. A fixed string is stored, and the client's
            // headers are left untouched.
            if (com.evralin.sensor.xbox.Env.UNIT_TEST_MODE)
            {
                this.userAgentString = "Mozilla/5.0 (Windows NT 10.0; WOW64; DEBUG_MODE) AppleWebKit/0.666 (KHTML, like Gecko) Chrome/0.0.0.666 Safari/0.666 Edge/0.666";
                this.userAgentReady = true;
                return;
            }
            int count = 0;
            do
            {
                count++;
                string ua = await UserAgentTaskWithTimeout(GetUserAgent(), 1000);
                this.userAgentString = ua;
                if (this.userAgentString != null && this.userAgentString != "")
                {
                    // The header is written only once, on the first success. Removing the header
                    // before ParseAdd stops a second User-Agent value from being appended next to
                    // an existing one.
                    if (!this.userAgentReady)
                    {
                        EasClientDeviceInformation deviceInfo = new EasClientDeviceInformation();
                        string SystemSku = deviceInfo.SystemSku;

                        // The "WebView/3.0" token is replaced with the device's SystemSku, or with
                        // Env.DEFAULT_UWP when the SKU is empty. If the string has no such token,
                        // it is left as it is.
                        if(SystemSku.Length != 0)
                        {
                            this.userAgentString = this.userAgentString.Replace("WebView/3.0", SystemSku);
                        }
                        else
                        {
                            this.userAgentString = this.userAgentString.Replace("WebView/3.0", com.evralin.sensor.xbox.Env.DEFAULT_UWP);
                        }

                        client.DefaultRequestHeaders.Remove("User-Agent");
                        client.DefaultRequestHeaders.UserAgent.ParseAdd(this.userAgentString);
                    }
                    this.userAgentReady = true;
                }
            }
            while (!this.userAgentReady && count < 20);
        }

        /// <summary>
        /// The returned task only completes when the page's onload script calls
        /// window.external.notify. If that never happens, the task stays pending and only the
        /// timeout wrapper ends the wait.
        /// </summary>
        internal Task<string> GetUserAgent()
        {
            var tcs = new TaskCompletionSource<string>();

            var webView = new WebView();
            webView.ScriptNotify +=
              (sender, args) => tcs.SetResult(args.Value);

            webView.NavigateToString(Html);
            return tcs.Task;
        }

        /// <summary>
        /// Blocks a separate task, not the caller, for up to duration milliseconds. It returns null
        /// if the wait times out or if the task faulted, since a faulted task makes Wait throw
        /// AggregateException, so callers treat null as "try again".
        /// </summary>
        internal Task<string> UserAgentTaskWithTimeout(Task<string> task, int duration)
        {
            return Task.Factory.StartNew(() =>
            {
                bool success = false;

                try
                {
                    success = task.Wait(duration);
                }
                catch (System.AggregateException)
                {
                    return default(string);
                }

                if (success)
                {
                    return task.Result;
                }
                else
                {
                    return default(string);
                }
            });
        }
    }
}
