/*
 * Stores string values in an XML file under the user's local application data, arranged as three
 * nested element levels: an owner element, an argument element inside it, and one element per key
 * inside that. The constructor makes sure the file exists, seeding it with that skeleton when the
 * folder or file had to be created, and loads it into the shared XmlDocument. SaveString reloads
 * the file, creates whichever levels are missing, sets the value and writes the whole document
 * back. GetString reads the in-memory document. Both methods do nothing useful if the constructor
 * failed to load.
 */
using ChatWpfLibrary.Domain.Interfaces;
using ChatWpfLibrary.Domain.Util;
using System;
using System.IO;
using System.Xml;

namespace ChatWpfLibrary.ViewModels
{
    public class PersistentDataXml : IPersistentDataXml
    {
        /// <summary>
        /// Prefix added to the owner name, the peer name and every key before they become element
        /// names, so a key "7" is stored as the element "Tag7"; the argument name is used as given.
        /// </summary>
        private const string PreTag = "Tag";
        private const String LOG_NAME = "Persistentdata";

        /// <summary>
        /// Set only when the constructor's create-and-load succeeds; while it is false, SaveString
        /// returns at once and GetString returns an empty string.
        /// </summary>
        private readonly bool readyToUse;

        /// <summary>
        /// Shared by every method: seeding, SaveString and GetString all work on this one instance.
        /// </summary>
        private XmlDocument document = new XmlDocument();

        private String ownerRoot = "";
        private String argument = "";
        private String fileName = "";
        private String peerRoot = "";     

        /// <summary>
        /// Public and static, so changing it redirects every later file access of every instance.
        /// It ends with a separator, and the file name is appended by plain concatenation.
        /// </summary>
        public static String FILE_PATH =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Easymeeting\"+"ConferenceOnCall\\XMLFile\\";

        public PersistentDataXml(String fileName, String argument, String ownerRoot, String peerRoot)
        {
            // Only the owner name is stored with the prefix; peerRoot gets it later, when the
            // skeleton is built.
            this.ownerRoot = PreTag + ownerRoot;
            this.argument = argument;
            this.fileName = fileName;
            this.peerRoot = peerRoot;

            // A failure while creating or loading is logged and leaves readyToUse false instead of
            // escaping the constructor.
            try
            {
                CheckExistingAndCreationFile();
                document.Load(FILE_PATH + fileName);
                this.readyToUse = true;
            }
            catch (Exception e)
            {
                Logger.E(e.Message, LOG_NAME);
                Logger.E(e.StackTrace, LOG_NAME);
            }
        }

        /// <summary>
        /// Returns false when it had to create the folder or the file. In that case it builds a
        /// declaration followed by the owner, argument and peer elements in the in-memory document
        /// and saves them over the empty file. When both already exist, nothing is touched and it
        /// returns true.
        /// </summary>
        private bool CheckExistingAndCreationFile()
        {
            var result = true;
            if (!Directory.Exists(FILE_PATH))
            {
                result = false;
                Directory.CreateDirectory(FILE_PATH);
            }

            if (!File.Exists(FILE_PATH + fileName))
            {
                result = false;
                // Dispose closes the handle at once, so the following Save and Load can open the
                // file.
                File.Create(FILE_PATH + fileName).Dispose();
            }

            if (!result)
            {
                var xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
                var root = document.DocumentElement;
                try
                {
                    document.InsertBefore(xmldecl, root);
                    var ownerElement = InsertNewElement(ownerRoot);
                    var argumentElement = InsertNewElement(ownerElement, argument);
                    // For example, with ownerRoot "5", argument "Chat" and peerRoot "9", the saved
                    // skeleton is Tag5 containing Chat containing Tag9.
                    InsertNewElement(argumentElement, PreTag + peerRoot);
                    document.Save(FILE_PATH + fileName);
                }
                catch (Exception e)
                {
                    Logger.E(e.Message);
                    Logger.E(e.StackTrace);
                }
            }

            return result;
        }

        public void SaveString(String value, String root)
        {

            if (!readyToUse)
                return;

           
            // Reloading before each write picks up the file's current contents, including writes
            // made by other instances on the same file. A load failure is logged, and the edit
            // then goes ahead on the document already in memory.
            try
            {
                CheckExistingAndCreationFile();
                document.Load(FILE_PATH + fileName);
            }
            catch (Exception e)
            {
                Logger.E("Can't load the xml persistent file to save", LOG_NAME);
                Logger.E(e.Message, LOG_NAME);
                Logger.E(e.StackTrace, LOG_NAME);
            }

            root = PreTag + root;


            try
            {
                // SelectSingleNode takes XPath, so each name acts as a child step: the owner among
                // the document's top-level element, the argument among the owner's children, and
                // the key among the argument's children. An existing key has its text replaced,
                // and a missing one is appended.
                var ownerNode = document.SelectSingleNode(ownerRoot);
                if (ownerNode != null)
                {
                    try
                    {
                        var argumentNode = ownerNode.SelectSingleNode(argument);
                        if (argumentNode != null)
                        {
                            try
                            {
                                var valueNode = argumentNode.SelectSingleNode(root);
                                if (valueNode != null)
                                {
                                    valueNode.InnerText = value;
                                }
                                else
                                {
                                    InsertNewElement((XmlElement) argumentNode, root, value);
                                }
                            }
                            catch (Exception e)
                            {
                                // When the key lookup itself throws, the failure is logged and a
                                // new key element is appended to the argument.
                                Logger.E(e.Message, LOG_NAME);
                                Logger.E(e.StackTrace, LOG_NAME);
                                Logger.E("Root", LOG_NAME);
                                InsertNewElement((XmlElement) argumentNode, root, value);
                            }
                        }
                        else
                        {
                            var argumentElement = InsertNewElement((XmlElement) ownerNode, argument);
                            InsertNewElement(argumentElement, root, value);
                        }
                    }
                    catch (Exception e)
                    {
                       
                        Logger.E(e.Message, LOG_NAME);
                        Logger.E(e.StackTrace, LOG_NAME);
                        Logger.E("Argument", LOG_NAME);
                        var argumentElement = InsertNewElement((XmlElement) ownerNode, argument);
                        InsertNewElement(argumentElement, root, value);
                    }
                }
                else
                {
                    // Without a matching owner, the argument element is created directly under the
                    // current root element, whatever that element is named.
                    var argumentElement = InsertNewElement(document.DocumentElement, argument);
                    InsertNewElement(argumentElement, root, value);
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message, LOG_NAME);
                Logger.E(e.StackTrace, LOG_NAME);
                Logger.E("OwnerRoot", LOG_NAME);
                var argumentElement = InsertNewElement(document.DocumentElement, argument);
                InsertNewElement(argumentElement, root, value);
                
            }

            // The save sits outside any try block, so an I/O error here reaches the caller.
            document.Save(FILE_PATH + fileName);
        }

        /// <summary>
        /// Appends a new element named root to element, with value as its text when given; returns
        /// null and appends nothing if element is null.
        /// </summary>
        private XmlElement InsertNewElement(XmlElement element, String root, String value = null)
        {
            var newElement = document.CreateElement(string.Empty, root, string.Empty);
            if (newElement == null || element == null)
                return null;
            if (value != null)
                newElement.InnerText = value;

            
            element.AppendChild(newElement);
            
            
            return newElement;
        }

        /// <summary>
        /// Appends directly to the document, which XmlDocument allows only while it has no root
        /// element; the seeding step uses it for the owner element.
        /// </summary>
        private XmlElement InsertNewElement(String root, String value = null)
        {
            var newElement = document.CreateElement(string.Empty, root, string.Empty);
            if (newElement == null || document == null)
                return null;
            if (value != null)
                newElement.InnerText = value;

            document.AppendChild(newElement);

            return newElement;
        }

        /// <summary>
        /// Reads the in-memory document, which is only as fresh as the last constructor load or
        /// SaveString call. A missing owner, argument or key yields null through the
        /// null-conditional chain, while an unready instance or an exception yields an empty
        /// string.
        /// </summary>
        public String GetString(String root)
        {
            if (!readyToUse)
                return "";
            root = PreTag + root;
            try
            {
                var ownerNode = document.SelectSingleNode(ownerRoot);
                var argumentNode = ownerNode?.SelectSingleNode(argument);
                var valueNode = argumentNode?.SelectSingleNode(root);
                return valueNode?.InnerText;
            }
            catch (Exception)
            {
                
            }

            return "";
        }
    }
}
