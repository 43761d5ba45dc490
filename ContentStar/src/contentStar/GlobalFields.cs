/*
 * Stores named banks of string fields and keeps them in an XML file beside the executable.
 * GlobalFieldsManager holds the bank list in a static instance that readGlobalFields replaces and
 * saveGlobalFields writes back after checking the file out. saveGlobalFields pauses the file
 * watcher during the write. Banks are looked up by name ignoring case, and a failed lookup falls
 * back to a default bank that is never saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ContentStar
{
    /// <summary>
    /// Every field starts as an empty string, so an element missing from the XML reads back as
    /// empty rather than null.
    /// </summary>
    [Serializable]
    public class GlobalFields
    {
        [XmlElement("GameTitle")]
        public string m_gameTitle = "";

        [XmlElement("TitleID")]
        public string m_titleID = "";

        [XmlElement("USContentIDFirst")]
        public string m_UScontentIDFirst = "";

        [XmlElement("UScontentIDSecond")]
        public string m_UScontentIDSecond = "";

        [XmlElement("EUcontentIDFirst")]
        public string m_EUcontentIDFirst = "";

        [XmlElement("EUcontentIDSecond")]
        public string m_EUcontentIDSecond = "";

        [XmlElement("JPNcontentIDFirst")]
        public string m_JPNcontentIDFirst = "";

        [XmlElement("JPNcontentIDSecond")]
        public string m_JPNcontentIDSecond = "";

        [XmlElement("KLicensee")]
        public string m_kLicensee = "";

        [XmlElement("PS4USContentIDFirst")]
        public string m_PS4UScontentIDFirst = "";

        [XmlElement("PS4UScontentIDSecond")]
        public string m_PS4UScontentIDSecond = "";

        [XmlElement("PS4EUcontentIDFirst")]
        public string m_PS4EUcontentIDFirst = "";

        [XmlElement("PS4EUcontentIDSecond")]
        public string m_PS4EUcontentIDSecond = "";

        [XmlElement("PS4JPNcontentIDFirst")]
        public string m_PS4JPNcontentIDFirst = "";

        [XmlElement("PS4JPNcontentIDSecond")]
        public string m_PS4JPNcontentIDSecond = "";

        [XmlElement("PS4Entitlement")]
        public string m_PS4Entitlement = "";
    }

    /// <summary>
    /// One named set of fields; m_name is the case-insensitive key the manager searches by.
    /// </summary>
    [Serializable]
    public class GlobalFieldsBank
    {
        [XmlElement("Name")]
        public string m_name = "";

        [XmlElement("Fields")]
        public GlobalFields m_fields = new GlobalFields();
    }

    [Serializable, XmlRoot("GlobalBanks")]
    public class GlobalFieldsManager
    {
        [XmlArray("GlobalFieldBanks"), XmlArrayItem("Bank", typeof(GlobalFieldsBank), IsNullable = false)]
        public List<GlobalFieldsBank> m_globalFieldBanks;

        /// <summary>
        /// Not serialized, so every read recreates it empty through the constructor and no save
        /// writes it out.
        /// </summary>
        [XmlIgnore]
        public GlobalFieldsBank m_defaultBank;

        [XmlIgnore]
        static GlobalFieldsManager m_globFieldMgrInst;

        [XmlIgnore]
        static FileSystemWatcher m_fileWatcher;

        public static void initialise()
        {
            m_globFieldMgrInst = new GlobalFieldsManager();
        }

        /// <summary>
        /// Creates the watcher only for the first path passed in; later calls do nothing.
        /// </summary>
        public static void setupGlobalFieldsWatcher(string fullPath)
        {
            if (m_fileWatcher == null)
            {
                m_fileWatcher = new System.IO.FileSystemWatcher();
                Globals.setupFileWatcher(m_fileWatcher, fullPath);
            }
        }

        /// <summary>
        /// The shared instance is replaced only when the file exists and deserializes; otherwise
        /// the earlier banks remain.
        /// </summary>
        public static void readGlobalFields()
        {
            try
            {
                string globalFieldsFile = Path.Combine(Application.StartupPath, Globals.GLOBAL_FIELDS_FILE);
                if (File.Exists(globalFieldsFile))
                {
                    OutputWindow.appendOutput("Reading " + globalFieldsFile, OutputWindow.MessageType.IMPORTANT, true);
                    XmlSerializer reader = new XmlSerializer(typeof(GlobalFieldsManager));
                    using (System.IO.TextReader file = new System.IO.StreamReader(globalFieldsFile))
                    {   
                        m_globFieldMgrInst = (GlobalFieldsManager)reader.Deserialize(file);
                        setupGlobalFieldsWatcher(globalFieldsFile);
                        file.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Same sequence as the mapping save: check out, pause watcher events, serialize the shared
        /// instance through GetInstance, then resume events, also after a failure.
        /// </summary>
        public static void saveGlobalFields()
        {
            try
            {
                string globalFieldsFile = Path.Combine(Application.StartupPath, Globals.GLOBAL_FIELDS_FILE);
                OutputWindow.appendOutput("Saving " + globalFieldsFile, OutputWindow.MessageType.IMPORTANT, true);
                CommandPrompt.perforceCheckout(globalFieldsFile);
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = false;
                }
                XmlSerializer writer = new XmlSerializer(typeof(GlobalFieldsManager));
                using (TextWriter file = new StreamWriter(globalFieldsFile))
                {
                    writer.Serialize(file, GlobalFieldsManager.GetInstance);
                    file.Close();
                }
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = true;
                }
                setupGlobalFieldsWatcher(globalFieldsFile);
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
                if (m_fileWatcher != null)
                {
                    m_fileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        // constructor
        public GlobalFieldsManager()
        {
            m_globalFieldBanks = new List<GlobalFieldsBank>();
            m_defaultBank = new GlobalFieldsBank();
        }

        [XmlIgnore]
        public static GlobalFieldsManager GetInstance
        {
            get
            {
                return m_globFieldMgrInst;
            }
        }

        /// <summary>
        /// Returns the first bank whose name matches ignoring case, or appends a new bank with
        /// empty fields; "Main" and "MAIN" resolve to the same bank.
        /// </summary>
        public GlobalFieldsBank addOrFindBank(string bankName)
        {
            foreach (var bank in m_globalFieldBanks)
            {
                if (String.Compare(bank.m_name, bankName, true) == 0)
                {
                    return bank;
                }
            }
            GlobalFieldsBank newBank = new GlobalFieldsBank();
            newBank.m_name = bankName;
            addNewGlobalFieldBank(newBank);
            return newBank;
        }

        /// <summary>
        /// Removes only the first match, and the break is required because changing the list inside
        /// foreach would throw on the next step; an unknown name leaves the list unchanged.
        /// </summary>
        public void deleteGlobalFieldBank(string bankName)
        {
            foreach (var bank in m_globalFieldBanks)
            {   
                if (String.Compare(bank.m_name, bankName, true) == 0)
                {
                    m_globalFieldBanks.Remove(bank);
                    break;
                }
            }
        }

        /// <summary>
        /// An unknown name returns the default bank's fields, which are outside the list, so edits
        /// to them are not saved.
        /// </summary>
        public GlobalFields getGlobalFieldsFromBank(string bankName)
        {
            foreach (var bank in m_globalFieldBanks)
            {
                if (String.Compare(bank.m_name, bankName, true) == 0)
                {
                    return bank.m_fields;
                }
            }
            return m_defaultBank.m_fields;
        }

        /// <summary>
        /// Appends without a name check; addOrFindBank or globalFieldBankExists avoid duplicate
        /// names.
        /// </summary>
        public void addNewGlobalFieldBank(GlobalFieldsBank newBank)
        {
            m_globalFieldBanks.Add(newBank);
        }
        public bool globalFieldBankExists(string bankName)
        {
            foreach (var bank in m_globalFieldBanks)
            {
                if (String.Compare(bank.m_name, bankName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
