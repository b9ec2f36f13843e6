/*
 * Holds one queued SMS as string fields behind get/set properties. ImportXmlData saves and loads
 * it under an element named PendingSMS, with one child per property except FilePathName.
 */
namespace ObdaRio
{
    /// <summary>
    /// An SMS queued in Documents\PendingSMS. FilePathName is the queue file it was read from.
    /// </summary>
    public class PendingSMS
    {
        private string _id;
        private string _message;
        private string _mobile;
        private string _templateId;
        private string _flag;
        private string _date;
        private string _schedulerDt;
        private string _pendingFlag;
        private string _expiryDate;
        private string _filePathName;

        /// <summary>
        /// deleteSMSXmlNode and updateSMSXmlNode find the SMS's element by this value; when nothing
        /// matches, the update returns false and leaves the file unchanged.
        /// </summary>
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        public string TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }
        public string Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
        public string Date
        {
            get { return _date; }
            set { _date = value; }
        }
        public string SchedulerDt
        {
            get { return _schedulerDt; }
            set { _schedulerDt = value; }
        }
        public string PendingFlag
        {
            get { return _pendingFlag; }
            set { _pendingFlag = value; }
        }
        public string ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }
        /// <summary>
        /// This value is never written to the XML. ReadFolder sets it to the full path of the file
        /// read, and updateSMSXmlNode uses only its file-name part.
        /// </summary>
        public string FilePathName
        {
            get { return _filePathName; }
            set { _filePathName = value; }
        }
    }
}
