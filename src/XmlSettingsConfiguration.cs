/*
 * Holds the file name, XML root name and application setting names for one XML settings file. The
 * constructor rejects a blank file name, a blank root name or a null name set by throwing. It
 * leaves both XML string fields unassigned.
 */
#nullable enable

using System.Collections.Generic;


namespace DentalConfigControl
{
    public class XmlSettingsConfiguration
    {
        public string SettingFileFullName;
        public string XmlRootName;
        public string OriginalSettingXmlString;
        public string ModifiedSettingXmlString;
        public HashSet<string> ApplicationSettingsName;
        public XmlSettingsConfiguration(string settingFileFullName, string xmlRootName, HashSet<string> applicationSettingsName)
        {
            // The field is assigned before the check, but a throw aborts construction, so no
            // half-built object is returned.
            this.SettingFileFullName = settingFileFullName;
            if (string.IsNullOrWhiteSpace(settingFileFullName))
            {
                throw new System.ArgumentException("Setting file full name cannot be empty or whitespace.", nameof(settingFileFullName));
            }

            this.XmlRootName = xmlRootName;
            if (string.IsNullOrWhiteSpace(xmlRootName))
            {
                throw new System.ArgumentException("XML root name cannot be empty or whitespace.", nameof(xmlRootName));
            }

            // Only null is rejected; an empty set is accepted.
            this.ApplicationSettingsName = applicationSettingsName ?? throw new System.ArgumentNullException(nameof(applicationSettingsName));
        }
    }
}
