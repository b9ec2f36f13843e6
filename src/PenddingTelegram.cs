/*
 * Holds one queued Telegram message as string fields behind get/set properties. ImportXmlData
 * writes every string property except FilePathName as a child element named after the property,
 * and reads them back the same way.
 */
namespace ObdaRio
{
    /// <summary>
    /// A Telegram message queued in Documents\PendingTelegram. FilePathName is the queue file it was read from.
    /// </summary>
    public class PenddingTelegram
    {
        private string _telegramID;
        private string _message;
        private string _mobile;
        private string _flag;
        private string _date;
        private string _schedulerdate;
        private string _pendingflag;
        private string _expirydate;
        private string _tokenid;
        private string _chatid;
        private string _filePathName;

        /// <summary>
        /// deleteTeleNode finds the element to remove by this value rather than by an ID property;
        /// with duplicates, the first in file order goes.
        /// </summary>
        public string TelegramID
        {
            get { return _telegramID; }
            set { _telegramID = value; }
        }
        /// <summary>
        /// Element names follow property names exactly, so this one is stored as MESSAGE. Renaming
        /// a property makes values already queued under the old name read back as null.
        /// </summary>
        public string MESSAGE
        {
            get { return _message; }
            set { _message = value; }
        }
        public string MOBILE
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        public string FLAG
        {
            get { return _flag; }
            set { _flag = value; }
        }
        public string DATE
        {
            get { return _date; }
            set { _date = value; }
        }
        public string SCHEDULERDATE
        {
            get { return _schedulerdate; }
            set { _schedulerdate = value; }
        }
        public string PENDINGFLAG
        {
            get { return _pendingflag; }
            set { _pendingflag = value; }
        }
        public string EXPIRYDATE
        {
            get { return _expirydate; }
            set { _expirydate = value; }
        }
        public string TOKENID
        {
            get { return _tokenid; }
            set { _tokenid = value; }
        }
        public string CHATID
        {
            get { return _chatid; }
            set { _chatid = value; }
        }
        public string FilePathName
        {
            get { return _filePathName; }
            set { _filePathName = value; }
        }
    }
}
