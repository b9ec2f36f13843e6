/*
 * Runs the WhatsApp job for one cycle on a hand-written PendingWhatsApp/Offers.xml. After a cycle
 * the queue file is gone, and its items appear in a file of the same name under Sent or "Not
 * Sent", depending on the outcome. Filed reads that filing, giving "" if it does not exist. The
 * constructor clears the outbox, resets Documents and sets emailsmsstatus to WHATSAPP. The
 * credentials test repeats that reset partway through.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ObdaRio.Tests
{
    /// <summary>The WhatsApp job (emailsmsstatus=WHATSAPP), one cycle at a time, against the stand-in.</summary>
    [Collection("Documents")]
    public class WhatsAppTests
    {
        private readonly StandIns standIns;
        private readonly string sent = Path.Combine(ServiceFolder.Documents, "PendingWhatsApp", "Sent");
        /// <summary>
        /// The folder name contains a space.
        /// </summary>
        private readonly string notSent = Path.Combine(ServiceFolder.Documents, "PendingWhatsApp", "Not Sent");

        public WhatsAppTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Clear();
            ServiceFolder.Reset();
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "WHATSAPP");
        }

        private static string Message(string id, string mobile, string type, string more)
        {
            // more is appended as raw XML, so callers pass whole elements such as Parameter or
            // Path.
            return "<PendingWHATSAPP><ID>" + id + "</ID><Mobile>" + mobile + "</Mobile><Template>offer</Template><Type>" + type + "</Type>" + more + "</PendingWHATSAPP>";
        }

        private static string Queue(params string[] messages)
        {
            return ServiceFolder.Write(Path.Combine("PendingWhatsApp", "Offers.xml"), "<Messages>" + string.Concat(messages) + "</Messages>");
        }

        private static string Filed(string folder)
        {
            string file = Path.Combine(folder, "Offers.xml");
            // "" when the file does not exist, so tests can assert that nothing was filed.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void TextAndMediaMessagesAreSentAndFiledUnderSent()
        {
            // The file's text lets the upload request be recognised by its body.
            string image = ServiceFolder.Write("offer.png", "PNG image");
            string queued = Queue(
                Message("1", "919800000001", "text", "<Parameter>[{\"type\":\"text\",\"text\":\"Asha\"}]</Parameter>"),
                Message("2", "919800000002", "image", "<Path>" + image + "</Path><FileName>offer.png</FileName>"));

            new ObdaRioService().callingService();

            string[] accepted = standIns.Accepted("whatsapp");
            // Two messages make three requests: one for the text message, then the media upload
            // carrying the raw file content, then the image message.
            Assert.Equal(3, accepted.Length);
            Assert.Contains("\"to\": \"919800000001\"", accepted[0]);
            Assert.Contains("\"text\": \"Asha\"", accepted[0]);
            Assert.Equal("PNG image", accepted[1]);
            Assert.Contains("\"to\": \"919800000002\"", accepted[2]);
            Assert.False(File.Exists(queued));
            Assert.Contains("<ID>1</ID>", Filed(sent));
            Assert.Contains("<ID>2</ID>", Filed(sent));
            Assert.Contains("<SentDate>", Filed(sent));
        }

        [Fact]
        public void InvalidNumberIsDroppedAndFailedSendFiledUnderNotSent()
        {
            // The short number is dropped outright, while the missing image file makes the second
            // send fail.
            string queued = Queue(
                Message("1", "12345", "text", ""),
                Message("2", "919800000002", "image", "<Path>" + Path.Combine(ServiceFolder.Documents, "missing.png") + "</Path>"));

            new ObdaRioService().callingService();

            Assert.Empty(standIns.Accepted("whatsapp"));
            Assert.False(File.Exists(queued));
            Assert.Equal("", Filed(sent));
            // A dropped message is not filed under "Not Sent" either. Only the failed send is.
            Assert.DoesNotContain("<ID>1</ID>", Filed(notSent));
            Assert.Contains("<ID>2</ID>", Filed(notSent));
        }

        [Fact]
        public void CredentialsComeFromTheSenderApiOrFromTheIniWhenItFails()
        {
            // With API-based sender on and a wrong ini password, the send still succeeds, so the
            // credentials came from the sender API.
            ServiceFolder.SetIni("WhatsAppData.ini", "APIBASEDSENDER", "1");
            ServiceFolder.SetIni("WhatsAppData.ini", "password", "wrong");
            Queue(Message("1", "919800000001", "text", ""));

            new ObdaRioService().callingService();

            Assert.Contains("<ID>1</ID>", Filed(sent));

            // The reset clears emailsmsstatus as well, so it has to be set again.
            ServiceFolder.Reset();
            ServiceFolder.SetIni("UploadPath.ini", "emailsmsstatus", "WHATSAPP");
            ServiceFolder.SetIni("WhatsAppData.ini", "APIBASEDSENDER", "1");
            // Pointing the sender API at a missing path makes the service fall back to the ini
            // credentials and log the error.
            ServiceFolder.SetIni("WhatsAppData.ini", "FETCHSENDERAPI", "http://127.0.0.1:5080/no-such-api");
            Queue(Message("2", "919800000001", "text", ""));

            new ObdaRioService().callingService();

            Assert.Contains("<ID>2</ID>", Filed(sent));
            Assert.Contains("Reading WHATSAPP Details INI Based, Error in API Call", ServiceFolder.Log());

            // Refused credentials: the numbers can't be checked, so the message stays queued.
            ServiceFolder.SetIni("WhatsAppData.ini", "password", "wrong");
            // This reuses the second half's setup, with the ini password now also wrong.
            string queued = Queue(Message("3", "919800000001", "text", ""));

            new ObdaRioService().callingService();

            Assert.Contains("<ID>3</ID>", File.ReadAllText(queued));
        }

        [Fact]
        public void FilingsOlderThanTodayAreZipped()
        {
            string old = Path.Combine(sent, "Old.xml");
            File.WriteAllText(old, "<Messages />");
            // Old.xml is dated yesterday, while Today.xml in "Not Sent" keeps today's date.
            File.SetLastWriteTime(old, DateTime.Today.AddDays(-1));
            string today = ServiceFolder.Write(Path.Combine("PendingWhatsApp", "Not Sent", "Today.xml"), "<Messages />");

            new ObdaRioService().callingService();

            Assert.False(File.Exists(old));
            // There must be exactly one zip in Sent, holding only Old.xml.
            using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(sent, "*.zip").Single()))
            {
                Assert.Equal("Old.xml", zip.Entries.Single().Name);
            }
            // Today's filing is left unzipped.
            Assert.True(File.Exists(today));
        }
    }
}
