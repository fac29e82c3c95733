// Stands in for the IwbZero framework: XML localization files read from a folder on disk, re-readable.
// The default dictionary is the file named "{source name}.xml"; the others carry their culture.
using Abp.Localization.Dictionaries.Xml;

namespace IwbZero.Localization
{
    public class IwbXmlFileLocalizationDictionaryProvider : XmlFileLocalizationDictionaryProvider
    {
        public IwbXmlFileLocalizationDictionaryProvider(string directoryPath)
            : base(directoryPath)
        {
        }

        /// <summary>Reads the folder's files again.</summary>
        public void Refresh(string sourceName)
        {
            Dictionaries.Clear();
            DefaultDictionary = null;
            Initialize(sourceName);
        }
    }
}
