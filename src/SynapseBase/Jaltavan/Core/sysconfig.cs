using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Jaltavan.Core
{

    /// <summary>
    /// A Config file handler
    /// </summary>
    public class SysConfig
    {
        /// <summary>
        /// All settings live in one static dictionary shared by every instance. Keys become XML
        /// element names when saved, so they must be valid XML names.
        /// </summary>
        protected static Dictionary<string, string> hash = new Dictionary<string, string>();
        /// <summary>
        /// Backing delegate for GlobalConfigChanged. Add and remove are synchronized so that
        /// concurrent subscriptions do not lose handlers.
        /// </summary>
        static EmptyEventHandler fh;
        protected static string filename = "Synapse.system";
        protected static string configPath;
        protected static string confFilePath = "";

        /// <summary>
        /// Event raised when a setting is changed
        /// </summary>
        public static event EmptyEventHandler GlobalConfigChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { fh = (EmptyEventHandler)Delegate.Combine(fh, value); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { fh = (EmptyEventHandler)Delegate.Remove(fh, value); }
        }

        /// <summary>
        /// Creates a new Instance
        /// </summary>
        public SysConfig(string appDataPath)
        {
            // The paths are static, so building another instance with a different root redirects
            // every later save.
            configPath = appDataPath + "\\Jaltavan\\Synapse";
            confFilePath = configPath + "\\" + filename;

            // Makes sure the vendor folder and the application folder both exist before any save
            // writes into them.
            if (!Directory.Exists(configPath))
            {
                if (Directory.Exists(appDataPath + "\\Jaltavan"))
                    Directory.CreateDirectory(configPath);
                else
                {
                    Directory.CreateDirectory(appDataPath + "\\Jaltavan");
                    Directory.CreateDirectory(configPath);
                }
            }
            XmlDocument doc = new XmlDocument();

            // When no file exists the dictionary is left as it is, and the file is first written
            // by a SetParam or Clear.
            if (File.Exists(confFilePath))
            {
                // If loading or parsing fails, a copy of the file with a ".corrupt" suffix is kept
                // beside it.
                try
                {
                    doc.Load(confFilePath);
                    FromXml(doc);
                }
                catch
                {
                    File.Copy(confFilePath, confFilePath + ".corrupt", true);
                }
            }
        }

        /// <summary>
        /// Raises GlobalConfigChanged. Handler exceptions are swallowed, and a handler that throws
        /// stops the handlers after it in the invocation list.
        /// </summary>
        public static void OnGlobalConfigChanged()
        {
            if (fh != null)
                try
                {
                    fh();
                }
                catch
                {
                }
        }

        /// <summary>
        /// Adds a configfile to cached settings. The cached will only be used if no settings where set.
        /// </summary>
        /// <param name="cached"></param>
        public static void Append(XmlDocument cached)
        {
            // Only keys not yet present are taken, so loaded or explicitly set values win over
            // cached ones. Each added key rewrites the file.
            foreach (XmlNode xn in cached.DocumentElement.ChildNodes)
                if (!Contains(xn.Name)) SetParam(xn.Name, xn.InnerText);
        }

        //////////////////////// PUBLIC

        /// <summary>
        /// Number of settings
        /// </summary>
        public static int Count
        {
            get { return hash.Count; }
        }

        public static bool Contains(string key)
        {
            return hash.ContainsKey(key);
        }

        public static void Remove(string key)
        {
            if (hash.ContainsKey(key))
            {
                hash.Remove(key);
            }
        }

        /// <summary>
        /// Clears
        /// </summary>
        public static void Clear()
        {
            hash.Clear();
            // The now empty set is saved to disk at once.
            ToXml().Save(confFilePath);
        }

        /// <summary>
        /// Returns a parameter setting from the string database
        /// </summary>
        public static string GetParam(string key)
        {
            // Leaves the result null when the key is absent.
            string ret;
            hash.TryGetValue(key, out ret);
            return ret;
        }


        /// <summary>
        /// Returns a parameter setting from the string database.
        /// Sets the default value if actual value not found.
        /// </summary>
        public static string GetParam(string key, string defaultvalue)
        {
            // A missing key stores the default, so every key that is read ends up in the file.
            string p = GetParam(key);
            if (p != null) return p;
            SetParam(key, defaultvalue);
            return defaultvalue;
        }

        /// <summary>
        /// Sets a parameter in inernal database
        /// </summary>
        public static void SetParam(string key, string value)
        {
            // Every set rewrites the whole file. Save errors, such as a key that is not a valid
            // XML name, go to the console and are not rethrown, while the in-memory value stays
            // set.
            try
            {
                hash[key] = value;

                // flush to disk
                ToXml().Save(confFilePath);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Returns a parameter from the internal database
        /// </summary>
        public static int GetParam(string key, int defaultvalue)
        {
            // Text that does not parse is replaced by the default and saved.
            string p = GetParam(key);
            if (p != null)
            {
                try { return Int32.Parse(p); }
                catch { }
            }
            SetParam(key, defaultvalue);
            return defaultvalue;
        }

        /// <summary>
        /// Sets a paremeter in internal database
        /// </summary>
        public static void SetParam(string key, int value)
        {
            SetParam(key, value.ToString());
        }

        /// <summary>
        /// Returns a parameter from the internal database
        /// </summary>
        public static bool GetParam(string key, bool defaultvalue)
        {
            string p = GetParam(key);
            if (p != null)
            {
                try { return Boolean.Parse(p); }
                catch { }
            }
            SetParam(key, defaultvalue);
            return defaultvalue;
        }

        /// <summary>
        /// Sets a paremeter in internal database
        /// </summary>
        public static void SetParam(string key, bool value)
        {
            SetParam(key, value.ToString());
        }



        /// <summary>
        /// Returns a parameter from the internal database
        /// </summary>
        public static float GetParam(string key, float defaultvalue)
        {
            string p = GetParam(key);
            if (p != null)
            {
                // float.Parse and float.ToString follow the current culture, unlike the double
                // overloads. For example, 0.5 is stored as "0,5" under a comma-decimal culture.
                try { return float.Parse(p); }
                catch { }
            }
            SetParam(key, defaultvalue);
            return defaultvalue;
        }

        /// <summary>
        /// Sets a paremeter in internal database
        /// </summary>
        public static void SetParam(string key, float value)
        {
            SetParam(key, value.ToString());
        }

        public static double GetParam(string key, double defaultvalue)
        {
            string p = GetParam(key);
            if (p != null)
            {
                // XmlConvert uses culture-independent text, so 0.5 is always stored and read as
                // "0.5".
                try { return XmlConvert.ToDouble(p); }
                catch { }
            }
            SetParam(key, defaultvalue);
            return defaultvalue;
        }

        public static void SetParam(string key, double value)
        {
            SetParam(key, XmlConvert.ToString(value));
        }

        /// <summary>
        /// Returns a parameter from the internal database
        /// </summary>
        public static Enum GetParam(string key, Enum defaultvalue)
        {
            // Name matching ignores case. The enum type is taken from defaultvalue, so it must not
            // be null.
            try
            {
                string p = GetParam(key);
                if (p != null)
                {
                    // Unknown names make Enum.Parse throw. The catch then returns the default
                    // without overwriting the stored text.
                    return (Enum)Enum.Parse(defaultvalue.GetType(), p, true);
                }
                SetParam(key, defaultvalue);
            }
            catch { } // invalid key name or value
            // old registry keys will be invalid etc. so return default
            return defaultvalue;
        }

        /// <summary>
        /// Sets a paremeter in internal database
        /// </summary>
        public static void SetParam(string key, Enum value)
        {
            SetParam(key, value.ToString());
        }


        /* IO */
        /// <summary>
        /// inits from a xmldocument
        /// </summary>
        protected static void FromXml(XmlDocument doc)
        {
            try
            {
                // Reads the children of the document's last node, expected to be the root element.
                // Each child's text becomes the value for its element name.
                foreach (XmlNode xn in doc.LastChild)
                    hash[xn.Name] = xn.InnerText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /* To XML doc */
        protected static XmlDocument ToXml()
        {
            // Each setting is written as an element named after its key, with the value in CDATA
            // so that markup characters survive.
            XMLProducer p = new XMLProducer("Synapse Configuration", typeof(Jaltavan.Core.ConfigManager));
            foreach (string k in hash.Keys)
            {
                p.WriteStartElement(k);
                p.WriteCData(hash[k]);
                p.WriteEndElement();
            }
            // A failure on close is reported as an invalid setting name.
            try
            {
                return p.Close();
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid setting name. Must be XML compatible");
            }
        }
    }
}
