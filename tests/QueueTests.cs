/*
 * Exercises ImportXmlData's insert, read, delete and update directly on queue files under
 * Documents, with no service cycle, and also IniFile lookups. The constructor's Reset means every
 * test starts with no queue files and the shipped ini files. Each read gives items with
 * FilePathName set to the file they came from, and the delete and update calls act on that file.
 */
using System.IO;
using System.Linq;
using Xunit;
using PendingMail = ObdaRio.ObdaRioService.PendingMail;

namespace ObdaRio.Tests
{
    /// <summary>The XML queues (ImportXmlData) and the ini reader that every job rests on.</summary>
    [Collection("Documents")]
    public class QueueTests
    {
        /// <summary>
        /// No StandIns fixture here, because nothing is sent.
        /// </summary>
        private readonly ImportXmlData queues = new ImportXmlData();

        public QueueTests()
        {
            ServiceFolder.Reset();
        }

        [Fact]
        public void InsertedItemIsReadBackWithItsFile()
        {
            PendingMail mail = new PendingMail { ID = "M1", MailTo = "a@localhost", MailSubjet = "Hi" };
            // The @"PendingMail\Queued" target becomes Documents/PendingMail/Queued.xml, as the
            // FilePathName check below shows.
            Assert.True(queues.insertXmlNode(@"PendingMail\Queued", mail));

            PendingMail read = queues.ReadToPendingXml().Single();
            Assert.Equal("M1", read.ID);
            Assert.Equal("a@localhost", read.MailTo);
            Assert.Equal("Hi", read.MailSubjet);
            // A property that was never set reads back as null, not as an empty string.
            Assert.Null(read.MailCC);
            Assert.Equal(Path.Combine(ServiceFolder.Documents, "PendingMail", "Queued.xml"), read.FilePathName);
        }

        [Fact]
        public void MissingChildReadsAsNull()
        {
            // The file has no Parameter element, so that property must come back null.
            ServiceFolder.Write(Path.Combine("PendingWhatsApp", "W.xml"),
                "<Queue><PendingWHATSAPP><ID>1</ID><Mobile>919800000001</Mobile><Type>text</Type></PendingWHATSAPP></Queue>");

            PendingWHATSAPP read = queues.ReadToPendingWHATSAPP().Single();
            Assert.Equal("919800000001", read.Mobile);
            Assert.Null(read.Parameter);
        }

        [Fact]
        public void DeleteRemovesOnlyThatItemThenTheEmptyFile()
        {
            queues.insertteleXmlNode("T", new PenddingTelegram { TelegramID = "1", MESSAGE = "one" });
            queues.insertteleXmlNode("T", new PenddingTelegram { TelegramID = "2", MESSAGE = "two" });
            // Both items went into the same file, so one path serves both deletes.
            string file = queues.ReadToPendingTelegram().First().FilePathName;

            // Deletion matches by TelegramID, so only item 1 goes and item 2 stays.
            queues.deleteTeleNode(file, new PenddingTelegram { TelegramID = "1" });
            Assert.Equal("2", queues.ReadToPendingTelegram().Single().TelegramID);

            queues.deleteTeleNode(file, new PenddingTelegram { TelegramID = "2" });
            // Removing the last item deletes the file itself rather than leaving an empty one.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void UpdateRewritesTheSmsInItsOwnFile()
        {
            ServiceFolder.Write(Path.Combine("PendingSMS", "S.xml"),
                "<Queue><PendingSMS><ID>1</ID><Message>a</Message></PendingSMS><PendingSMS><ID>2</ID><Message>b</Message></PendingSMS></Queue>");
            // Last picks ID 2 out of a file that holds two items.
            PendingSMS sms = queues.ReadToPendingSMS().Last();
            sms.PendingFlag = "TRUE";

            // The update finds the item by ID in its own file. The order and the other item must
            // stay as they were.
            Assert.True(queues.updateSMSXmlNode("PendingSMS", sms));
            PendingSMS[] read = queues.ReadToPendingSMS().ToArray();
            Assert.Equal(new[] { "1", "2" }, read.Select(s => s.ID));
            Assert.Null(read[0].PendingFlag);
            Assert.Equal("TRUE", read[1].PendingFlag);
            Assert.Equal("b", read[1].Message);
        }

        [Fact]
        public void IniReadsValuesAndGivesEmptyForWhatIsMissing()
        {
            string ini = Path.Combine(ServiceFolder.Documents, "UploadPath.ini");
            // Section and key match regardless of case: "info" and "SMTPPORT" find the shipped
            // 2525.
            Assert.Equal("2525", new IniFile(ini).IniReadValue("info", "SMTPPORT"));
            // A missing key, a missing section and a missing file all give "", not null or an
            // exception.
            Assert.Equal("", new IniFile(ini).IniReadValue("Info", "NoSuchKey"));
            Assert.Equal("", new IniFile(ini).IniReadValue("NoSuchSection", "smtpport"));
            Assert.Equal("", new IniFile(ini + ".missing").IniReadValue("Info", "smtpport"));
        }
    }
}
