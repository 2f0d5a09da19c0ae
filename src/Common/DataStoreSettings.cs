using System.IO;
using System.Xml.Linq;

namespace UserPasswordSelfServiceCommon
{
    /// <summary>
    /// Where the service keeps its data, and the group it manages, as written to
    /// DataStoreSetting.xml.
    /// </summary>
    public class DataStoreSettings
    {
        public StorageMode storageMode = StorageMode.XMLFile;
        public string xmlFilePath = string.Empty;
        public string groupName = string.Empty;
        public string groupGuid = string.Empty;

        public void SaveXml(string file)
        {
            new XElement("DataStoreSetting",
                new XAttribute("StorageMode", storageMode),
                new XAttribute("XmlFilePath", xmlFilePath ?? string.Empty),
                new XAttribute("GroupName", groupName ?? string.Empty),
                new XAttribute("GroupGuid", groupGuid ?? string.Empty)).Save(file);
        }

        /// <summary>
        /// Reads a file written by SaveXml (or by the service); null when there is none.
        /// </summary>
        public static DataStoreSettings Load(string file)
        {
            if (!File.Exists(file))
                return null;
            XElement element = XElement.Load(file);
            DataStoreSettings settings = new DataStoreSettings();
            settings.storageMode = (StorageMode)System.Enum.Parse(typeof(StorageMode), (string)element.Attribute("StorageMode") ?? "XMLFile");
            settings.xmlFilePath = (string)element.Attribute("XmlFilePath") ?? string.Empty;
            settings.groupName = (string)element.Attribute("GroupName") ?? string.Empty;
            settings.groupGuid = (string)element.Attribute("GroupGuid") ?? string.Empty;
            return settings;
        }
    }
}
