/*
 * Drives the mail job through one or two calls of ObdaRioService.callingService per test. Each
 * test queues PendingMail items with ImportXmlData and reads back what the mail server run by
 * StandIns accepted. The constructor empties the outbox, resets the Documents folder and sets
 * emailsmsstatus to MAIL, in that order, so each test starts with no queues and the shipped
 * settings. The assertions then check three things the cycle leaves behind: the accepted messages,
 * the items still pending in the queue, and the MailSent.xml and alert log files.
 */
using System.IO;
using System.Linq;
using Xunit;
using PendingMail = ObdaRio.ObdaRioService.PendingMail;

namespace ObdaRio.Tests
{
    /// <summary>The mail job (emailsmsstatus=MAIL), one cycle at a time, against the stand-ins.</summary>
    [Collection("Documents")]
    public class MailTests
    {
        /// <summary>
        /// Shared by every test in the Documents collection, so the outbox keeps earlier tests'
        /// mail unless Clear is called, as the constructor does.
        /// </summary>
        private readonly StandIns standIns;
        /// <summary>
        /// The same instance both queues the mail and reads back what is still pending after a
        /// cycle.
        /// </summary>
        private readonly ImportXmlData queues = new ImportXmlData();

        public MailTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Clear();
            ServiceFolder.Reset();
            // This must come after Reset, because Reset copies the shipped UploadPath.ini over any
            // earlier change.
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "MAIL");
        }

        /// <summary>
        /// The subject and body carry the id, so an assertion such as "Subject: Subject M1" tells
        /// which queued mail a message came from.
        /// </summary>
        private static PendingMail Mail(string id, string to)
        {
            return new PendingMail { ID = id, MailFrom = "sender@localhost", MailTo = to, MailSubjet = "Subject " + id, MailBody = "Body " + id };
        }

        private void Queue(params PendingMail[] mails)
        {
            foreach (PendingMail mail in mails)
            {
                // Every mail goes into the same PendingMail/Queued.xml file, in the order given.
                queues.insertXmlNode(@"PendingMail\Queued", mail);
            }
        }

        [Fact]
        public void MailIsSentWithIniSettingsAndFiledAsSent()
        {
            PendingMail mail = Mail("M1", "first@localhost; second@localhost");
            // The test expects a Cc header of both addresses joined by ", ". The mixed separators
            // and the trailing comma must not add an empty recipient.
            mail.MailCC = "copy@localhost;copy2@localhost,";
            mail.MailBCC = "hidden@localhost;";
            // Importance High is expected to show up in the sent message as "Priority: urgent".
            mail.MailImportance = "High";
            Queue(mail);

            new ObdaRioService().callingService();

            // Single also checks that two To recipients give one message, not one per address.
            string sent = standIns.Accepted("mail").Single();
            Assert.Contains("From: sender@localhost", sent);
            Assert.Contains("first@localhost", sent);
            Assert.Contains("second@localhost", sent);
            Assert.Contains("Cc: copy@localhost, copy2@localhost", sent);
            Assert.Contains("Subject: Subject M1", sent);
            Assert.Contains("Body M1", sent);
            Assert.Contains("Priority: urgent", sent);
            // A sent item leaves the pending queue and is filed in MailSent.xml with a SentOn
            // element.
            Assert.Empty(queues.ReadToPendingXml());
            Assert.Contains("<SentOn>", ServiceFolder.Read("MailSent.xml"));
            Assert.Contains("<ID>M1</ID>", ServiceFolder.Read("MailSent.xml"));
        }

        [Fact]
        public void MailIsSentWithSmtpSettingsFromTheDatabase()
        {
            // One pooled connection at most: each mail's settings query must give it back.
            ServiceFolder.SetIni("UploadPath.ini", "ConnectionString", "Server=127.0.0.1,14330;Database=ObdaRio;User Id=obdario;Password=obdario-sql;Max Pool Size=1;Connect Timeout=3;");
            // The ini values are set so that sending with them would fail. Both mails still
            // arrive, which shows the SMTP settings came from the database.
            ServiceFolder.SetIni("UploadPath.ini", "smtpport", "1");
            ServiceFolder.SetIni("UploadPath.ini", "emailpwd", "wrong");
            Queue(Mail("M1", "first@localhost"), Mail("M2", "first@localhost"));

            new ObdaRioService().callingService();

            string[] sent = standIns.Accepted("mail");
            // With Max Pool Size=1, the second mail's settings query only succeeds if the first
            // one gave its connection back.
            Assert.Equal(2, sent.Length);
            // Accepted sorts by file name, so sent[0] being M1 shows the queue order was kept.
            Assert.Contains("Subject: Subject M1", sent[0]);
            Assert.Empty(queues.ReadToPendingXml());
        }

        [Fact]
        public void FailedSendIsAlertedAndTheAlertMailSentNextCycle()
        {
            // The wrong password makes the only send fail in the first cycle.
            ServiceFolder.SetIni("UploadPath.ini", "emailpwd", "wrong");
            Queue(Mail("M1", "first@localhost"));
            ObdaRioService service = new ObdaRioService();

            service.callingService();

            Assert.Empty(standIns.Accepted("mail"));
            // The alert log file name carries today's date as yyyyMMdd.
            Assert.Contains("(SenMail)Failure sending To mail ID :first@localhost",
                ServiceFolder.Read(Path.Combine("Log", "ObdaRioErrorAlertLogFile_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt")));
            Assert.DoesNotContain("<ID>M1</ID>", ServiceFolder.Read("MailSent.xml"));
            // The failed mail stays queued for the next cycle and is not filed as sent.
            Assert.Contains(queues.ReadToPendingXml(), mail => mail.ID == "M1");
            // The failure also queues exactly one extra alert mail in a PendingMail_ErrorAlert.xml
            // file.
            PendingMail alert = queues.ReadToPendingXml().Single(mail => mail.ID != "M1");
            Assert.Equal("obdario@localhost", alert.MailTo);
            Assert.EndsWith("PendingMail_ErrorAlert.xml", alert.FilePathName);

            // The same service instance is used again once the password is restored. The second
            // cycle then sends both M1 and the alert.
            ServiceFolder.SetIni("UploadPath.ini", "emailpwd", "obdario-smtp");
            service.callingService();

            string[] sent = standIns.Accepted("mail");
            Assert.Equal(2, sent.Length);
            string alertSent = sent.Single(mail => mail.Contains("Subject: ObdaRio Mail Sending Errors"));
            // The alert mail names the alert log file.
            Assert.Contains("ObdaRioErrorAlertLogFile_", alertSent);
            Assert.Empty(queues.ReadToPendingXml());
        }

        [Fact]
        public void NoReplyMailIsSentFromEmailidWithoutCredentials()
        {
            ServiceFolder.SetIni("UploadPath.ini", "noreplymail", "true");
            // Even with a wrong password the mail goes out, from the ini's emailid address rather
            // than the mail's MailFrom.
            ServiceFolder.SetIni("UploadPath.ini", "emailpwd", "wrong");
            Queue(Mail("M1", "first@localhost"));

            new ObdaRioService().callingService();

            Assert.Contains("From: obdario@localhost", standIns.Accepted("mail").Single());
        }

        [Fact]
        public void HtmlFileIsTheBodyOrFilesAreAttached()
        {
            // Write returns the full path, which the service reads as an attachment path.
            string page = ServiceFolder.Write("page.html", "<h1>From the file</h1>");
            string report = ServiceFolder.Write("report.txt", "report");
            PendingMail asBody = Mail("M1", "first@localhost");
            // With HTML format and MailAs Body, the file's content becomes the body and the file
            // is not attached, so its name never appears.
            asBody.MailBodyFormat = "HTML";
            asBody.MailAs = "Body";
            asBody.MailAttachmentsPath = page;
            PendingMail asAttachments = Mail("M2", "first@localhost");
            asAttachments.MailBodyFormat = "TEXT";
            asAttachments.MailAs = "Attachment";
            // Two paths joined by ", " are both attached. Each one shows up as a name= part in the
            // message.
            asAttachments.MailAttachmentsPath = page + ", " + report;
            Queue(asBody, asAttachments);

            new ObdaRioService().callingService();

            string[] sent = standIns.Accepted("mail");
            Assert.Contains("<h1>From the file</h1>", sent[0]);
            Assert.DoesNotContain("page.html", sent[0]);
            Assert.Contains("name=page.html", sent[1]);
            Assert.Contains("name=report.txt", sent[1]);
        }

        [Fact]
        public void OnlyDortarenMailPostsItsRuleLog()
        {
            // The test expects this id's mail to post a rule log with MailRuleID 7, while M2 posts
            // none.
            Queue(Mail("DORTAREN_7_1", "first@localhost"), Mail("M2", "first@localhost"));

            new ObdaRioService().callingService();

            Assert.Equal(2, standIns.Accepted("mail").Length);
            Assert.Contains("\"MailRuleID\":\"7\"", standIns.Accepted("mailrulelog").Single());
        }

        [Fact]
        public void RawMailIsMovedIntoThePendingQueueForTheNextCycle()
        {
            Queue(Mail("M1", "first@localhost"));
            // The queued file is copied into PendingMailRaw, so the same mail exists both queued
            // and raw.
            File.Copy(Path.Combine(ServiceFolder.Documents, "PendingMail", "Queued.xml"), Path.Combine(ServiceFolder.Documents, "PendingMailRaw", "Raw.xml"));
            ObdaRioService service = new ObdaRioService();

            service.callingService();

            Assert.Empty(Directory.GetFiles(Path.Combine(ServiceFolder.Documents, "PendingMailRaw"), "*.xml"));
            // The first cycle sends the queued mail and moves the raw file into the pending queue,
            // renamed with a seven-digit suffix.
            Assert.Matches(@"Raw_\d{7}\.xml$", queues.ReadToPendingXml().Single().FilePathName);

            // The second cycle sends the moved mail, giving two accepted in all.
            service.callingService();

            Assert.Equal(2, standIns.Accepted("mail").Length);
            Assert.Empty(queues.ReadToPendingXml());
        }
    }
}
