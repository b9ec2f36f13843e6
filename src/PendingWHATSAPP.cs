/*
 * Holds one queued WhatsApp message as string fields behind get/set properties. ImportXmlData
 * stores each one except FilePathName as a child of an element named PendingWHATSAPP, so renaming
 * the class or a property breaks reading of files already queued.
 */
namespace ObdaRio
{
    /// <summary>
    /// A WhatsApp message queued in Documents\PendingWhatsApp. FilePathName is the queue file it was read from.
    /// </summary>
    public class PendingWHATSAPP
    {
        private string _id;
        private string _scheduledDt;
        private string _mobile;
        private string _template;
        private string _type;
        private string _parameter;
        private string _path;
        private string _fileName;
        private string _sentDate;
        private string _filePathName;
        private string _mediaId;

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string ScheduledDt
        {
            get { return _scheduledDt; }
            set { _scheduledDt = value; }
        }
        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        public string Template
        {
            get { return _template; }
            set { _template = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }
        /// <summary>
        /// Path and FileName are stored in the XML like the other fields, unlike FilePathName,
        /// which holds where this item's queue file is.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public string SentDate
        {
            get { return _sentDate; }
            set { _sentDate = value; }
        }
        /// <summary>
        /// insertWHATSAPPXmlNode takes the file-name part of this value, so a message is filed into
        /// a file with the same name as the one it was read from.
        /// </summary>
        public string FilePathName
        {
            get { return _filePathName; }
            set { _filePathName = value; }
        }
        public string MediaId
        {
            get { return _mediaId; }
            set { _mediaId = value; }
        }
    }
}
