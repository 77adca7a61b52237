using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Zenriren.Basic
{
    /// <summary>
    /// A config object in its file: XML, or JSON for a file named *.json. The object's own
    /// properties (ObjectType, ObjectSubType, Version) are stored with it; Get reads them first
    /// and, when the stored version is older than the requested class, builds the object through
    /// that class's GetPrev, which reads the older version from this file.
    /// </summary>
    public class ConfigFile
    {
        public string ObjectSubType { get; set; }

        readonly string FileName;
        string Version;
        string content;
        readonly bool dolog;

        bool IsJson
        {
            get { return Path.GetExtension(FileName).Equals(".json", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// read: load the file now (it must exist); otherwise the object is used to Save.
        /// </summary>
        public ConfigFile(string fileName, bool read, bool log)
        {
            FileName = fileName;
            dolog = log;
            if (!read) return;

            content = File.ReadAllText(fileName, Encoding.UTF8);
            if (IsJson)
            {
                JObject jo = JObject.Parse(content);
                ObjectSubType = (string)jo["ObjectSubType"];
                Version = (string)jo["Version"];
            }
            else
            {
                XElement root = XDocument.Parse(content).Root;
                ObjectSubType = (string)root.Element("ObjectSubType");
                Version = (string)root.Element("Version");
            }
            if (dolog) log4net.LogManager.GetLogger(typeof(ConfigFile)).DebugFormat("Read '{0}': {1} Version {2}", FileName, ObjectSubType, Version);
        }

        public T Get<T>()
        {
            IConfig current = Activator.CreateInstance<T>() as IConfig;
            if (current != null && !string.IsNullOrEmpty(Version) && Version != current.Version)
            {
                if (dolog) log4net.LogManager.GetLogger(typeof(ConfigFile)).DebugFormat("Upgrade '{0}' from Version {1} to {2}", FileName, Version, current.Version);
                return (T)current.GetPrev(this);
            }

            T cfg;
            if (IsJson)
            {
                cfg = content.FromJson<T>();
            }
            else
            {
                using (var reader = new StringReader(content))
                {
                    cfg = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }

            IConfig loaded = cfg as IConfig;
            if (loaded != null)
            {
                loaded.UpgradeSaveValues_Set(new ConfigBase.UpgradSaveValues() { BaseVersion = Version });
                loaded.IsCorrectLoaded_Set(true);
            }
            return cfg;
        }

        public bool Save(object cfg)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            if (IsJson)
            {
                content = cfg.ToJson();
            }
            else
            {
                using (var writer = new Utf8StringWriter())
                {
                    new XmlSerializer(cfg.GetType()).Serialize(writer, cfg);
                    content = writer.ToString();
                }
            }
            File.WriteAllText(FileName, content, Encoding.UTF8);
            if (dolog) log4net.LogManager.GetLogger(typeof(ConfigFile)).Debug("Saved '" + FileName + "'");
            return true;
        }

        class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
