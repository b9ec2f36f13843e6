/*
 * Runs the SMS, Telegram and "both" modes of the service for one cycle each, with queue files
 * written by hand under PendingSMS and PendingTelegram. Each test sets emailsmsstatus itself,
 * after the constructor's Clear and Reset. The queued text is XML-escaped, and the servers are
 * expected to receive it unescaped, with one request per number or chat. A full success removes
 * the queue file and files the item as sent. A partial failure keeps it queued as pending.
 */
using System.IO;
using System.Linq;
using Xunit;
using PendingMail = ObdaRio.ObdaRioService.PendingMail;

namespace ObdaRio.Tests
{
    /// <summary>The SMS and Telegram jobs, and BOTH, one cycle at a time, against the stand-ins.</summary>
    [Collection("Documents")]
    public class SmsTelegramTests
    {
        private readonly StandIns standIns;
        private readonly ImportXmlData queues = new ImportXmlData();

        public SmsTelegramTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Clear();
            ServiceFolder.Reset();
        }

        /// <summary>
        /// Writes one SMS whose Mobile holds comma-separated numbers, and returns the path so tests
        /// can check that the file is removed.
        /// </summary>
        private static string QueueSms(string mobiles)
        {
            return ServiceFolder.Write(Path.Combine("PendingSMS", "Reminders.xml"),
                "<Messages><PendingSMS><ID>1</ID><Message>See you at 5 &amp; bring 2+2</Message><Mobile>" + mobiles + "</Mobile><TemplateId>1007</TemplateId></PendingSMS></Messages>");
        }

        /// <summary>
        /// Both the CHATID and the TOKENID lists are comma-separated.
        /// </summary>
        private static string QueueTelegram(string chats, string token)
        {
            return ServiceFolder.Write(Path.Combine("PendingTelegram", "Alerts.xml"),
                "<Messages><PenddingTelegram><TelegramID>1</TelegramID><MESSAGE>Back up &amp; running 2+2</MESSAGE><CHATID>" + chats + "</CHATID><TOKENID>" + token + "</TOKENID></PenddingTelegram></Messages>");
        }

        [Fact]
        public void SmsIsSentToEachNumberAndMovedToSmsSent()
        {
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "SMS");
            string queued = QueueSms("919800000001,919800000002");

            new ObdaRioService().callingService();

            string[] accepted = standIns.Accepted("sms");
            // The list "919800000001,919800000002" gives two requests, in list order.
            Assert.Equal(2, accepted.Length);
            Assert.Contains("MobileNos=919800000001", accepted[0]);
            Assert.Contains("MobileNos=919800000002", accepted[1]);
            // "&amp;" arrives as "&", and "+" arrives unchanged.
            Assert.Contains("Message=See you at 5 & bring 2+2", accepted[1]);
            Assert.Contains("DLTTemplateId=1007", accepted[1]);
            Assert.False(File.Exists(queued));
            // The sent filing marks Flag TRUE and PendingFlag FALSE.
            Assert.Contains("<Flag>TRUE</Flag>", ServiceFolder.Read("SMSSent.xml"));
            Assert.Contains("<PendingFlag>FALSE</PendingFlag>", ServiceFolder.Read("SMSSent.xml"));
        }

        [Fact]
        public void SmsFailedForOneNumberStaysQueuedAsPending()
        {
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "SMS");
            // "12AB" fails, while the second number is still sent.
            QueueSms("12AB,919800000001");

            new ObdaRioService().callingService();

            Assert.Contains("MobileNos=919800000001", standIns.Accepted("sms").Single());
            // The item stays queued with PendingFlag TRUE, and SMSSent.xml is not written. Read
            // gives "" for a missing file.
            Assert.Equal("TRUE", queues.ReadToPendingSMS().Single().PendingFlag);
            Assert.Equal("", ServiceFolder.Read("SMSSent.xml"));
        }

        [Fact]
        public void TelegramIsSentToEachChatAndFiledAsSent()
        {
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "TELEGRAM");
            // Two chats with one bot token give two requests.
            string queued = QueueTelegram("1001,1002", "4242:obdario-bot");

            new ObdaRioService().callingService();

            string[] accepted = standIns.Accepted("telegram");
            Assert.Equal(2, accepted.Length);
            // The chat id goes out as a JSON number, not a string.
            Assert.Contains("\"id\":1001", accepted[0]);
            Assert.Contains("\"text\":\"Back up & running 2+2\"", accepted[1]);
            Assert.False(File.Exists(queued));
            // Telegram filings go under PendingTelegram/Sent, not beside the SMS filing.
            string filed = ServiceFolder.Read(Path.Combine("PendingTelegram", "Sent", "TelegramSent.xml"));
            Assert.Contains("<FLAG>TRUE</FLAG>", filed);
            Assert.Contains("<PENDINGFLAG>FALSE</PENDINGFLAG>", filed);
        }

        [Fact]
        public void TelegramFailedForOneBotIsCopiedToNotSent()
        {
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "TELEGRAM");
            // One chat with two tokens: the unknown bot fails and the other succeeds, so one
            // request is accepted.
            QueueTelegram("1001", "9999:unknown-bot,4242:obdario-bot");

            new ObdaRioService().callingService();

            Assert.Single(standIns.Accepted("telegram"));
            // A copy flagged PENDINGFLAG TRUE goes to NotSent, while the original item stays in
            // the queue.
            Assert.Contains("<PENDINGFLAG>TRUE</PENDINGFLAG>", ServiceFolder.Read(Path.Combine("PendingTelegram", "NotSent", "TelegramNotSent.xml")));
            Assert.Equal("1", queues.ReadToPendingTelegram().Single().TelegramID);
        }

        [Fact]
        public void BothRunsWhatsAppSmsMailAndTelegramInThatOrder()
        {
            // The value "both" is lower case here.
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "both");
            ServiceFolder.Write(Path.Combine("PendingWhatsApp", "Offers.xml"),
                "<Messages><PendingWHATSAPP><ID>1</ID><Mobile>919800000001</Mobile><Template>offer</Template><Type>text</Type></PendingWHATSAPP></Messages>");
            QueueSms("919800000001");
            queues.insertXmlNode(@"PendingMail\Queued", new PendingMail { ID = "M1", MailFrom = "sender@localhost", MailTo = "first@localhost" });
            QueueTelegram("1001", "4242:obdario-bot");

            new ObdaRioService().callingService();

            // Every accepted file across all kinds is sorted by file name and mapped to its
            // folder, the kind. The check below relies on those names sorting in arrival order
            // across kinds.
            string[] kinds = Directory.GetFiles(standIns.Outbox, "*", SearchOption.AllDirectories)
                .OrderBy(Path.GetFileName).Select(f => Path.GetFileName(Path.GetDirectoryName(f))).ToArray();
            Assert.Equal(new[] { "whatsapp", "sms", "mail", "telegram" }, kinds);
        }
    }
}
