using ChatWpfLibrary.Domain.Interfaces;
using ChatWpfLibrary.Domain.Util;
using System;
using System.IO;
using System.Xml;

namespace ChatWpfLibrary.ViewModels
{
    public class PersistentDataXml : IPersistentDataXml
    {
        private const string PreTag = "Tag";
        private const String LOG_NAME = "Persistentdata";

        private readonly bool readyToUse;

        private XmlDocument document = new XmlDocument();

        private String ownerRoot = "";
        private String argument = "";
        private String fileName = "";
        private String peerRoot = "";     

        public static String FILE_PATH =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Easymeeting\"+"ConferenceOnCall\\XMLFile\\";

        public PersistentDataXml(String fileName, String argument, String ownerRoot, String peerRoot)
        {
            this.ownerRoot = PreTag + ownerRoot;
            this.argument = argument;
            this.fileName = fileName;
            this.peerRoot = peerRoot;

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
                File.Create(FILE_PATH + fileName).Dispose();
            }

            if (!result)
            {
                var xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
                var root = document.DocumentElement;
                try
                {
                    document.InsertBefore(xmldecl, root);
                    var msg = InsertNewElement(ownerRoot);
                    var body = InsertNewElement(msg, argument);
                    InsertNewElement(body, PreTag + peerRoot);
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
                var msgNode = document.SelectSingleNode(ownerRoot);
                if (msgNode != null)
                {
                    try
                    {
                        var body = msgNode.SelectSingleNode(argument);
                        if (body != null)
                        {
                            try
                            {
                                var msg = body.SelectSingleNode(root);
                                if (msg != null)
                                {
                                    msg.InnerText = value;
                                }
                                else
                                {
                                    InsertNewElement((XmlElement) body, root, value);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.E(e.Message, LOG_NAME);
                                Logger.E(e.StackTrace, LOG_NAME);
                                Logger.E("Root", LOG_NAME);
                                InsertNewElement((XmlElement) body, root, value);
                            }
                        }
                        else
                        {
                            var body2 = InsertNewElement((XmlElement) msgNode, argument);
                            InsertNewElement(body2, root, value);
                        }
                    }
                    catch (Exception e)
                    {
                       
                        Logger.E(e.Message, LOG_NAME);
                        Logger.E(e.StackTrace, LOG_NAME);
                        Logger.E("Argument", LOG_NAME);
                        var body3 = InsertNewElement((XmlElement) msgNode, argument);
                        InsertNewElement(body3, root, value);
                    }
                }
                else
                {
                    var msg2 = document.DocumentElement;
                    var body4 = InsertNewElement(msg2, argument);
                    InsertNewElement(body4, root, value);
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message, LOG_NAME);
                Logger.E(e.StackTrace, LOG_NAME);
                Logger.E("OwnerRoot", LOG_NAME);
                var msg2 = document.DocumentElement;
                var body4 = InsertNewElement(msg2, argument);
                InsertNewElement(body4, root, value);
                
            }

            document.Save(FILE_PATH + fileName);
        }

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

        public String GetString(String root)
        {
            if (!readyToUse)
                return "";
            root = PreTag + root;
            try
            {
                var node = document.SelectSingleNode(ownerRoot);
                var node2 = node?.SelectSingleNode(argument);
                var node3 = node2?.SelectSingleNode(root);
                return node3?.InnerText;
            }
            catch (Exception)
            {
                
            }

            return "";
        }
    }
}
