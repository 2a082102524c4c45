/*
 * Runs as a Windows service that compares the address the configured host name resolves to with
 * the global address reported by an update endpoint, and asks that endpoint to update the record
 * when they differ. OnStart checks the four settings written at install and starts the timer. Each
 * Elapsed tick reloads the interval, resolves the name, fetches the global address, compares the
 * two, and writes the outcome to the Application event log.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.Configuration;

namespace ValueDmainDDNSClientService
{
    public partial class Service1 : ServiceBase
    {
        // カスタムイベントログのパラメーター
        private const string EventSource = "VD_DDNS_Client";
        /// <summary>
        /// Entries written through CustomEventLog appear in this log under the source above.
        /// </summary>
        private const string EventLogName = "Application";

        /// <summary>
        /// Both fields are overwritten on every tick before they are read, so these initial values
        /// are never used.
        /// </summary>
        private string TargetDNS = "localhost";
        private string TargetIP = "127.0.0.1";

        public Service1()
        {
            InitializeComponent();

            CustomEventLog.Source = EventSource;
            CustomEventLog.Log = EventLogName;
            // The source is created at construction, before the first WriteEntry call, when it
            // does not already exist.
            if (!EventLog.SourceExists(EventSource))
            {
                EventLog.CreateEventSource(EventSource, EventLogName);
            }
        }

        protected override void OnStart(string[] args)
        {
            // 登録情報の検証
            if ((ConfigurationManager.AppSettings["Host Name"].ToString() != "")
                && (ConfigurationManager.AppSettings["Domain Name"].ToString() != "")
                && (ConfigurationManager.AppSettings["ValueDmain BaseURL"].ToString() != "")
                && (ConfigurationManager.AppSettings["Password"].ToString() != ""))
            {
                // ローカルに保存されているValueDomainのグローバルIPアドレスと、
                // DDNS機能で登録したホスト名のDNSに登録されているIPアドレスを比較し、
                // 異なる場合は登録情報を更新する。
                ServerTimer.Interval = 10000;
                // The first check runs 10 seconds after start; each tick then replaces Interval
                // with the configured value.
                ServerTimer.Start();
            }
            else
            {
                CustomEventLog.WriteEntry("インストール時のすべての登録情報が入力されていません。", EventLogEntryType.Error);
                // Stop asks the service controller to stop the service, which leads to OnStop
                // stopping a timer that never started.
                Stop();
            }
        }

        protected override void OnStop()
        {
            // This prevents further ticks, but a tick that is already running finishes.
            ServerTimer.Stop();
        }

        // HTTP通信を行いHTMLページを取得する
        private string GetHTTPRequest(string url)
        {
            // Returns the whole body. A non-success status makes GetResponse throw a WebException,
            // which is not caught here and reaches the caller.
            WebRequest req = WebRequest.Create(url);
            req.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse wr = (HttpWebResponse)req.GetResponse();
            Stream receiveStream = wr.GetResponseStream();
            StreamReader readerStream = new StreamReader(receiveStream);

            string html = readerStream.ReadToEnd();
            readerStream.Close();
            receiveStream.Close();
            wr.Close();

            return html;
        }

        // HTTP通信を行いステータスコードを取得する
        private string GetHTTPStatus(string url)
        {
            WebRequest req = WebRequest.Create(url);
            req.Credentials = CredentialCache.DefaultCredentials;
            // The wait is bounded at 10000 ms; GetHTTPRequest sets no timeout and keeps the
            // default.
            req.Timeout = 10000;

            HttpWebResponse wr;
            try
            {
                wr = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status is thrown as a WebException; its response still carries the status.
                wr = (HttpWebResponse)ex.Response;
            }

            string res_str = "";
            // Only a 200 body is read. Any other status logs its code and returns "", which the
            // caller's switch sends to its default case.
            if (wr.StatusCode == HttpStatusCode.OK)
            {
                // The body is decoded with the declared charset, or with UTF-8 when none is given.
                Encoding enc = string.IsNullOrEmpty(wr.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(wr.CharacterSet);
                Stream receiveStream = wr.GetResponseStream();
                StreamReader readerStream = new StreamReader(receiveStream, enc);
                // One Read call returns at most 256 characters and may return fewer, and res_str
                // holds only those characters.
                char[] html = new char[256];
                int read = readerStream.Read(html, 0, 256);
                res_str = new string(html, 0, read);
            }
            else
            {
                // http(s)通信に失敗した場合
                CustomEventLog.WriteEntry("予期せぬエラーが発生しました。[" + wr.StatusCode + "]", EventLogEntryType.Error);
            }
            wr.Close();

            return res_str;
        }

        private void ServerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The value is read on every tick and taken as milliseconds, so 600000 puts each later
            // check ten minutes after the previous one.
            ServerTimer.Interval = Convert.ToDouble(ConfigurationManager.AppSettings["Service Timer Interval"]);

            TargetDNS = string.Format("{0}.{1}",
                ConfigurationManager.AppSettings["Host Name"],
                ConfigurationManager.AppSettings["Domain Name"]);

            // IPアドレスの検索はローカルを使う
            IPAddress[] entries = Dns.GetHostAddresses(TargetDNS);
            // Only the first resolved address is compared, in its string form.
            TargetIP = string.Format("{0}", entries[0]);

            // ValueDomainが認識しているグローバルIPアドレスを確認する
            string IP = GetHTTPRequest(ConfigurationManager.AppSettings["ValueDmain BaseURL"] + "?ip");

            // This is a plain string comparison. When the two are equal, no update request is
            // sent.
            if (TargetIP != IP)
            {
                CustomEventLog.WriteEntry("登録されているIPアドレスとグローバルIPが異なります。", EventLogEntryType.Information);

                // Domain, password and host are escaped, so a password "p&w" is sent as "p%26w";
                // the IP is passed exactly as the endpoint returned it.
                string html = GetHTTPStatus(ConfigurationManager.AppSettings["ValueDmain BaseURL"]
                    + "?d=" + Uri.EscapeDataString(ConfigurationManager.AppSettings["Domain Name"])
                    + "&p=" + Uri.EscapeDataString(ConfigurationManager.AppSettings["Password"])
                    + "&h=" + Uri.EscapeDataString(ConfigurationManager.AppSettings["Host Name"])
                    + "&i=" + IP);

                // The returned text must equal the single character exactly for a named case to
                // match. Only "0" means success; "1" to "5" log warnings, and "9" and everything
                // else log errors.
                switch (html)
                {
                    case "0":
                        // 更新完了
                        CustomEventLog.WriteEntry("グローバルIPアドレスの更新に成功しました。", EventLogEntryType.Information);
                        break;
                    case "1":
                        CustomEventLog.WriteEntry("不正なリクエストです。", EventLogEntryType.Warning);
                        break;
                    case "2":
                        CustomEventLog.WriteEntry("不正なドメイン名もしくはパスワードが指定されました。", EventLogEntryType.Warning);
                        break;
                    case "3":
                        CustomEventLog.WriteEntry("不正なIPアドレスが指定されました。", EventLogEntryType.Warning);
                        break;
                    case "4":
                        CustomEventLog.WriteEntry("登録されているパスワードが一致しません。", EventLogEntryType.Warning);
                        break;
                    case "5":
                        CustomEventLog.WriteEntry("データベースサーバーが混雑しています。", EventLogEntryType.Warning);
                        break;
                    case "9":
                        CustomEventLog.WriteEntry("その他のエラーが発生しました。", EventLogEntryType.Error);
                        break;
                    // This case also catches the "" returned after a non-200 status, which then
                    // produces a second error entry with empty brackets.
                    default:
                        // http(s)通信に失敗した場合
                        CustomEventLog.WriteEntry("予期せぬエラーが発生しました。[" + html + "]", EventLogEntryType.Error);
                        break;
                }
            }
            else
            {
                // This entry is written on every tick where nothing changed, so the log gains one
                // entry per interval.
                CustomEventLog.WriteEntry("登録されているIPアドレスは更新する必要はありません。", EventLogEntryType.Information);
            }
        }
    }
}
