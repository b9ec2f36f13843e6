/*
 * Runs as a Windows service that, on a timer, drains queued outgoing messages for mail, WhatsApp,
 * SMS and Telegram from XML stores handled by LXml, then files each item as sent, not sent or
 * still pending. Each tick calls callingService, which reads a channel selector from
 * UploadPath.ini and runs one channel or all four. Each channel method reads its pending list,
 * copies each item, sends it through the HTTP or SMTP helpers below, and then deletes, moves or
 * updates its XML node. Settings come from INI files in a Documents folder beside the executable.
 * SMTP details can instead come from a SQL settings table, and WhatsApp credentials from a web
 * API. A failed mail send sets a shared flag, and the end of the same tick then queues an alert
 * mail that carries the day's alert log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace ObdaRio
{
    /// <summary>
    /// Service host whose timer drives every delivery run. All channel work happens synchronously
    /// inside callingService on the timer's thread, and the fields below are shared across ticks.
    /// </summary>
    class ObdaRioService : ServiceBase
    {
        /// <summary>
        /// Calls timer_Elapsed once per configured interval. It is stopped while a run is in
        /// progress and started again afterwards.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Time the previous run finished, or the time of construction before any run.
        /// timer_Elapsed compares against it before it starts a new run.
        /// </summary>
        private DateTime _lastRun = DateTime.Now;
        /// <summary>
        /// Logger used for the normal log and, from SenMail, for the alert log whose dated file
        /// WriteToPendingXML attaches.
        /// </summary>
        private WriteToLog err = new WriteToLog();
        /// <summary>
        /// Created together with the service object, so the WhatsAppUser constructor runs its INI
        /// read and possibly an HTTP call before OnStart. WHATSAPP later assigns it the instance
        /// returned by loginWhatsApp, which carries the fresh token.
        /// </summary>
        private WhatsAppUser whatsAppUser = new WhatsAppUser();
        /// <summary>
        /// Shared reader and writer for the pending, sent and not-sent XML stores that every
        /// channel uses.
        /// </summary>
        ImportXmlData LXml = new ImportXmlData();
        /// <summary>
        /// Set by SenMail when a send throws anything other than a SocketException. callingService
        /// checks it at the end of the tick, and WriteToPendingXML clears it once the alert entry
        /// has been written.
        /// </summary>
        bool flagSendAlertMail = false;

        /// <summary>
        /// With AutoLog on, ServiceBase writes its own event-log entries for start and stop
        /// commands, in addition to the file log used everywhere else.
        /// </summary>
        public ObdaRioService()
        {
            this.ServiceName = "ObdaRioService";
            this.CanStop = true;
            this.AutoLog = true;
        }

        protected override void OnStart(string[] args)
        {
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The INI path is built from the executable's folder and not from the working
            // directory, because a service's working directory is not its install folder.
            string folder = Path.GetDirectoryName(exePath) + "\\Documents\\UploadPath.ini";
            IniFile ini = new IniFile(folder);
            // An empty TimeIntervalInMinute falls back to "1". A non-numeric value makes
            // Convert.ToInt32 throw here, so OnStart fails and the service does not start.
            int CheckIntervalInMinutes = Convert.ToInt32(string.IsNullOrEmpty(ini.IniReadValue("Info", "TimeIntervalInMinute")) ? "1" : ini.IniReadValue("Info", "TimeIntervalInMinute")); //check interval in minutes
            err.ErrorLog("Info - Service Started");

            // Converts minutes to milliseconds; for example, 5 gives 5 * 60 * 1000 = 300000 ms.
            // The first run comes one full interval after start, not immediately.
            _timer = new System.Timers.Timer(CheckIntervalInMinutes * 60 * 1000); // timer interval in miliseconds
            _timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            _timer.Start();
            // Logged as soon as the timer is running. After OnStart returns, the service keeps
            // working only through timer callbacks.
            err.ErrorLog("Info - Service end");

        } // end start

        /// <summary>
        /// Runs on a thread-pool thread each time the timer fires, and it does the whole delivery
        /// pass synchronously before it returns.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            err.ErrorLog("Info - Check time Elapsed");

            // _lastRun holds the end of the previous run, so this check passes on ordinary ticks.
            // It blocks a run only if the system clock has been set back before that time.
            if (DateTime.Now >= _lastRun)
            {
                // Stopping first keeps later ticks from starting a second, overlapping pass when
                // one run takes longer than the interval.
                _timer.Stop();
                try
                {
                    err.ErrorLog("Info - Call callingService Method");
                    // The channel methods catch their own exceptions, so this catch mostly sees
                    // failures from callingService's setup.
                    callingService();
                    err.ErrorLog("Info - End of callingService Method");
                }
                catch (Exception ex)
                {
                    err.ErrorLog("Exception(timer_Elapsed) - " + ex.ToString());
                }
                // The time is recorded and the timer restarted after the try/catch, so a failing
                // run still schedules the next one, one full interval from this point.
                _lastRun = DateTime.Now;
                _timer.Start();
            }
        }

        #region Common Methods

        #region Common Mail

        /// <summary>
        /// Plain data carrier for one queued mail as it is read from and written back to the XML
        /// stores. Every value is a string, including dates and flags.
        /// </summary>
        public class PendingMail
        {
            private string _id;
            private string _scheduledDateTime;
            private string _mailFrom;
            private string _mailTo;
            private string _mailCC;
            private string _mailBCC;
            /// <summary>
            /// Compared case-insensitively with html or text in SenMail, and together with MailAs
            /// it decides what happens to MailAttachmentsPath.
            /// </summary>
            private string _mailBodyFormat;
            private string _mailImportance;
            private string _mailSubjet;
            private string _mailBody;
            /// <summary>
            /// Either body or attachment, in any letter case. With html, body loads a file into the
            /// mail text, while attachment attaches files.
            /// </summary>
            private string _mailAs;
            /// <summary>
            /// Holds either one file path whose content is appended to the body, or a
            /// comma-separated list of files to attach, depending on MailAs and MailBodyFormat.
            /// </summary>
            private string _mailAttachmentsPath;
            /// <summary>
            /// Empty while the mail is pending. Mailing fills it with the current date and time
            /// before the copy is written to MailSent.
            /// </summary>
            private string _sentOn;
            private string _zipAttachement;
            /// <summary>
            /// Path of the XML file the item was read from. Mailing uses it to remove the node
            /// after a successful send.
            /// </summary>
            private string _filePathName;

            public string ID
            {
                get { return _id; }
                set { _id = value; }
            }
            public string ScheduledDateTime
            {
                get { return _scheduledDateTime; }
                set { _scheduledDateTime = value; }
            }

            public string MailFrom
            {
                get { return _mailFrom; }
                set { _mailFrom = value; }
            }
            public string MailTo
            {
                get { return _mailTo; }
                set { _mailTo = value; }
            }
            public string MailCC
            {
                get { return _mailCC; }
                set { _mailCC = value; }
            }
            public string MailBCC
            {
                get { return _mailBCC; }
                set { _mailBCC = value; }
            }
            public string MailBodyFormat
            {
                get { return _mailBodyFormat; }
                set { _mailBodyFormat = value; }
            }
            public string MailImportance
            {
                get { return _mailImportance; }
                set { _mailImportance = value; }
            }
            public string MailSubjet
            {
                get { return _mailSubjet; }
                set { _mailSubjet = value; }
            }
            public string MailBody
            {
                get { return _mailBody; }
                set { _mailBody = value; }
            }
            public string MailAs
            {
                get { return _mailAs; }
                set { _mailAs = value; }
            }
            public string MailAttachmentsPath
            {
                get { return _mailAttachmentsPath; }
                set { _mailAttachmentsPath = value; }
            }
            public string SentOn
            {
                get { return _sentOn; }
                set { _sentOn = value; }
            }
            public string ZipAttachement
            {
                get { return _zipAttachement; }
                set { _zipAttachement = value; }
            }
            public string FilePathName
            {
                get { return _filePathName; }
                set { _filePathName = value; }
            }

        } // end Mail class

        #endregion Common Mail

        #region Common WhatsApp

        /// <summary>
        /// Holds the WhatsApp API credentials and the bearer token. The credentials are read once
        /// in the constructor and have no setters, while AuthToken is replaced by loginWhatsApp on
        /// every WHATSAPP run.
        /// </summary>
        public class WhatsAppUser
        {
            private string _username;
            private string _password;
            private string _endpoint;
            private string _namespace;
            /// <summary>
            /// Bearer token sent in the Authorization header of every WhatsApp call after login.
            /// </summary>
            private string _authtoken;
            private string _expiry;

            public string Username
            {
                get { return _username; }
            }
            public string Password
            {
                get { return _password; }
            }
            public string Endpoint
            {
                get { return _endpoint; }
            }
            public string Namespace
            {
                get { return _namespace; }
            }
            public string AuthToken
            {
                get { return _authtoken; }
                set { _authtoken = value; }
            }
            public string Expiry
            {
                get { return _expiry; }
                set { _expiry = value; }
            }

            /// <summary>
            /// Loads credentials from WhatsAppData.ini beside the executable, either through a web
            /// API named in the INI file or straight from its Credentials section. Any failure on
            /// the API path falls back to the INI values.
            /// </summary>
            public WhatsAppUser() //INISender
            {
                WriteToLog err = new WriteToLog();
                string folder = "";
                string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                folder = Path.GetDirectoryName(exePath) + "\\Documents\\WhatsAppData.ini";
                IniFile ini = new IniFile(folder);
                var apibasedsender = ini.IniReadValue("Setting", "APIBASEDSENDER");
                // Any value other than "0" takes the API path, including an empty or missing
                // setting.
                if (apibasedsender != "0")
                {
                    // config from API //Start
                    try
                    {
                        err.ErrorLog("Info:- Reading WHATSAPP Details API Based");
                        string fetchsenderapi = ini.IniReadValue("Setting", "FETCHSENDERAPI");
                        // FETCHSENDERAPI is used as both the request URL and the Referer header of
                        // a plain GET.
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create(fetchsenderapi);
                        httpWebRequest.Referer = fetchsenderapi;
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.Method = "GET";
                        httpWebRequest.KeepAlive = true;
                        try
                        {
                            var httpResponse = httpWebRequest.GetResponse();
                            using (Stream dataStream = httpResponse.GetResponseStream() ?? Stream.Null)
                            using (StreamReader reader = new StreamReader(dataStream))
                            {
                                string objText = reader.ReadToEnd();
                                // Expects a body shaped like {"WhatsAppData":{"Table":[{...}]}}
                                // and takes the four values from the first row only. A missing
                                // key, an empty table or a body that is not JSON throws, and that
                                // ends in the INI fallback below.
                                JObject jArr = JObject.Parse(objText);
                                var dat = (JObject)jArr["WhatsAppData"];
                                JArray data = (JArray)dat["Table"];
                                _username = data[0]["UserName"].ToString();
                                _password = data[0]["Passwords"].ToString();
                                _endpoint = data[0]["EndsPoint"].ToString();
                                _namespace = data[0]["NameSpaces"].ToString();
                            }
                        }
                        catch (WebException webEx)
                        {
                            // A protocol error, meaning an HTTP error status with a response, also
                            // logs the request URL. Every WebException then falls through to the
                            // INI credentials.
                            if (webEx.Status == WebExceptionStatus.ProtocolError)
                            {
                                var response = webEx.Response as HttpWebResponse;
                                if (response != null)
                                {
                                    // Do your status based handling here
                                    err.ErrorLog("WhatsAppUser() " + fetchsenderapi);
                                    err.ErrorLog("WhatsAppUser() " + webEx.ToString());
                                }
                            }
                            err.ErrorLog("Info:- Error in Reading WHATSAPP Details API Based" + webEx.ToString());
                            err.ErrorLog("Info:- Reading WHATSAPP Details INI Based, Error in API Call");
                            _username = ini.IniReadValue("Credentials", "username");
                            _password = ini.IniReadValue("Credentials", "password");
                            _endpoint = ini.IniReadValue("Credentials", "endpoint");
                            _namespace = ini.IniReadValue("Credentials", "namespace");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers failures outside the request itself, such as an invalid URL from
                        // WebRequest.Create or a reply that does not parse. The same INI fallback
                        // applies.
                        err.ErrorLog("Info:- Error in Reading WHATSAPP Details API Based" + ex.ToString());
                        err.ErrorLog("Info:- Reading WHATSAPP Details INI Based, Error in API Call");
                        _username = ini.IniReadValue("Credentials", "username");
                        _password = ini.IniReadValue("Credentials", "password");
                        _endpoint = ini.IniReadValue("Credentials", "endpoint");
                        _namespace = ini.IniReadValue("Credentials", "namespace");
                    }
                    // config from API //End
                }
                else
                {
                    // CONFIG FROM ini file //Start
                    err.ErrorLog("Info:- Reading WHATSAPP Details INI Based");
                    // Used when APIBASEDSENDER is exactly "0". No network call is made.
                    _username = ini.IniReadValue("Credentials", "username");
                    _password = ini.IniReadValue("Credentials", "password");
                    _endpoint = ini.IniReadValue("Credentials", "endpoint");
                    _namespace = ini.IniReadValue("Credentials", "namespace");
                    // CONFIG FROM ini file //End
                }
            }

        } // end Whatsapp class

        #endregion Common WhatsApp

        #region Common SMS

        /// <summary>
        /// SMS gateway settings from the [SMS] section of UploadPath.ini. The values are read only
        /// in the constructor and exposed read-only, so SMS creates a new instance on each run to
        /// pick up INI edits without a restart.
        /// </summary>
        public class SMSSetting
        {
            private string _url;
            private string _apikey;
            private string _senderid;
            private string _routeid;
            private string _smscontenttype;
            private string _peid;

            public string URL
            {
                get { return _url; }
            }
            public string ApiKey
            {
                get { return _apikey; }
            }
            public string SenderID
            {
                get { return _senderid; }
            }
            public string RouteId
            {
                get { return _routeid; }
            }
            public string SMSContentType
            {
                get { return _smscontenttype; }
            }
            public string PEID
            {
                get { return _peid; }
            }

            /// <summary>
            /// Each property maps one-to-one to an [SMS] key. SendSMS places them as query-string
            /// values on the gateway URL.
            /// </summary>
            public SMSSetting()
            {
                string folder = "";
                string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                folder = Path.GetDirectoryName(exePath) + "\\Documents\\UploadPath.ini";
                IniFile ini = new IniFile(folder);
                _url = ini.IniReadValue("SMS", "URL");
                _apikey = ini.IniReadValue("SMS", "API_Key");
                _senderid = ini.IniReadValue("SMS", "SenderID");
                _routeid = ini.IniReadValue("SMS", "RouteId");
                _smscontenttype = ini.IniReadValue("SMS", "SMSContentType");
                _peid = ini.IniReadValue("SMS", "PE_ID");
            }

        } // end SMS class

        #endregion Common SMS

        #endregion Common Methods

        #region Send MAIL

        /// <summary>
        /// Sends every mail returned by LXml.ReadToPendingXml in list order. A successful send
        /// removes the node from its source file and records a copy under MailSent, while a failed
        /// send leaves the node in place for a later tick. After the loop, raw XML files are moved
        /// into the PendingMail folder.
        /// </summary>
        private void Mailing()
        {
            try
            {
                // Filled only for IDs that contain DORTAREN. It keeps its value between items but
                // is read only when isDORTARENMail is set for the current item.
                string[] DORTARENMailRuleID = new string[0];
                bool isDORTARENMail = false;
                err.ErrorLog("Info:- Start Mailing Method");

                List<PendingMail> objPendingMails = LXml.ReadToPendingXml();
                if (objPendingMails.Count > 0)
                {
                    err.ErrorLog("Info:- Count " + objPendingMails.Count);
                    for (int i = 0; i < objPendingMails.Count; i++)
                    {
                        err.ErrorLog("Info - Fetching Data From MAIL XML");
                        isDORTARENMail = false;
                        // Each item is copied into a fresh PendingMail before sending, so setting
                        // SentOn affects only the copy written to MailSent.
                        PendingMail objPendingMail = new PendingMail();
                        if (objPendingMails[i].ID.Contains("DORTAREN"))
                        {
                            isDORTARENMail = true;
                            // The ID is split on underscores, and its second part becomes the rule
                            // id posted below; for example, DORTAREN_42 splits into DORTAREN and
                            // 42, giving MailRuleID 42.
                            DORTARENMailRuleID = objPendingMails[i].ID.Split('_');
                        }
                        objPendingMail.ID = objPendingMails[i].ID;
                        objPendingMail.ScheduledDateTime = objPendingMails[i].ScheduledDateTime;
                        objPendingMail.MailFrom = objPendingMails[i].MailFrom;
                        objPendingMail.MailTo = objPendingMails[i].MailTo;
                        objPendingMail.MailCC = objPendingMails[i].MailCC;
                        objPendingMail.MailBCC = objPendingMails[i].MailBCC;
                        objPendingMail.MailBodyFormat = objPendingMails[i].MailBodyFormat;
                        objPendingMail.MailImportance = objPendingMails[i].MailImportance;
                        objPendingMail.MailSubjet = objPendingMails[i].MailSubjet;
                        objPendingMail.MailBody = objPendingMails[i].MailBody;
                        objPendingMail.MailAs = objPendingMails[i].MailAs;
                        objPendingMail.MailAttachmentsPath = objPendingMails[i].MailAttachmentsPath;
                        objPendingMail.SentOn = objPendingMails[i].SentOn;
                        objPendingMail.ZipAttachement = objPendingMails[i].ZipAttachement;
                        objPendingMail.FilePathName = objPendingMails[i].FilePathName;
                        err.ErrorLog("Info - End of Fetching Data From Mail XML");
                        // Read again for every item, so the route appended below never piles up
                        // across mails. The setting has to end with a path separator, because
                        // ObdaRio/MailRuleLog is appended directly.
                        string Mailerapi = ConfigurationManager.AppSettings["MailerAPI"];
                        if (SenMail(objPendingMail))
                        {
                            // The source file is edited only if it still exists, but the sent copy
                            // is written in either case.
                            if (File.Exists(objPendingMail.FilePathName))
                            {
                                LXml.deleteXmlNode(objPendingMail.FilePathName, objPendingMail);
                            }
                            // Stored as text in the current culture's default date and time
                            // format.
                            objPendingMail.SentOn = DateTime.Now.ToString();
                            LXml.insertXmlNode("MailSent", objPendingMail);
                            if (isDORTARENMail && DORTARENMailRuleID.Length > 0)
                            {
                                Mailerapi = Mailerapi + "ObdaRio/MailRuleLog";
                                // The format ends in a literal :000, because 0 is not a DateTime
                                // format specifier, so the millisecond part is always sent as
                                // zero.
                                var ruleLog = new { MailRuleID = DORTARENMailRuleID[1], RefDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:000") };
                                var postArgs = JsonConvert.SerializeObject(ruleLog);
                                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Mailerapi);
                                httpWebRequest.Referer = Mailerapi;
                                httpWebRequest.ContentType = "application/json";
                                httpWebRequest.Method = "POST";
                                httpWebRequest.KeepAlive = true;
                                // ContentLength counts characters. It matches the byte count
                                // because the writer below uses ASCII, which writes one byte per
                                // character and turns non-ASCII characters into a single '?'.
                                httpWebRequest.ContentLength = postArgs.Length;
                                if (!String.IsNullOrEmpty(postArgs))
                                {
                                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.ASCII))
                                    {
                                        streamWriter.Write(postArgs);
                                    }
                                }
                                try
                                {
                                    // The reply is read and discarded. The rule log has no effect
                                    // on whether the mail counts as sent, since the node has
                                    // already been moved.
                                    var httpResponse = httpWebRequest.GetResponse();
                                    using (Stream dataStream = httpResponse.GetResponseStream() ?? Stream.Null)
                                    using (StreamReader streamReader = new StreamReader(dataStream))
                                    {
                                        streamReader.ReadToEnd();
                                    }
                                }
                                catch (WebException webEx)
                                {
                                    // Only protocol errors that carry an HTTP response are logged.
                                    // Other WebException statuses are caught here without a log
                                    // line, and the loop goes on to the next mail.
                                    if (webEx.Status == WebExceptionStatus.ProtocolError)
                                    {
                                        var response = webEx.Response as HttpWebResponse;
                                        if (response != null)
                                        {
                                            // Do your status based handling here
                                            err.ErrorLog("Mailing() " + Mailerapi);
                                            err.ErrorLog("Mailing() " + webEx.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // This folder move sits inside the Count check, so it runs only on ticks that
                    // read at least one pending mail.
                    string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    string rawFolder = Path.GetDirectoryName(exePath);
                    rawFolder = rawFolder + "\\Documents\\PendingMailRaw\\";

                    string pendingFolder = Path.GetDirectoryName(exePath);
                    pendingFolder = pendingFolder + "\\Documents\\PendingMail\\";

                    err.ErrorLog("Info:- Start Moving PendingMailRaw files to PendingMail Folder ");

                    if (Directory.Exists(rawFolder))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(rawFolder);
                        FileInfo[] files = dirInfo.GetFiles("*.xml");
                        if (files != null)
                        {
                            foreach (FileInfo sfile in files)
                            {
                                try
                                {
                                    // move files to other directory
                                    string sdestinationfile = Path.GetFileNameWithoutExtension(sfile.Name);
                                    // A minute, second and millisecond suffix keeps repeated names
                                    // apart; for example, order.xml copied at minute 30, second
                                    // 12, millisecond 345 becomes order_3012345.xml. If a name
                                    // repeats, the copy overwrites the existing file.
                                    sdestinationfile = sdestinationfile + "_" + DateTime.Now.ToString("mmssfff") + ".xml";
                                    File.Copy(rawFolder + sfile.Name, pendingFolder + "\\" + sdestinationfile, true);
                                    // Copy then delete: if the copy throws, the source stays in
                                    // PendingMailRaw for the next pass, and if only the delete
                                    // throws, both files remain.
                                    File.Delete(rawFolder + sfile.Name);
                                }
                                catch (Exception ex)
                                {
                                    err.ErrorLog("Info:-  code line 232 error while copying :: " + ex.Message + " ");
                                }
                            }
                            err.ErrorLog("Info:- End Moving PendingMailRaw files to PendingMail Folder ");
                        }
                    }
                    else
                    {
                        err.ErrorLog("Info:- No PendingMailRaw Folder or Files");
                        err.ErrorLog("Info:- End No file to Move from PendingMailRaw files to PendingMail Folder ");
                    }
                }
                err.ErrorLog("Info:- END Mailing Method");
            }
            catch (SocketException SocEx)
            {
                // Anything that escapes the loop ends the whole pass. Mails not yet handled remain
                // in their files for the next tick.
                err.ErrorLog("SocketException(Mailing) :" + SocEx.ToString());
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(Mailing) :" + ex.ToString());
            }
        } // end Mailing

        /// <summary>
        /// Builds and sends one mail over SMTP. It returns true only when SmtpClient.Send
        /// completes, and logs every failure and returns false, so Mailing keeps the item queued.
        /// </summary>
        private bool SenMail(PendingMail objPendingMail)
        {
            bool result = false;
            try
            {
                err.ErrorLog("Info:- Start SenMail Method");
                String Server;
                String Username = "";
                String Password = "";
                String hostname = "";
                String smtpport = "";
                String basefolder = "";
                String exepath = "";
                int Records;
                string MailBody = string.Empty;
                string MailFileBody = "";
                bool noreplymail = false;
                string emailid = string.Empty;
                string noreply = string.Empty;
                bool enablessl = false;
                string enablesslvalue = string.Empty;

                #region get username password and smtpserver from configuration

                exepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                basefolder = Path.GetDirectoryName(exepath);
                IniFile ini = new IniFile(basefolder + "\\Documents\\UploadPath.ini");
                // ConnectionString chooses where the SMTP details come from: the settings table
                // when it is set, or the [Info] section of the INI file when it is empty.
                Server = ini.IniReadValue("Info", "ConnectionString");
                emailid = ini.IniReadValue("Info", "emailid");
                noreply = ini.IniReadValue("Info", "noreplymail");
                if (noreply != "")
                {
                    // Convert.ToBoolean accepts true or false in any letter case. Any other
                    // non-empty text throws, and the send fails.
                    noreplymail = Convert.ToBoolean(noreply);
                }
                enablesslvalue = ini.IniReadValue("Info", "EnableSsl");
                if (enablesslvalue != "")
                {
                    enablessl = Convert.ToBoolean(enablesslvalue);
                }

                #endregion get username password and smtpserver from configuration

                if (!String.IsNullOrEmpty(Server))
                {
                    String query = "select Id,Name from settings";
                    DataTable dtb = new DataTable();
                    // A new connection is opened for every mail. The adapter fills the table while
                    // it is open, and the using block closes it.
                    using (SqlConnection conx = new SqlConnection(Server))
                    {
                        SqlDataAdapter da = new SqlDataAdapter();
                        SqlCommand cmd = new SqlCommand(query, conx);
                        conx.Open();
                        da.SelectCommand = cmd;
                        da.Fill(dtb);
                    }
                    Records = dtb.Rows.Count;
                    // Each row is a key-value pair: column 0 (Id) is matched against the SMTP key
                    // names, and column 1 (Name) is the value. If a key repeats, the last row
                    // wins; if a key is missing, its value stays empty.
                    for (int row = 0; row < Records; row++)
                    {
                        if (dtb.Rows[row][0].ToString() == "SMTPUSERNAME")
                        {
                            Username = dtb.Rows[row][1].ToString();
                        }
                        if (dtb.Rows[row][0].ToString() == "SMTPPASSWORD")
                        {
                            Password = dtb.Rows[row][1].ToString();
                        }
                        if (dtb.Rows[row][0].ToString() == "SMTPSERVER")
                        {
                            hostname = dtb.Rows[row][1].ToString();
                        }
                        if (dtb.Rows[row][0].ToString() == "SMTPPORTNO")
                        {
                            smtpport = dtb.Rows[row][1].ToString();
                        }
                    }
                }
                else
                {
                    Username = ini.IniReadValue("Info", "emailid");
                    Password = ini.IniReadValue("Info", "emailpwd");
                    hostname = ini.IniReadValue("Info", "hostname");
                    smtpport = ini.IniReadValue("Info", "smtpport");
                }
                MailMessage message;
                SmtpClient smtp;
                message = new MailMessage();
                smtp = new SmtpClient();
                //FROM
                if (noreplymail)
                {
                    // In no-reply mode the sender is the INI emailid, and the item's own MailFrom
                    // is ignored.
                    message.From = new MailAddress(emailid);
                }
                else
                {
                    message.From = new MailAddress(objPendingMail.MailFrom);
                }

                //TO
                if (!string.IsNullOrEmpty(objPendingMail.MailTo))
                {
                    String repstr = objPendingMail.MailTo;
                    // Semicolons count as commas, and a trailing comma is ensured; for example,
                    // one;two becomes one,two, and splits into one, two and an empty entry that is
                    // skipped below.
                    repstr = repstr.Replace(";", ",");
                    if (!repstr.EndsWith(","))
                    {
                        repstr = repstr + ",";
                    }
                    string[] messagesTo = repstr.Split(',');
                    foreach (string Email in messagesTo)
                    {
                        if (!String.IsNullOrEmpty(Email))
                        {
                            // Each entry is trimmed before it is parsed. A malformed address makes
                            // MailAddress throw, and the whole send fails.
                            message.To.Add(new MailAddress(Email.Trim()));
                        }
                    }
                }

                //SUBJECT
                message.Subject = objPendingMail.MailSubjet;

                //CC
                if (!string.IsNullOrEmpty(objPendingMail.MailCC))
                {
                    // CC and BCC accept the same separators, but they skip blank and
                    // whitespace-only entries and do not append a trailing comma first.
                    string[] messagesTo = objPendingMail.MailCC.Replace(";", ",").Split(',');
                    foreach (string Email in messagesTo)
                    {
                        if (!String.IsNullOrWhiteSpace(Email))
                        {
                            message.CC.Add(new MailAddress(Email.Trim()));
                        }
                    }
                }

                //BCC
                if (!string.IsNullOrEmpty(objPendingMail.MailBCC))
                {
                    string[] messagesTo = objPendingMail.MailBCC.Replace(";", ",").Split(',');
                    foreach (string Email in messagesTo)
                    {
                        if (!String.IsNullOrWhiteSpace(Email))
                        {
                            message.Bcc.Add(new MailAddress(Email.Trim()));
                        }
                    }
                }

                //BODY
                message.IsBodyHtml = true;
                // The body is always HTML: the MailBody text inside a paragraph, then a line
                // break, then any file content loaded below.
                MailBody = "<p>";
                // Both values are compared case-insensitively. html with body reads one file into
                // the body; html with attachment and text with attachment attach each
                // comma-separated path; text with body adds nothing from the file. If either value
                // is empty, file handling is skipped.
                if (!string.IsNullOrEmpty(objPendingMail.MailAs) && !string.IsNullOrEmpty(objPendingMail.MailBodyFormat))
                {
                    if (objPendingMail.MailBodyFormat.ToLower() == "html")
                    {
                        if (objPendingMail.MailAs.ToLower() == "body")
                        {
                            // Here MailAttachmentsPath has to name one readable file. A missing
                            // file throws, and the send fails.
                            using (StreamReader sr = File.OpenText(objPendingMail.MailAttachmentsPath))
                            {
                                MailFileBody = sr.ReadToEnd();
                            }
                        }
                        else if (objPendingMail.MailAs.ToLower() == "attachment")
                        {
                            string[] messagesAttach = objPendingMail.MailAttachmentsPath.Split(',');
                            foreach (string mailAttachFilepath in messagesAttach)
                            {
                                // Each comma-separated path is trimmed and attached. A path that
                                // cannot be opened makes the send fail.
                                message.Attachments.Add(new Attachment(mailAttachFilepath.Trim()));
                            }
                        }
                    }
                    else if (objPendingMail.MailAs.ToLower() == "attachment" && objPendingMail.MailBodyFormat.ToLower() == "text")
                    {
                        string[] messagesAttach = objPendingMail.MailAttachmentsPath.Split(',');
                        foreach (string mailAttachFilepath in messagesAttach)
                        {
                            message.Attachments.Add(new Attachment(mailAttachFilepath.Trim()));
                        }
                    }
                }

                if (!string.IsNullOrEmpty(objPendingMail.MailBody))
                {
                    MailBody += objPendingMail.MailBody;
                }
                MailBody += " </p><br/>";
                if (!string.IsNullOrEmpty(MailFileBody))
                {
                    MailBody += MailFileBody;
                }
                // The placeholders are converted after the body is assembled, so they work inside
                // loaded file content too; for example, {{b}}Hi{{/b}} becomes <b>Hi</b>.
                MailBody = MailBody.Replace("{{", "<").Replace("}}", ">");
                message.Body = MailBody;

                //IMPORTANCE
                if (!string.IsNullOrEmpty(objPendingMail.MailImportance))
                {
                    // Only high, low and normal are recognised, in any letter case. Any other
                    // value leaves MailMessage at its default Normal priority.
                    if (objPendingMail.MailImportance.ToLower() == "high")
                    {
                        message.Priority = MailPriority.High;
                    }
                    if (objPendingMail.MailImportance.ToLower() == "low")
                    {
                        message.Priority = MailPriority.Low;
                    }
                    if (objPendingMail.MailImportance.ToLower() == "normal")
                    {
                        message.Priority = MailPriority.Normal;
                    }
                }

                // Port Number
                smtp.Port = Convert.ToInt32(smtpport);
                // The port set just above applies to both modes, and an empty or non-numeric
                // smtpport fails the send. No-reply mode sets only the host and network delivery,
                // so it sends without credentials and leaves EnableSsl at its default.
                if (noreplymail)
                {
                    // NOREPLY
                    err.ErrorLog("Noreplymail" + noreplymail.ToString());
                    smtp.Host = hostname;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                }
                else
                {
                    smtp.Host = hostname;
                    err.ErrorLog("UseDefaultCredentials");
                    // Explicit credentials take the place of the service account's default
                    // credentials. Only the username is written to the log.
                    smtp.UseDefaultCredentials = false;
                    err.ErrorLog("Credentials = " + Username);
                    smtp.Credentials = new System.Net.NetworkCredential(Username, Password);

                    if (enablessl)
                    {
                        smtp.EnableSsl = true;
                        err.ErrorLog("EnableSsl = true");
                    }
                    else
                    {
                        smtp.EnableSsl = false;
                        err.ErrorLog("EnableSsl = false");
                    }
                    err.ErrorLog("DeliveryMethod");
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                }

                err.ErrorLog("Before Send");
                // Disposing the message after sending also closes the file streams held by its
                // attachments.
                using (message)
                using (smtp)
                {
                    smtp.Send(message);
                }
                // Reached only when Send returns without throwing.
                result = true;

                err.ErrorLog("Info:- END SenMail Method");
            }
            catch (SocketException SocEx)
            {
                // A SocketException is logged, but unlike other failures it does not set
                // flagSendAlertMail.
                err.ErrorLog("SocketException(Mailing) :" + SocEx.ToString());
                result = false;
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(SenMail) :" + ex.ToString());
                err.ErrorLog("(SenMail)Failure sending To mail ID :" + objPendingMail.MailTo);
                err.ErrorLog("(SenMail)Failure sending CC mail ID :" + objPendingMail.MailCC);
                err.ErrorLog("(SenMail)Failure sending mail Body :" + objPendingMail.MailBody);
                // Raises the shared flag so that callingService queues an alert mail at the end of
                // this tick. The alert-log lines written next go into the file that mail attaches.
                flagSendAlertMail = true;
                err.ErrorAlertLog("Exception(SenMail) :" + ex.ToString());
                err.ErrorAlertLog("(SenMail)Failure sending To mail ID :" + objPendingMail.MailTo);
                err.ErrorAlertLog("(SenMail)Failure sending CC mail ID :" + objPendingMail.MailCC);
                err.ErrorAlertLog("(SenMail)Failure sending mail Body :" + objPendingMail.MailBody);
                result = false;
            }
            return result;
        } // end SenMail

        /// <summary>
        /// Queues one alert mail, from and to the INI emailid, that attaches today's alert log
        /// file. It writes the entry through LXml.insertXmlNode into
        /// PendingMail\PendingMail_ErrorAlert and then clears flagSendAlertMail.
        /// </summary>
        public void WriteToPendingXML()
        {
            try
            {
                err.ErrorLog("WriteToPendingXML ErrorAlert Start");
                string Username = "";
                string exepath = "";
                string basefolder = "";
                exepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                basefolder = Path.GetDirectoryName(exepath);
                IniFile ini = new IniFile(basefolder + "\\Documents\\UploadPath.ini");
                Username = ini.IniReadValue("Info", "emailid");
                PendingMail objPendingMail = new PendingMail();
                // Fixed ID 1, which does not contain DORTAREN, so sending this mail posts no rule
                // log.
                objPendingMail.ID = "1";
                objPendingMail.ScheduledDateTime = DateTime.Now.ToString();
                objPendingMail.MailFrom = Username;
                objPendingMail.MailTo = Username;
                objPendingMail.MailCC = "";
                objPendingMail.MailBCC = "";
                err.ErrorLog("WriteToPendingXML ErrorAlert MailAttachmentsPath = " + basefolder + "\\Documents");
                if (!string.IsNullOrEmpty(basefolder + "\\Documents\\Log\\ObdaRioErrorAlertLogFile_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"))
                {
                    objPendingMail.MailBodyFormat = "HTML";
                    objPendingMail.MailImportance = "NORMAL";
                    objPendingMail.MailAs = "Attachment";
                    // The file name ends in today's date in yyyyMMdd form under Documents\Log.
                    objPendingMail.MailAttachmentsPath = basefolder + "\\Documents\\Log\\ObdaRioErrorAlertLogFile_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                }
                else
                {
                    objPendingMail.MailBodyFormat = "TEXT";
                    objPendingMail.MailImportance = "NORMAL";
                    objPendingMail.MailAs = "BODY";
                    objPendingMail.MailAttachmentsPath = "";
                }
                objPendingMail.MailSubjet = "ObdaRio Mail Sending Errors";
                // Sent as the paragraph text, and the log file goes along as an attachment because
                // MailAs is Attachment with HTML format.
                objPendingMail.MailBody = "Hello, Please check attached file having issues in sending mails, please do the needful. ";
                objPendingMail.SentOn = "";
                objPendingMail.ZipAttachement = "";
                Boolean status = LXml.insertXmlNode("PendingMail\\PendingMail_ErrorAlert", objPendingMail);
                if (status)
                {
                    err.ErrorLog("WriteToPendingXML ErrorAlertEntry Added Successfully");
                }
                else
                {
                    err.ErrorLog("WriteToPendingXML ErrorAlertEntry Adding Failed");
                }
                // Cleared whether or not the insert reported success. Only an exception leaves the
                // flag set, so the alert is tried again at the end of the next tick.
                flagSendAlertMail = false;
            }
            catch (Exception ex)
            {
                err.ErrorLog("WriteToPendingXML ErrorAlert " + ex.Message);
            }
        }

        #endregion Send MAIL

        protected override void OnStop()
        {
        }

        #region Send WhatsApp

        /// <summary>
        /// Processes the WhatsApp queue: it logs in for a fresh token, archives older result files,
        /// then validates, sends and files each pending item. A sent item moves to Sent, an invalid
        /// or empty number is deleted, and a failed send to a valid number moves to Not Sent. When
        /// no exception escapes, no item stays pending.
        /// </summary>
        private void WHATSAPP()
        {
            try
            {
                err.ErrorLog("Info:- Start Executing WHATSAPP Method");
                // loginWhatsApp updates and returns the same shared object. If login fails, the
                // token from the previous run is kept.
                whatsAppUser = loginWhatsApp();
                zipWhatsAppMessages();
                Boolean flagSend = false;
                Boolean isUploadFlag = false;
                bool isvalidmb = false;

                List<PendingWHATSAPP> objPendingWhatsappLists = LXml.ReadToPendingWHATSAPP();
                if (objPendingWhatsappLists.Count > 0)
                {
                    err.ErrorLog("Info:- WHATSAPP Message Count : " + objPendingWhatsappLists.Count);
                    for (int i = 0; i < objPendingWhatsappLists.Count; i++)
                    {
                        err.ErrorLog("Info - Fetching Data From WHATSAPP XML");
                        // Each item is copied before use so that MediaId and SentDate, which the
                        // helpers set, land on the copy that is filed afterwards.
                        PendingWHATSAPP objPendingWhatsapp = new PendingWHATSAPP();
                        objPendingWhatsapp.ID = objPendingWhatsappLists[i].ID;
                        objPendingWhatsapp.ScheduledDt = objPendingWhatsappLists[i].ScheduledDt;
                        objPendingWhatsapp.Mobile = objPendingWhatsappLists[i].Mobile;
                        objPendingWhatsapp.Template = objPendingWhatsappLists[i].Template;
                        objPendingWhatsapp.Type = objPendingWhatsappLists[i].Type;
                        objPendingWhatsapp.Parameter = objPendingWhatsappLists[i].Parameter;
                        objPendingWhatsapp.Path = objPendingWhatsappLists[i].Path;
                        objPendingWhatsapp.FileName = objPendingWhatsappLists[i].FileName;
                        objPendingWhatsapp.SentDate = objPendingWhatsappLists[i].SentDate;
                        objPendingWhatsapp.FilePathName = objPendingWhatsappLists[i].FilePathName;
                        err.ErrorLog("Info - End of Fetching Data From WHATSAPP XML");

                        // An empty Mobile skips validation and leaves isvalidmb false, so the item
                        // is deleted below as invalid.
                        if (!String.IsNullOrEmpty(objPendingWhatsapp.Mobile))
                        {
                            // validateNumber rethrows its exceptions, so a failure here ends the
                            // whole loop through the outer catch and leaves the remaining items
                            // queued.
                            isvalidmb = validateNumber(objPendingWhatsapp, whatsAppUser);
                            if (isvalidmb)
                            {
                                // send message
                                if (objPendingWhatsapp.Type.ToLower() != "text")
                                {
                                    // Any type other than text, in any letter case, needs an
                                    // upload first. uploadMedia stores the returned media id on
                                    // the item for SendWhatsAppMsgMedia.
                                    isUploadFlag = uploadMedia(objPendingWhatsapp, whatsAppUser);
                                    if (isUploadFlag)
                                    {
                                        flagSend = SendWhatsAppMsgMedia(objPendingWhatsapp, whatsAppUser);
                                    }
                                }
                                else
                                {
                                    flagSend = SendWhatsAppMsgText(objPendingWhatsapp, whatsAppUser);
                                }
                            }
                        }

                        if (flagSend)
                        {
                            err.ErrorLog("Info:- Whats App Sent Flag is True");
                            // A successful item is removed from its source file and written to the
                            // Sent folder with its SentDate.
                            LXml.deleteWHATSAPPXmlNode(objPendingWhatsapp.FilePathName, objPendingWhatsapp);
                            LXml.insertWHATSAPPXmlNode(@"Sent\", objPendingWhatsapp);
                        }
                        else
                        {
                            if (!isvalidmb)
                            {
                                err.ErrorLog("Info:- Invalid Whats App Number : " + objPendingWhatsapp.Mobile + " : ID : " + objPendingWhatsapp.ID);
                                // A number the API reports as invalid is dropped without a copy,
                                // so it is not retried.
                                LXml.deleteWHATSAPPXmlNode(objPendingWhatsapp.FilePathName, objPendingWhatsapp);
                            }
                            else
                            {
                                err.ErrorLog("Info:- Whats App Message Not Sent To : " + objPendingWhatsapp.Mobile + " : ID : " + objPendingWhatsapp.ID);
                                // A valid number whose send failed is kept only as a copy under
                                // Not Sent and is not retried automatically.
                                LXml.insertWHATSAPPXmlNode(@"Not Sent\", objPendingWhatsapp);
                                LXml.deleteWHATSAPPXmlNode(objPendingWhatsapp.FilePathName, objPendingWhatsapp);
                            }
                        }
                        // Reset after every item so one item's result cannot carry into the next.
                        // isUploadFlag is always assigned before it is read.
                        flagSend = false;
                        isvalidmb = false;
                    }
                }
                else
                {
                    err.ErrorLog("error(Mailing):PendingWHATSAPP XMl Empty");
                }
                err.ErrorLog("Info:- End Executing WHATSAPP Method");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(WHATSAPP) :" + ex.ToString());
            }
        }

        #region WhatsApp API

        /// <summary>
        /// Archives older WhatsApp result files. In Not Sent and then Sent, each XML file created
        /// at or before midnight today goes into a new zip named by the current time and is
        /// deleted; files created today stay.
        /// </summary>
        public void zipWhatsAppMessages()
        {
            try
            {
                err.ErrorLog("Info:- Start zipWhatsAppMessages");
                String exepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                String folder = Path.GetDirectoryName(exepath);

                var dirs = new string[] { folder + "\\Documents\\PendingWhatsApp\\Not Sent", folder + "\\Documents\\PendingWhatsApp\\Sent" };
                for (int i = 0; i < dirs.Length; i++)
                {
                    // A missing folder makes GetFiles throw, and the catch below logs it and ends
                    // the method, so a folder later in the list is not archived on that run.
                    if (Directory.GetFiles(dirs[i], "*.xml").Length >= 1)
                    {
                        // The dd-MM-yyyy-HHmmss name gives one zip per folder per run.
                        // ZipArchiveMode.Create throws if a file with that name already exists.
                        String date = DateTime.Now.ToString("dd-MM-yyyy-HHmmss");
                        String zipPath = dirs[i] + "\\" + date + ".zip";
                        String path = dirs[i];
                        // DateTime.Today is midnight at the start of the current day, so only
                        // files created before today, or exactly at midnight, qualify.
                        if (Directory.GetFiles(path, "*.xml").Any(file => new FileInfo(file).CreationTime <= DateTime.Today))
                        {
                            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                            {
                                foreach (String file in Directory.EnumerateFiles(path, "*.xml"))
                                {
                                    FileInfo fi = new FileInfo(file);
                                    if (fi.CreationTime <= DateTime.Today)
                                    {
                                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                                        // Each file is deleted right after its entry is written. A
                                        // file that cannot be read or deleted throws and ends the
                                        // archive pass.
                                        fi.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
                err.ErrorLog("Info:- End zipWhatsAppMessages");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(WHATSAPP) while zipWhatsAppMessages :" + ex.ToString());
            }
        }

        // Login - Start

        private WhatsAppUser loginWhatsApp()
        {
            // Logs in to the WhatsApp endpoint with HTTP Basic auth and an empty POST body, and
            // stores the returned token on the shared whatsAppUser. Failures are logged, and the
            // object comes back unchanged.
            try
            {
                err.ErrorLog("Info:- loginWhatsApp Method Start");
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(whatsAppUser.Endpoint + "/v1/users/login");
                String username = whatsAppUser.Username;
                String password = whatsAppUser.Password;
                // Username and password are joined with a colon, turned into ASCII bytes and then
                // Base64; for example, user u with password p gives dTpw.
                var crd = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.ContentLength = 0;
                httpWebRequest.Headers.Add("Authorization", "Basic " + crd);
                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    string result = streamReader.ReadToEnd();
                    if (result != "")
                    {
                        JObject jArr = JObject.Parse(result);
                        // The token is read by position: the value of the first property in the
                        // first object of the array held by the reply's first property. For
                        // example, {"x":[{"y":"tok"}]} yields tok, and any other shape throws.
                        whatsAppUser.AuthToken = jArr.First.First.First.First.First.ToString();
                        err.ErrorLog("Info:- loginWhatsApp Method End");
                        return whatsAppUser;
                    }
                }
                err.ErrorLog("Info:- loginWhatsApp Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception loginWhatsApp :" + ex.ToString());
            }
            // Returned even after a failure, so callers go on with whatever token the object
            // already held.
            return whatsAppUser;
        }

        // Login - End

        #endregion WhatsApp API

        #region WhatsApp Methods

        private bool validateNumber(PendingWHATSAPP objPendingWhatsapp, WhatsAppUser whatsAppUser)
        {
            // Asks the contacts endpoint whether the number is usable, sending it with a leading
            // plus; for example, digits 123 go out as +123.
            bool flag = false;
            try
            {
                err.ErrorLog("Info:- validateNumber Method Start");
                if (objPendingWhatsapp.Mobile != null)
                {
                    // The loop repeats only while the reply says processing, and it re-sends the
                    // request straight away each time.
                    while (true)
                    {
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create(whatsAppUser.Endpoint + "/v1/contacts/");
                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + whatsAppUser.AuthToken);
                        using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            String jsonText = "";
                            // Create your some json.
                            jsonText = "{\"contacts\": [\"+" + objPendingWhatsapp.Mobile + "\"]}";
                            // Parsing the built text rejects a Mobile value that breaks the JSON,
                            // such as one containing a quote, by throwing.
                            JObject jsonData = JObject.Parse(jsonText);
                            // Serialize & Write
                            streamWriter.Write(jsonData);
                        }
                        using (WebResponse response = httpWebRequest.GetResponse())
                        {
                            StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                            string getresult = streamReader.ReadToEnd();
                            if (getresult != "")
                            {
                                JObject jArr = JObject.Parse(getresult);
                                // flag is set before the status is checked, so a non-empty reply
                                // with a status other than the three below leaves through break
                                // and returns true.
                                flag = true;
                                // The status is read by position: the value of the second property
                                // in the first object of the array held by the first property. For
                                // example, {"x":[{"a":"+123","b":"valid"}]} yields valid.
                                String status = jArr.First.First.First.First.Next.Last.ToString();
                                if (status == "valid")
                                {
                                    return true;
                                }
                                else if (status == "processing")
                                {
                                    continue;
                                }
                                else if (status == "invalid")
                                {
                                    return false;
                                }
                            }
                            // Reached for an empty reply, where flag stays false, or for an
                            // unrecognised status, where flag is already true.
                            break;
                        }
                    }
                }
                else
                {
                    err.ErrorLog("Blank entry./nPlease enter valid entry =>  Mobile No : ");
                }
                err.ErrorLog("Info:- validateNumber Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception validateNumber :" + ex.ToString());
                // Rethrown after logging, unlike the other WhatsApp helpers, so WHATSAPP's outer
                // catch ends the current pass.
                throw;
            }
            return flag;
        }

        /// <summary>
        /// Posts the raw bytes of the file at Path to the media endpoint and stores the returned id
        /// on the item as MediaId. It returns false on any exception or when Path is null.
        /// </summary>
        private bool uploadMedia(PendingWHATSAPP objPendingWhatsapp, WhatsAppUser whatsAppUser)
        {
            bool flag = false;
            try
            {
                err.ErrorLog("Info:- uploadMedia Method Start");
                if (objPendingWhatsapp.Path != null)
                {
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(whatsAppUser.Endpoint + "/v1/media");
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + whatsAppUser.AuthToken);
                    // The content type depends on Type: image sends image/png, document sends
                    // application/pdf, and video sends video/mp4. Any other type sends no content
                    // type.
                    if (objPendingWhatsapp.Type.ToLower() == "image")
                    {
                        httpWebRequest.ContentType = "image/png";
                    }
                    else if (objPendingWhatsapp.Type.ToLower() == "document")
                    {
                        string extension = Path.GetExtension(objPendingWhatsapp.FileName);
                        extension = extension.Replace(".", "");
                        httpWebRequest.ContentType = "application/pdf";
                    }
                    else if (objPendingWhatsapp.Type.ToLower() == "video")
                    {
                        httpWebRequest.ContentType = "video/mp4";
                    }
                    // The whole file is loaded into memory, and ContentLength is set to its size
                    // before the body is written.
                    byte[] data = File.ReadAllBytes(objPendingWhatsapp.Path);
                    httpWebRequest.ContentLength = data.Length;
                    var requestStream = httpWebRequest.GetRequestStream();
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string result = streamReader.ReadToEnd();
                        if (result != "")
                        {
                            JObject jArr = JObject.Parse(result);
                            // The media id is read by the same position as the login token: the
                            // first property's array, its first object, and that object's first
                            // value.
                            objPendingWhatsapp.MediaId = jArr.First.First.First.First.First.ToString();
                            flag = true;
                            err.ErrorLog("Success :- Media File Uploaded : " + objPendingWhatsapp.MediaId + ", For Type : " + objPendingWhatsapp.Type);
                        }
                    }
                }
                else
                {
                    err.ErrorLog("Found blank any entry./nPlease enter Path : ");
                }
                err.ErrorLog("Info:- uploadMedia Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception uploadMedia :" + ex.ToString());
            }
            return flag;
        }

        /// <summary>
        /// Sends a template message for an item of a media type and returns true when the reply is
        /// non-empty. Failures, including JSON that will not parse, are logged and return false.
        /// </summary>
        private bool SendWhatsAppMsgMedia(PendingWHATSAPP objPendingWhatsapp, WhatsAppUser whatsAppUser)
        {
            bool flag = false;
            try
            {
                err.ErrorLog("Info:- SendWhatsAppMsgMedia Method Start");
                if (objPendingWhatsapp.Mobile != null)
                {
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(whatsAppUser.Endpoint + "/v1/messages/");
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + whatsAppUser.AuthToken);
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        String jsonText = "";
                        // Create your some json.
                        if (objPendingWhatsapp.Parameter != null)
                        {
                            // With Parameter set, the text is inserted as-is as the body
                            // parameters, so it has to be JSON array text, and the language is
                            // en_GB. This branch does not use the uploaded MediaId.
                            jsonText = "{\"to\": \"" + objPendingWhatsapp.Mobile + "\",\"type\":\"template\",\"template\":{\"namespace\": \"" + whatsAppUser.Namespace + "\",\"name\": \"" + objPendingWhatsapp.Template.ToString() + "\",\"language\":{\"policy\": \"deterministic\",\"code\": \"en_GB\" },\"components\": [{\"type\": \"body\",\"parameters\": " + objPendingWhatsapp.Parameter + "}]}}";
                        }
                        else
                        {
                            // Without Parameter, the uploaded file goes out as a header component
                            // whose type key is the item's Type, carrying MediaId and FileName,
                            // with language en.
                            jsonText = "{\"to\": \"" + objPendingWhatsapp.Mobile + "\",\"type\":\"template\",\"template\":{\"namespace\": \"" + whatsAppUser.Namespace + "\",\"name\": \"" + objPendingWhatsapp.Template.ToString() + "\",\"language\":{\"policy\": \"deterministic\",\"code\": \"en\" },\"components\": [{\"type\": \"header\",\"parameters\":[{ \"type\": \"" + objPendingWhatsapp.Type + "\", \"" + objPendingWhatsapp.Type + "\": { \"id\": \"" + objPendingWhatsapp.MediaId + "\", \"filename\": \"" + objPendingWhatsapp.FileName + "\" } }]}]}}";
                        }
                        // Parsing the concatenated text throws on any value that breaks the JSON.
                        // The catch below turns that into a false result.
                        JObject jsonData = JObject.Parse(jsonText);
                        // Serialize & Write
                        streamWriter.Write(jsonData);
                    }
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string getresult = streamReader.ReadToEnd();
                        // Any non-empty reply counts as sent; its content is not inspected.
                        if (getresult != "")
                        {
                            // SentDate is stored as dd-MM-yyyy HH:mm:ss text and goes with the
                            // item into the Sent store.
                            objPendingWhatsapp.SentDate = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                            flag = true;
                        }
                    }
                }
                else
                {
                    err.ErrorLog("Do not blank any entry./nPlease enter valid entry =>  Mobile No : ");
                }
                err.ErrorLog("Info:- SendWhatsAppMsgMedia Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception SendWhatsAppMsgMedia :" + ex.ToString());
            }
            return flag;
        }

        /// <summary>
        /// Sends a template message without media. With Parameter, the template gets body
        /// parameters from the raw JSON array text; without it, only the template name and language
        /// are sent.
        /// </summary>
        private bool SendWhatsAppMsgText(PendingWHATSAPP objPendingWhatsapp, WhatsAppUser whatsAppUser)
        {
            bool flag = false;
            try
            {
                err.ErrorLog("Info:- SendWhatsAppMsgText Method Start");
                if (objPendingWhatsapp.Mobile != null)
                {
                    // ServicePointManager.Expect100Continue is process-wide, so this also affects
                    // later requests from other methods until SendTelegram sets it back to true.
                    ServicePointManager.Expect100Continue = false;
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(whatsAppUser.Endpoint + "/v1/messages");
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + whatsAppUser.AuthToken);
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        String jsonText = "";
                        // Create your some json.
                        if (objPendingWhatsapp.Parameter != null)
                        {
                            jsonText = "{\"to\": \"" + objPendingWhatsapp.Mobile + "\",\"type\":\"template\",\"template\":{\"namespace\": \"" + whatsAppUser.Namespace + "\",\"name\": \"" + objPendingWhatsapp.Template.ToString() + "\",\"language\":{\"policy\": \"deterministic\",\"code\": \"en\" },\"components\": [{\"type\": \"body\",\"parameters\": " + objPendingWhatsapp.Parameter + "}]}}";
                        }
                        else
                        {
                            jsonText = "{\"to\": \"" + objPendingWhatsapp.Mobile + "\",\"type\":\"template\",\"template\":{\"namespace\": \"" + whatsAppUser.Namespace + "\",\"name\": \"" + objPendingWhatsapp.Template.ToString() + "\",\"language\":{\"policy\": \"deterministic\",\"code\": \"en\" }}}";
                        }
                        JObject jsonData = JObject.Parse(jsonText);
                        // Serialize & Write
                        streamWriter.Write(jsonData);
                    }
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string getresult = streamReader.ReadToEnd();
                        if (getresult != "")
                        {
                            objPendingWhatsapp.SentDate = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                            flag = true;
                        }
                    }
                }
                else
                {
                    err.ErrorLog("Do not blank any entry./nPlease enter valid entry =>  Mobile No : ");
                }
                err.ErrorLog("Info:- SendWhatsAppMsgText Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception SendWhatsAppMsgText :" + ex.ToString());
            }
            return flag;
        }

        #endregion WhatsApp Methods

        #endregion Send WhatsApp

        #region Send SMS

        /// <summary>
        /// Sends each pending SMS to every comma-separated number in Mobile. The item is filed as
        /// sent only when every non-empty number succeeded. For example, 111,222 makes two calls;
        /// if either fails, the record stays pending and both numbers are sent again on a later
        /// tick.
        /// </summary>
        private void SMS()
        {
            try
            {
                err.ErrorLog("Info:- Start Executing SMS Method");
                // Created once per run, so the [SMS] section of the INI file is read again on
                // every tick.
                SMSSetting smsSetting = new SMSSetting();
                Boolean flagSend = false;
                List<PendingSMS> objPendingSMSs = LXml.ReadToPendingSMS();
                if (objPendingSMSs.Count > 0)
                {
                    for (int i = 0; i < objPendingSMSs.Count; i++)
                    {
                        err.ErrorLog("Info - Fetching Data From SMS XML");
                        // Both result flags are reset for each item. An item with an empty Mobile
                        // never sets flagSend, so it stays pending.
                        flagSend = false;
                        bool allSent = true;
                        PendingSMS objPendingSMS = new PendingSMS();
                        objPendingSMS.ID = objPendingSMSs[i].ID;
                        objPendingSMS.Message = objPendingSMSs[i].Message;
                        objPendingSMS.Mobile = objPendingSMSs[i].Mobile;
                        objPendingSMS.TemplateId = objPendingSMSs[i].TemplateId;
                        objPendingSMS.Flag = objPendingSMSs[i].Flag;
                        objPendingSMS.Date = objPendingSMSs[i].Date;
                        objPendingSMS.SchedulerDt = objPendingSMSs[i].SchedulerDt;
                        objPendingSMS.PendingFlag = objPendingSMSs[i].PendingFlag;
                        objPendingSMS.ExpiryDate = objPendingSMSs[i].ExpiryDate;
                        objPendingSMS.FilePathName = objPendingSMSs[i].FilePathName;
                        err.ErrorLog("Info - End of Fetching Data From SMS XML");
                        if (!String.IsNullOrEmpty(objPendingSMS.Mobile))
                        {
                            string[] Mobiles = objPendingSMS.Mobile.Split(',');
                            foreach (string Mb in Mobiles)
                            {
                                if (!String.IsNullOrEmpty(Mb))
                                {
                                    flagSend = SendSMS(Mb, objPendingSMS.TemplateId, objPendingSMS.Message, smsSetting);
                                    // allSent starts true for each item and turns false at the
                                    // first failed number, while flagSend reflects only the last
                                    // number tried.
                                    allSent = allSent && flagSend;
                                }
                            }
                        }
                        if (flagSend && allSent)
                        {
                            err.ErrorLog("Info:- SMS Flag is True");
                            // On success the node is removed from its source file, and a copy with
                            // Flag TRUE and PendingFlag FALSE goes to SMSSent.
                            LXml.deleteSMSXmlNode(objPendingSMS.FilePathName, objPendingSMS);
                            objPendingSMS.Flag = "TRUE";
                            objPendingSMS.PendingFlag = "FALSE";
                            LXml.insertSMSXmlNode("SMSSent", objPendingSMS);
                        }
                        else
                        {
                            err.ErrorLog("Info:- SMS Flag is False");
                            objPendingSMS.PendingFlag = "TRUE";
                            // On failure the record is updated in place in PendingSMS with
                            // PendingFlag TRUE instead of being moved.
                            LXml.updateSMSXmlNode("PendingSMS", objPendingSMS);
                        }
                    }
                }
                err.ErrorLog("Info:- End Executing SMS Method");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(SMS) :" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends one SMS with an HTTP GET whose query string carries all the gateway settings. It
        /// returns true whenever the reply body is non-empty, without inspecting it.
        /// </summary>
        private bool SendSMS(string valideMbNo, string templateId, string msg, SMSSetting smsSetting)
        {
            bool flag = false;
            try
            {
                err.ErrorLog("Info:- SendSMS Method Start");
                String url = smsSetting.URL + "?API_Key=" + smsSetting.ApiKey;
                // A null number or an empty message skips the request and returns false.
                if (valideMbNo != null && msg != "")
                {
                    // Only Message is URL-encoded. The number, template id and INI values are
                    // appended exactly as they are.
                    url = url + "&Message=" + WebUtility.UrlEncode(msg);
                    url = url + "&SenderID=" + smsSetting.SenderID + "&RouteId=" + smsSetting.RouteId;
                    url = url + "&MobileNos=" + valideMbNo;
                    // ScheduleDate is today's date in dd-MMM-yyyy form, and the month abbreviation
                    // follows the current culture.
                    url = url + "&SMSContentType=" + smsSetting.SMSContentType + "&ScheduleDate=" + DateTime.Today.ToString("dd-MMM-yyyy");
                    url = url + "&PE_ID=" + smsSetting.PEID + "&DLTTemplateId=" + templateId;
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.Method = "GET";
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string result = streamReader.ReadToEnd();
                        if (!String.IsNullOrEmpty(result))
                        {
                            flag = true;
                        }
                    }

                }
                else
                {
                    err.ErrorLog("Do not blank any entry./nPlease enter valid entry =>  Mobile No :  Message : ");
                }
                err.ErrorLog("Info:- SendSMS Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception SMS :" + ex.ToString());
            }
            return flag;
        }

        #endregion Send SMS

        #region Send Telegram

        /// <summary>
        /// Sends one Telegram message by appending the token to the [Telegram] URL from the INI
        /// file, then /sendMessage with chat_id and the URL-encoded text. Success means the reply
        /// text contains true anywhere.
        /// </summary>
        private bool SendTelegram(string chatid, string Tokenid, string msg)
        {
            bool flag = false;
            string folder = "";
            string exePath = "";
            try
            {
                err.ErrorLog("Info:- SendTelegram Method Start");
                exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                folder = Path.GetDirectoryName(exePath);
                // A null chat id, an empty message or an empty token skips the request and returns
                // false.
                if (chatid != null && msg != "" && !String.IsNullOrEmpty(Tokenid))
                {
                    // The INI file is read on every call, so one item sent to several chats and
                    // tokens reads it once per pair.
                    IniFile ini = new IniFile(folder + "\\Documents\\UploadPath.ini");
                    string url = ini.IniReadValue("Telegram", "URL");
                    url += Tokenid;
                    url = url + "/sendMessage?chat_id=" + chatid + "&text=" + WebUtility.UrlEncode(msg);
                    // For SSL Certificate
                    ServicePointManager.Expect100Continue = true;
                    // Both ServicePointManager settings are process-wide. Limiting
                    // SecurityProtocol to TLS 1.2 applies to every later HttpWebRequest in the
                    // process, including the mail, WhatsApp and SMS calls.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.Method = "POST";
                    using (WebResponse response = httpWebRequest.GetResponse())
                    {
                        StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string result = streamReader.ReadToEnd();
                        // A plain substring test: any reply whose text includes true is counted as
                        // sent.
                        if (result.Contains("true"))
                        {
                            flag = true;
                        }
                    }
                }
                else
                {
                    err.ErrorLog("Do not blank any entry./nPlease enter valid entry =>  chatid :  Message : ");
                }
                err.ErrorLog("Info:- SendTelegram Method End");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception SendTelegram : Error in sending Telegram Inserted a Not Sent Telegram Entry for below error");
                err.ErrorLog("Exception SendTelegram : " + ex.ToString());
            }
            return flag;
        }

        /// <summary>
        /// Sends each pending Telegram item to every chat id using every token, so CHATID c1,c2
        /// with TOKENID t1 makes two calls. Success requires every call to succeed, as in SMS.
        /// </summary>
        private void Telegram()
        {
            try
            {
                err.ErrorLog("Info:- Start Executing Telegram Method");
                Boolean flagSend = false;
                List<PenddingTelegram> objPendingTele = LXml.ReadToPendingTelegram();
                if (objPendingTele.Count > 0)
                {
                    err.ErrorLog("Info:- Telegram Count " + objPendingTele.Count);
                    for (int i = 0; i < objPendingTele.Count; i++)
                    {
                        err.ErrorLog("Info - Fetching Data From Telegram XML");
                        flagSend = false;
                        bool allSent = true;
                        // Each item is copied before use, so changing FLAG and PENDINGFLAG affects
                        // only the copy that is filed.
                        PenddingTelegram objPendingTeleg = new PenddingTelegram();
                        objPendingTeleg.TelegramID = objPendingTele[i].TelegramID;
                        objPendingTeleg.MESSAGE = objPendingTele[i].MESSAGE;
                        objPendingTeleg.MOBILE = objPendingTele[i].MOBILE;
                        objPendingTeleg.FLAG = objPendingTele[i].FLAG;
                        objPendingTeleg.DATE = objPendingTele[i].DATE;
                        objPendingTeleg.SCHEDULERDATE = objPendingTele[i].SCHEDULERDATE;
                        objPendingTeleg.PENDINGFLAG = objPendingTele[i].PENDINGFLAG;
                        objPendingTeleg.EXPIRYDATE = objPendingTele[i].EXPIRYDATE;
                        objPendingTeleg.TOKENID = objPendingTele[i].TOKENID;
                        objPendingTeleg.CHATID = objPendingTele[i].CHATID;
                        objPendingTeleg.FilePathName = objPendingTele[i].FilePathName;
                        err.ErrorLog("Info - End of Fetching Data From SMS XML");

                        if (!String.IsNullOrEmpty(objPendingTeleg.CHATID))
                        {
                            string[] CHATIDS = objPendingTeleg.CHATID.Split(',');
                            // TOKENID is split even though only CHATID was checked for emptiness.
                            string[] TOKENIDS = objPendingTeleg.TOKENID.Split(',');
                            foreach (string Chat in CHATIDS)
                            {
                                if (!String.IsNullOrEmpty(Chat))
                                {
                                    foreach (string Token in TOKENIDS)
                                    {
                                        if (!String.IsNullOrEmpty(Token))
                                        {
                                            flagSend = SendTelegram(Chat, Token, objPendingTeleg.MESSAGE);
                                            allSent = allSent && flagSend;
                                        }
                                    }
                                }
                            }

                        }
                        // flagSend holds the last call's result and allSent holds whether every
                        // call succeeded. An item with no chat ids has neither set, so it is
                        // treated as not sent.
                        if (flagSend && allSent)
                        {
                            err.ErrorLog("Info:- TELEGRAM Flag is True");
                            // A sent item is removed from its source file and written under
                            // Sent\TelegramSent with FLAG TRUE.
                            LXml.deleteTeleNode(objPendingTeleg.FilePathName, objPendingTeleg);
                            objPendingTeleg.FLAG = "TRUE";
                            objPendingTeleg.PENDINGFLAG = "FALSE";
                            LXml.insertteleXmlNode(@"Sent\TelegramSent", objPendingTeleg);
                        }
                        else
                        {
                            err.ErrorLog("Info:- Telegram Not Sent");
                            objPendingTeleg.PENDINGFLAG = "TRUE";
                            // The pending node is left where it is, so the item is read again next
                            // tick, and each further failure adds another NotSent copy.
                            LXml.insertteleXmlNode(@"NotSent\TelegramNotSent", objPendingTeleg);
                        }
                    }
                }
                err.ErrorLog("Info:- End Executing TELEGRAM Method");
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(TELEGRAM) :" + ex.ToString());
            }
        }

        #endregion Send Telegram

        /// <summary>
        /// One delivery pass. It reads the emailsmsstatus selector from UploadPath.ini on every
        /// tick, so switching channels needs no restart, and it then queues an alert mail if a mail
        /// send failed during the pass.
        /// </summary>
        public void callingService()
        {
            try
            {
                String emailsmsstatus;
                string exepath = "";
                string basefolder = "";
                exepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                basefolder = Path.GetDirectoryName(exepath);
                IniFile ini = new IniFile(basefolder + "\\Documents\\UploadPath.ini");
                emailsmsstatus = ini.IniReadValue("Info", "emailsmsstatus");
                // Matching ignores case. BOTH runs all four channels in the order WhatsApp, SMS,
                // mail, Telegram, and any other value, including empty, does nothing.
                switch (emailsmsstatus.ToUpper())
                {
                    case "WHATSAPP":
                        err.ErrorLog("Info:- Call only WhatsApp");
                        WHATSAPP();
                        break;

                    case "SMS":
                        err.ErrorLog("Info:- Call only SMS");
                        SMS();
                        break;

                    case "TELEGRAM":
                        err.ErrorLog("Info:- Call only TELEGRAM");
                        Telegram();
                        break;

                    case "MAIL":
                        err.ErrorLog("Info:- Call only Mail");
                        Mailing();
                        break;

                    case "BOTH":
                        err.ErrorLog("Info:- Call Both");
                        WHATSAPP();
                        SMS();
                        Mailing();
                        Telegram();
                        break;
                    default:
                        break;
                } // end switch
                // To send alert mail if mail fails to send
                if (flagSendAlertMail)
                {
                    // Checked after the channels have run, so failures from this tick's Mailing
                    // are covered. Only SenMail sets the flag, so it can be raised only on ticks
                    // that ran mail.
                    WriteToPendingXML();
                }
            }
            catch (Exception ex)
            {
                // The channel methods catch their own exceptions, so this mostly covers reading
                // the INI file and the selector.
                err.ErrorLog("Exception(callingService Method) :" + ex.ToString());
            }
        }
    }//class
} //namespace
