/*
 * Keeps pending Mail, WhatsApp, SMS and Telegram messages in XML files and moves them in and out
 * of those files by reflection. The per-channel public methods only build a path and pass on the
 * item, the name of its ID element and its ID. The shared helpers do the work: ReadFolder turns
 * elements into objects, ToElement turns an object back into an element, and FindNode picks an
 * element by ID. InsertNode and DeleteNode load a whole file, change it and save it again. No
 * state is kept between calls besides the logger, and failures are logged and reported as an empty
 * list, false or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PendingMail = ObdaRio.ObdaRioService.PendingMail;

namespace ObdaRio
{
    /// <summary>
    /// The XML queues under Documents beside the exe. A queue file holds one root element with one
    /// element per item, named after its class, whose child elements are named as its properties.
    /// FilePathName is not stored: reading sets it to the file the item came from. A queue file left
    /// with no item is deleted.
    /// </summary>
    class ImportXmlData
    {
        private WriteToLog err = new WriteToLog();

        private string DocumentsFolder()
        {
            // The result ends in a backslash, so callers append names straight onto it: with the
            // exe in C:\Svc this gives C:\Svc\Documents\.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Documents\\";
        }

        #region Mail

        public List<PendingMail> ReadToPendingXml()
        {
            return ReadFolder<PendingMail>("PendingMail");
        }

        public bool insertXmlNode(string fileName, PendingMail objPendingMail)
        {
            // fileName is relative to Documents and gets .xml added, so it must carry its own
            // subfolder. That folder is not created, so a missing folder makes the save throw and
            // the method return false.
            return InsertNode(DocumentsFolder() + fileName + ".xml", objPendingMail);
        }

        public void deleteXmlNode(string filePathName, PendingMail objPendingMail)
        {
            DeleteNode(filePathName, objPendingMail, "ID", objPendingMail.ID);
        }

        #endregion Mail

        #region WhatsApp

        public List<PendingWHATSAPP> ReadToPendingWHATSAPP()
        {
            return ReadFolder<PendingWHATSAPP>("PendingWhatsApp");
        }

        // Files the message under PendingWhatsApp\<folder>, in a file named as the one it came from.
        public bool insertWHATSAPPXmlNode(string folder, PendingWHATSAPP objPendingWhatsapp)
        {
            // folder is joined to the file name with no separator, so it needs its own trailing
            // backslash. For example, folder "Sent\" and an item read from ...\a.xml give
            // Documents\PendingWhatsApp\Sent\a.xml.
            return InsertNode(DocumentsFolder() + "PendingWhatsApp\\" + folder + Path.GetFileName(objPendingWhatsapp.FilePathName), objPendingWhatsapp);
        }

        public void deleteWHATSAPPXmlNode(string filePathName, PendingWHATSAPP objPendingWhatsapp)
        {
            DeleteNode(filePathName, objPendingWhatsapp, "ID", objPendingWhatsapp.ID);
        }

        #endregion WhatsApp

        #region SMS

        public List<PendingSMS> ReadToPendingSMS()
        {
            return ReadFolder<PendingSMS>("PendingSMS");
        }

        public bool insertSMSXmlNode(string fileName, PendingSMS objPendingSMS)
        {
            return InsertNode(DocumentsFolder() + fileName + ".xml", objPendingSMS);
        }

        // Rewrites the SMS's element in its own file under Documents\<folder>.
        public bool updateSMSXmlNode(string folder, PendingSMS objPendingSMS)
        {
            // Only the file name of FilePathName is kept. An item read from
            // Documents\PendingSMS\a.xml, updated with folder "Sent", is looked for in
            // Documents\Sent\a.xml, so it must already have been filed there.
            string filePathName = DocumentsFolder() + folder + "\\" + Path.GetFileName(objPendingSMS.FilePathName);
            try
            {
                XDocument doc = XDocument.Load(filePathName);
                XElement node = FindNode(doc, objPendingSMS, "ID", objPendingSMS.ID);
                if (node == null)
                {
                    err.ErrorLog("updateSMSXmlNode :- No SMS with ID " + objPendingSMS.ID + " in " + filePathName);
                    return false;
                }
                // The element is rebuilt from the current values, so a property that is now null
                // loses its child element; the element keeps its place among its siblings.
                node.ReplaceWith(ToElement(objPendingSMS));
                doc.Save(filePathName);
                return true;
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(updateSMSXmlNode) :" + ex.ToString());
                return false;
            }
        }

        public void deleteSMSXmlNode(string filePathName, PendingSMS objPendingSMS)
        {
            DeleteNode(filePathName, objPendingSMS, "ID", objPendingSMS.ID);
        }

        #endregion SMS

        #region Telegram

        public List<PenddingTelegram> ReadToPendingTelegram()
        {
            return ReadFolder<PenddingTelegram>("PendingTelegram");
        }

        public bool insertteleXmlNode(string fileName, PenddingTelegram objPendingTeleg)
        {
            return InsertNode(DocumentsFolder() + "PendingTelegram\\" + fileName + ".xml", objPendingTeleg);
        }

        public void deleteTeleNode(string filePathName, PenddingTelegram objPendingTeleg)
        {
            DeleteNode(filePathName, objPendingTeleg, "TelegramID", objPendingTeleg.TelegramID);
        }

        #endregion Telegram

        #region Common

        private static IEnumerable<PropertyInfo> StoredProperties(Type type)
        {
            // Only public string properties are saved and restored, so a property of any other
            // type is silently lost. FilePathName is left out because ReadFolder fills it from the
            // file's path.
            return type.GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != "FilePathName");
        }

        // Every item in the folder's own *.xml files (not its subfolders).
        private List<T> ReadFolder<T>(string folder) where T : new()
        {
            List<T> items = new List<T>();
            try
            {
                foreach (FileInfo file in new DirectoryInfo(DocumentsFolder() + folder).GetFiles("*.xml"))
                {
                    // Root children not named after the class are skipped. A file that fails to
                    // load ends the whole read: the files after it are not read, and the items
                    // already gathered are returned.
                    foreach (XElement node in XDocument.Load(file.FullName).Root.Elements(typeof(T).Name))
                    {
                        T item = new T();
                        foreach (PropertyInfo property in StoredProperties(typeof(T)))
                        {
                            XElement child = node.Element(property.Name);
                            // A missing child gives null and an empty one gives "", which mirrors
                            // how ToElement leaves out nulls and writes "" as an empty element.
                            property.SetValue(item, child == null ? null : child.Value);
                        }
                        typeof(T).GetProperty("FilePathName").SetValue(item, file.FullName);
                        items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(Read " + folder + ") :" + ex.ToString());
            }
            return items;
        }

        // A null property is left out, so that it reads back as null.
        private static XElement ToElement(object item)
        {
            return new XElement(item.GetType().Name,
                StoredProperties(item.GetType())
                    .Where(p => p.GetValue(item) != null)
                    .Select(p => new XElement(p.Name, p.GetValue(item))));
        }

        private static XElement FindNode(XDocument doc, object item, string idName, string id)
        {
            // Returns the first element of the item's class whose idName child equals id, so with
            // duplicate IDs only the first is changed or removed. With a null id, an element
            // lacking that child matches, because the cast also gives null.
            return doc.Root.Elements(item.GetType().Name).FirstOrDefault(e => (string)e.Element(idName) == id);
        }

        // Appends the item to the file, creating the file when it is missing.
        private bool InsertNode(string filePathName, object item)
        {
            try
            {
                // A new file gets a root named after the class plus List, e.g. PendingSMSList. An
                // existing file is appended to whatever its root is named, and no check is made
                // for an item with the same ID.
                XDocument doc = File.Exists(filePathName)
                    ? XDocument.Load(filePathName)
                    : new XDocument(new XElement(item.GetType().Name + "List"));
                doc.Root.Add(ToElement(item));
                doc.Save(filePathName);
                return true;
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(insert " + item.GetType().Name + " into " + filePathName + ") :" + ex.ToString());
                return false;
            }
        }

        private void DeleteNode(string filePathName, object item, string idName, string id)
        {
            try
            {
                XDocument doc = XDocument.Load(filePathName);
                XElement node = FindNode(doc, item, idName, id);
                if (node != null)
                {
                    node.Remove();
                }
                // HasElements counts every child element, so the file is kept while anything
                // remains. A file left with only its root is deleted rather than saved empty, even
                // when no element matched the ID.
                if (doc.Root.HasElements)
                {
                    doc.Save(filePathName);
                }
                else
                {
                    File.Delete(filePathName);
                }
            }
            catch (Exception ex)
            {
                err.ErrorLog("Exception(delete " + item.GetType().Name + " from " + filePathName + ") :" + ex.ToString());
            }
        }

        #endregion Common
    }
}
