/*
 * Stores key/value settings in Utility.xml, inside an Ellador directory under the local
 * application data folder, using a root/section/item element path in place of an INI file. The
 * constructor loads or creates the document and keeps it in memory. Reads query that copy by
 * XPath, and each write updates it and saves the whole file.
 */
using System;
using System.IO;
using System.Xml;


namespace LandaNix
{
    public class Profile
    {
        public static string ProfileDir;
        protected string UtilityProfilePath;
        protected System.Xml.XmlDocument XDoc;

        public Profile()
        {
           // Make sure the Ellador directory exists and create the Utility.xml file within it

            XDoc = new XmlDocument();

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            ProfileDir = Path.Combine(appDataPath, "Ellador");

            Directory.CreateDirectory(ProfileDir);

            UtilityProfilePath = Path.Combine(ProfileDir, "Utility.xml");

            // If loading fails because the file is missing or unreadable, a document with only an
            // ELLADOR.INI root is created and saved over the path.
            try
            {
                XDoc.Load(UtilityProfilePath);
            }
            catch 
            {
                XDoc.AppendChild(XDoc.CreateElement("ELLADOR.INI"));

                XDoc.Save(UtilityProfilePath);
                
            }


        }

        public string ReadPrivateProfileString(
            string section,
            string item,
            string defaultString,
            string filename)
        {
            try
            {
                // The filename argument serves as the root element name. Exactly one matching node
                // returns its text, while none or several return the default, as does an XPath
                // error from names that are not valid element names.
                System.Xml.XmlNodeList nl = XDoc.SelectNodes("//" + filename + "/" + section + "/" + item);
                if (nl.Count == 1)
                    return nl[0].InnerText;
                else
                    return defaultString;
            }

            catch
            {
                return defaultString;
            }
        }

        public int GetPrivateProfileInt(string section, string item, int defaultValue, string filename)
        {
            try
            {
                string readString;

                // A missing key yields "" and int.Parse throws, so the default is returned; "42"
                // gives 42, and "abc" gives the default.
                readString = ReadPrivateProfileString(section, item, "", filename);
                return (int.Parse(readString));
            }
            catch
            {
                return (defaultValue);
            }

        }

        public bool WritePrivateProfileString(string section, string item, string itemData, string filename)
        {
            try
            {
                System.Xml.XmlNodeList nl = XDoc.SelectNodes("//" + filename + "/" + section + "/" + item);
                // Missing levels are created top down, re-querying after each append so the next
                // step has a node to attach to.
                if (nl.Count == 0)
                {
                    // We will need to add the item.  But some of the tree may not exist so we may have to add that too

                    System.Xml.XmlNodeList fnl = XDoc.SelectNodes("//" + filename);

                    if (fnl.Count == 0)
                    {
                        XDoc.AppendChild(XDoc.CreateElement(filename));

                        fnl = XDoc.SelectNodes("//" + filename);

                    }

                    System.Xml.XmlNodeList snl = XDoc.SelectNodes("//" + filename + "/" + section);

                    if (snl.Count == 0)
                    {
                        fnl[0].AppendChild(XDoc.CreateElement(section));

                        snl = XDoc.SelectNodes("//" + filename + "/" + section);
                    }

                    snl[0].AppendChild(XDoc.CreateElement(item));

                    nl = XDoc.SelectNodes("//" + filename + "/" + section + "/" + item);

                }

                // With several matches, only the first is set.
                nl[0].InnerText = itemData;

                XDoc.Save(UtilityProfilePath);

                return true;
            }


            catch
            {
                // Any failure, such as appending a root when the document already has a different
                // one, returns false without saving the file.
                return false;
            }
        }


    }
}
