using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace FenvaZa
{
    /// <summary>
    /// Loads and saves settings as XML under the machine-wide program data folder, so all users
    /// share one file.
    /// </summary>
    public class ApplicationStorage
    {
        string ProgramDataPath = string.Empty;
        string WindowsSystem32Path = string.Empty;

        /// <summary>
        /// RALMEDEX-APO Settings Path
        /// </summary>
        string RALMEDEX_Settings = string.Empty;

        /// <summary>
        /// XML settings path
        /// </summary>
        string SettingsPath = string.Empty;


        public ApplicationStorage()
        {
            // Get the base Program Data Path
            ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // RALMEDEX Settings folder path
            RALMEDEX_Settings = Path.Combine(ProgramDataPath, "RALMEDEXAudio");

            // Settings file path
            SettingsPath = RALMEDEX_Settings + "\\RALMEDEXSettings.xml";

        }
        
        public Settings GetSettings()
        {
             // Stays null when reading or parsing throws, so callers must handle null as well as
             // empty settings.
             Settings _Settings=null;  
             try
            {
                // Check if the path is exits or not
                if (!Directory.Exists(RALMEDEX_Settings))
                {
                    // The folder is created here so a later save can write the file; a missing
                    // file still yields empty settings.
                    Directory.CreateDirectory(RALMEDEX_Settings);
                }

                // Check if the XML file is exits.
                if (!File.Exists(SettingsPath))
                {
                    return new Settings();
                }

                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                // Closed even when the file does not parse, so a later save can write it.
                using (StreamReader reader = new StreamReader(SettingsPath))
                {
                    _Settings = (Settings)serializer.Deserialize(reader);
                }
            
            }
            catch(Exception)
            {
            
            }
             return _Settings;
        }

        /// <summary>
        /// Throws if the folder does not exist yet, since only GetSettings creates it. The file is
        /// written only once the settings have serialized whole, so a failure leaves it as it was.
        /// </summary>
        public void SaveSettings(Settings _Settings)
        {
        
            XmlSerializer Serializer = new XmlSerializer(typeof(Settings));
            MemoryStream buffer = new MemoryStream();
            TextWriter writer = new StreamWriter(buffer);
            Serializer.Serialize(writer,_Settings);
            writer.Close();
            File.WriteAllBytes(SettingsPath, buffer.ToArray());
        }

        [Serializable]
        public class Settings
        {

            /// <summary>
            /// Reset in the constructor so a fresh or deserialized instance never has a null list.
            /// </summary>
            public List<EachEntry> AllEntries { get; set; }
            public Settings()
            {
                AllEntries = new List<EachEntry>();
            }

            public void SetValue(string _Key, object _Value)
            {
                // Keys match ignoring case, as in GetValue, so a key differing only in case
                // updates the stored entry.
                IEnumerable<EachEntry> FilteredEntry = AllEntries.Where(x => x.Key.ToLower().Equals(_Key.ToLower()));

                if ((FilteredEntry != null) && (FilteredEntry.Count() > 0))
                {
                    // Only the first match is changed; later duplicates keep their old values.
                    FilteredEntry.First().Value = _Value;
                }
                else
                {
                    AllEntries.Add(new EachEntry { Key = _Key, Value = _Value });
                }

            }

            /// <summary>
            /// Returns DefaultValue when no key matches; a null key or stored key throws.
            /// </summary>
            public object GetValue(string _key, object DefaultValue)
            {
                IEnumerable<EachEntry> FilteredEntry = AllEntries.Where(x => x.Key.ToLower().Equals(_key.ToLower()));

                if ((FilteredEntry != null) && (FilteredEntry.Count() > 0))
                {
                    DefaultValue = FilteredEntry.First().Value;
                }

                return DefaultValue;
            }
        }

        /// <summary>
        /// Value is typed object, so the serializer can only write runtime types it knows.
        /// </summary>
        [Serializable]
        public class EachEntry
        {
            public string Key { get; set; }
            public object Value { get; set; }
        }
    }
}
