/*
 * Rebuilds and rewrites a content descriptor kept as tunables under a root structure that holds a
 * dataFiles array and a contentChangeSets array, and provides file exclusion rules read from a
 * separate XML file. preSerialise must run first on the same ContentXML instance. It records the
 * existing data file entries by filename hash, records their order and the order of the files
 * enabled by the project's two change sets, gathers the files enabled by other change sets, and
 * then empties the lists it will refill. writeProject fills the lists again from the kept entries
 * and the project's files, then restores the earlier order. mergeProjects does the same write and
 * then copies change sets from other descriptors. FileExclusions lets callers drop project files
 * by name, build type and platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Base.Editor;
using System.Xml;
using System.Xml.Serialization;
using contentStar;

namespace ContentStar
{
    /// <summary>
    /// The five collections are shared state between preSerialise, writeProject and mergeProjects,
    /// so the write methods depend on preSerialise having filled them on this same instance.
    /// </summary>
    public class ContentXML : MetaFileLoader
    {
       
        public ContentXML()
        {
            // Every root lookup in this class, including those on the merge reader in
            // mergeProjects, uses this tag.
            m_rootTag = "CDataFileMgr::ContentsOfDataFileXml";
            m_dataFilesData = new Dictionary<int, string>();
            m_addedFilesToEnable = new Dictionary<int, string>();
            m_oldDataFiles = new Dictionary<int, StructureTunable>();
            m_oldDataFilesOrder = new List<int>();
            m_oldFilesToEnableOrder = new List<int>();
        }

        /// <summary>
        /// Prepare for xml writing. Seperate out the exsting files from those we want to add to the project
        /// </summary>
        public void preSerialise(contentStar.Project project)
        {
            try
            {
                // The root is found or created before any state is cleared. If it still comes back
                // null, the method only empties the collections and changes nothing in the
                // descriptor.
                StructureTunable rootSt = findOrCreateStructTunableInMetaFile(m_rootTag);
                OutputWindow.appendOutput("Preparing content file for writing " + m_filePath, OutputWindow.MessageType.IMPORTANT);

                // Emptying all five collections stops a second call on the same instance from
                // carrying over hashes, entries or order from the previous write.
                m_dataFilesData.Clear();
                m_addedFilesToEnable.Clear();
                m_oldDataFiles.Clear();
                m_oldDataFilesOrder.Clear();
                m_oldFilesToEnableOrder.Clear();

                if (rootSt != null)
                {
                    // getContentChangeSets never creates the array, so this can be null even when
                    // the root exists. In that case the dataFiles snapshot below still happens,
                    // but all change set handling is skipped.
                    ArrayTunable contentChangeSetsArray = getContentChangeSets();

                    ArrayTunable dataFilesArray = rootSt["dataFiles"] as ArrayTunable;

                    // A missing dataFiles array counts as empty, so nothing is recorded and
                    // nothing is cleared.
                    foreach (StructureTunable dataFile in (dataFilesArray != null ? dataFilesArray.OfType<StructureTunable>() : Enumerable.Empty<StructureTunable>()))
                    {
                        StringTunable filename = dataFile["filename"] as StringTunable;
                        if (filename != null && filename.Value != null)
                        {
                            // Entries are keyed by the hash of the filename text, so two names
                            // that give the same hash are treated as duplicates.
                            int stringHashCode = Globals.getStringHashCode(filename.Value);
                            
                            // The first entry with a given hash is the one kept for reuse. Later
                            // ones are only reported, and their tunables are lost once the array
                            // is cleared.
                            if (!m_oldDataFiles.ContainsKey(stringHashCode))
                            {
                                m_oldDataFiles.Add(stringHashCode, dataFile);
                            }
                            else
                            {
                                OutputWindow.appendOutput("Duplicated filename " + filename.Value + " in content.xml of " + project.m_toolsProject.Name, OutputWindow.MessageType.ERROR);
                            }

                            // The order list is appended for every entry with a filename,
                            // duplicates included. writeProject uses it to put existing entries
                            // back in their previous positions.
                            m_oldDataFilesOrder.Add(stringHashCode);
                        }                       
                    }
                    
                    if (dataFilesArray != null)
                    {
                        // The entry objects survive in m_oldDataFiles. writeProject adds back only
                        // the ones it keeps or matches to a project file.
                        dataFilesArray.Items.Clear();
                    }

                    if (contentChangeSetsArray != null)
                    {
                        // The project owns two change sets whose names are the upper-cased title
                        // plus a suffix. For a title "Pack" the names are "PACK" followed by each
                        // suffix.
                        List<string> checkFileChangeSetList = new List<string>();
                        Structure structureToMimic = Globals.META_DICTIONARY["CDataFileMgr::ContentChangeSet"];
                        checkFileChangeSetList.Add(project.m_title.ToUpper() + Globals.PROJECT_CS_SUFFIX);
                        checkFileChangeSetList.Add(project.m_title.ToUpper() + Globals.UNLOCKS_CS_SUFFIX);

                        // Change sets other than the project's own have all their enabled files
                        // gathered, both the top-level ones and those inside each mapChangeSetData
                        // entry. writeProject will then not enable those files a second time in
                        // the project sets.
                        foreach (StructureTunable contentChangeSet in contentChangeSetsArray.Items.OfType<StructureTunable>())
                        {
                            StringTunable changeSetName = contentChangeSet["changeSetName"] as StringTunable;
                            // This name test is case sensitive, while the lookup of the project's
                            // own sets further down ignores case.
                            if (!checkFileChangeSetList.Contains(changeSetName.Value))
                            {
                                List<ArrayTunable> filesToEnableArraysArray = new List<ArrayTunable>();
                                ArrayTunable mapChangeSetData = contentChangeSet["mapChangeSetData"] as ArrayTunable;
                                // The top-level filesToEnable may be null. The Where filter below
                                // skips it.
                                filesToEnableArraysArray.Add(contentChangeSet["filesToEnable"] as ArrayTunable);
                                foreach (StructureTunable mapChangeSet in (mapChangeSetData != null ? mapChangeSetData.OfType<StructureTunable>() : Enumerable.Empty<StructureTunable>()))
                                {
                                    ArrayTunable filesToEnable = mapChangeSet["filesToEnable"] as ArrayTunable;
                                    if (filesToEnable != null)
                                    {
                                        filesToEnableArraysArray.Add(filesToEnable);
                                    }
                                }

                                foreach (ArrayTunable filesToEnableArray in filesToEnableArraysArray.Where(array => array != null))
                                {
                                    foreach (StringTunable file in filesToEnableArray.OfType<StringTunable>())
                                    {
                                        int stringHashCode = Globals.getStringHashCode(file.Value);

                                        // A file enabled by more than one other change set is
                                        // recorded once and only warned about.
                                        if (!m_addedFilesToEnable.ContainsKey(stringHashCode))
                                        {
                                            m_addedFilesToEnable.Add(stringHashCode, file.Value);
                                        }
                                        else 
                                        { 
                                            OutputWindow.appendOutput("Check for duplicate file reference " + file.Value, OutputWindow.MessageType.WARNING);
                                        }
                                    }
                                }
                                
                            }
                        }

                        //These are used for writing out the files, we have made a list we want to write

                        foreach (string checkChangeSet in checkFileChangeSetList)
                        {
                            // The search runs once for each of the project's two change set names.
                            bool found = false;
                            foreach (StructureTunable contentChangeSet in contentChangeSetsArray.Items.OfType<StructureTunable>())
                            {
                                StringTunable changeSetName = contentChangeSet["changeSetName"] as StringTunable;
                                if (changeSetName != null && string.Compare(changeSetName.Value, checkChangeSet, true) == 0)
                                {
                                    ArrayTunable filesToEnable = contentChangeSet["filesToEnable"] as ArrayTunable;
                                    if (filesToEnable != null)
                                    {
                                        foreach (StringTunable file in filesToEnable.OfType<StringTunable>())
                                        {
                                            // The hashes of both sets go into one order list. Only
                                            // the project set's array is later sorted by it.
                                            m_oldFilesToEnableOrder.Add(Globals.getStringHashCode(file.Value));
                                        }
                                        // The set's enabled list is emptied so that writeProject
                                        // can fill it again with the current project files.
                                        filesToEnable.Items.Clear();
                                    }
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                // If the set is missing, a new ContentChangeSet structure is built
                                // from its metadata definition and only its name is set. This
                                // means the lookups in writeProject will find it.
                                StructureTunable tunable = new StructureTunable(new StructMember(structureToMimic, structureToMimic), contentChangeSetsArray);
                                (tunable["changeSetName"] as StringTunable).Value = checkChangeSet;
                                contentChangeSetsArray.Add(tunable);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged. The collections and arrays may be left partly
                // cleared, and a following writeProject works from that state.
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR);
            }
        }

        /// <summary>
        /// Audio content paths are cut off after the .DAT extension so the game references the container file
        /// </summary>
        private void prepareAudioFileName(ref string filePath)
        {
            // Both separator styles are checked. Only the first ".DAT", in any case, is used. For
            // example "dlc:/audio/sfx/bank.dat/part.awc" becomes "dlc:/audio/sfx/bank.dat". A path
            // without an audio segment or without the extension is left as it is.
            if (filePath.Contains(@"\audio\") || filePath.Contains(@"/audio/"))
            {
                const string extension = ".DAT";
                int cutPosition = filePath.IndexOf(extension, StringComparison.OrdinalIgnoreCase);
                if (cutPosition != -1)
                {
                    filePath = filePath.Remove(cutPosition + extension.Length);
                }
            }
        }

        /// <summary>
        /// Depends on preSerialise having run on this instance. It writes kept entries, then one
        /// entry per project file, enables internal files in the project or unlocks change set, and
        /// finally restores the earlier order of the data files and of the project set's enabled
        /// list.
        /// </summary>
        public void writeProject(contentStar.Project project, List<contentStar.contentTreeNode> filesInProject, string deviceName)
        {
            try
            {
                StructureTunable rootSt = findOrCreateStructTunableInMetaFile(m_rootTag);
                ArrayTunable contentChangeSetsArray = getContentChangeSets();
                ArrayTunable dataFilesArray = (rootSt != null) ? rootSt["dataFiles"] as ArrayTunable : null;

                // Without all three containers nothing is written. The method logs the problem and
                // returns.
                if (rootSt == null || contentChangeSetsArray == null || dataFilesArray == null)
                {
                    OutputWindow.appendOutput("Unable to find or create content data!", OutputWindow.MessageType.IMPORTANT);
                    return;
                }

                ArrayTunable projectEnableFilesArray = null;
                ArrayTunable unlockEnableFilesArray = null;
                // Finds the enabled lists of the project's two change sets, ignoring case. Both
                // must exist, otherwise the method returns at the check below without writing or
                // logging anything.
                foreach (StructureTunable contentChangeSet in contentChangeSetsArray.Items.OfType<StructureTunable>())
                {
                    StringTunable changeSetName = contentChangeSet["changeSetName"] as StringTunable;

                    if (string.Compare(changeSetName.Value, (project.m_title.ToUpper() + Globals.PROJECT_CS_SUFFIX), true) == 0)
                    {
                        projectEnableFilesArray = contentChangeSet["filesToEnable"] as ArrayTunable;
                    }

                    if (string.Compare(changeSetName.Value, (project.m_title.ToUpper() + Globals.UNLOCKS_CS_SUFFIX), true) == 0)
                    {
                        unlockEnableFilesArray = contentChangeSet["filesToEnable"] as ArrayTunable;
                    }
                }

                if (projectEnableFilesArray == null || unlockEnableFilesArray == null)
                {
                    return;
                }

                Structure dataFileDefinition = Globals.META_DICTIONARY["CDataFileMgr::DataFile"];
                StructureTunable dataFile = null;
                StringTunable dataFileName = null;
                EnumTunable fileTypeMapping = null;
                BoolTunable disabled = null;
                BoolTunable persistent = null;
                StringTunable enableFile = null;
                string filePath = String.Empty;
                string typeMapping = String.Empty;
                int stringHashCode = 0;
                bool addFiles = false;

                // Old entries are restored without a matching project file only when they are
                // .ityp files (extension case ignored) or have no extension. Any other old entry
                // comes back only if a project file below produces the same path.
                foreach (KeyValuePair<int, StructureTunable> dataFileMap in m_oldDataFiles)
                {
                    StructureTunable structDef = dataFileMap.Value;
                    StringTunable filename = structDef["filename"] as StringTunable;
                    filePath = filename.Value;
                    stringHashCode = Globals.getStringHashCode(filePath);

                    if (string.Compare(Path.GetExtension(filePath), ".ityp", true) == 0
                        || !Path.HasExtension(filePath) /*is a folder*/)
                    {
                        if (string.Compare((structDef["contents"] as EnumTunable).ValueAsString, "CONTENTS_DEFAULT") == 0)
                        {
                            //CONTENTS_DEFAULT is not a valid option, just stops the tunable saving out. This is only for scripts.
                            structDef.Remove("contents");
                        }

                        // The listed members are stripped from every entry written.
                        foreach (string ommission in m_dataFileOmmisions)
                        {
                            structDef.Remove(ommission);
                        }

                        dataFilesArray.Items.Add(structDef);
                        // Recording the hash here makes the project-file loop skip a file that was
                        // already written as a kept entry.
                        if (!m_dataFilesData.ContainsKey(stringHashCode))
                        {
                            m_dataFilesData.Add(stringHashCode, filePath);
                        }
                        else
                        {
                            OutputWindow.appendOutput("Duplicated filename " + filename.Value + " in content.xml of " + project.m_toolsProject.Name, OutputWindow.MessageType.ERROR);
                        }

                        // A kept entry is enabled in the project set unless another change set
                        // already enables it.
                        if (!m_addedFilesToEnable.ContainsKey(stringHashCode))
                        {
                            enableFile = (StringTunable)TunableFactory.Create(projectEnableFilesArray, (projectEnableFilesArray.Definition as ArrayMember).ElementType);
                            enableFile.Value = filePath;
                            m_addedFilesToEnable.Add(stringHashCode, filePath);
                            projectEnableFilesArray.Add(enableFile);
                        }
                    }
                }

                //All files in our project need to be stitched together with types
                foreach (contentTreeNode fileNode in filesInProject)
                {
                    // Example with deviceName "dlc:/" and relative path "\x64\a.rpf": the joined
                    // text "dlc:/\x64\a.rpf" loses the backslash after the device name, giving
                    // "dlc:/x64\a.rpf". The remaining backslashes are then turned into "/", giving
                    // "dlc:/x64/a.rpf".
                    typeMapping = FileTypeMappingMgr.GetInstance.getFileType(fileNode.FullFilePath);
                    filePath = (deviceName + fileNode.ProjectRelativeFilePath);
                    filePath = filePath.Replace(deviceName + "\\", deviceName);
                    filePath = filePath.Replace("\\", "/");

                    prepareAudioFileName(ref filePath);

                    // contractFilePath may rewrite the path in place. The hash and everything
                    // stored afterwards use its result.
                    BuildManager.contractFilePath(ref filePath);
                    stringHashCode = Globals.getStringHashCode(filePath);
                    dataFile = null;
                    addFiles = false;

                    // A file already written, as a kept entry or as an earlier project file with
                    // the same path, is skipped here without any message.
                    if (!m_dataFilesData.ContainsKey(stringHashCode))
                    {
                        // An existing entry with the same path is reused, so its stored settings
                        // are kept. Only a brand-new entry gets its fields set below.
                        if (m_oldDataFiles.ContainsKey(stringHashCode))
                        {
                            dataFile = m_oldDataFiles[stringHashCode];
                        }

                        if (dataFile == null)
                        {
                            if (typeMapping == null || typeMapping.Length <= 0)
                            {
                                // For a new entry with no known type, the user is asked for the
                                // enum text. The answer is stored through addTypeMapping, and its
                                // return value becomes the type.
                                if (Globals.InputBox("Type mapping missing", "Enter type mapping enum value for " + fileNode.FullFilePath + " (e.g. RPF_FILE):", ref typeMapping, contentStar.Program.getForm()) == DialogResult.OK)
                                {
                                    typeMapping = FileTypeMappingMgr.GetInstance.addTypeMapping(fileNode.FullFilePath, typeMapping);
                                }
                            }

                            // A file that still has no type is not written and not enabled. It
                            // only produces a warning.
                            if (typeMapping == null || typeMapping.Length <= 0)
                            {
                                OutputWindow.appendOutput("File does not have a type mapping! " + fileNode.FullFilePath, OutputWindow.MessageType.WARNING);
                                continue;
                            }
                            dataFile = new StructureTunable(new StructMember(dataFileDefinition, dataFileDefinition), dataFilesArray);
                            addFiles = true;
                        }
                        else 
                        {
                            if (typeMapping == null || typeMapping.Length <= 0)
                            {
                                // For a reused entry with no known type, the type stored in that
                                // entry is registered as the mapping for this file.
                                typeMapping = FileTypeMappingMgr.GetInstance.addTypeMapping(fileNode.FullFilePath, (dataFile["fileType"] as EnumTunable).ValueAsString);
                            }

                            if (typeMapping == null || typeMapping.Length <= 0)
                            {
                                OutputWindow.appendOutput("File does not have a type mapping! " + fileNode.FullFilePath, OutputWindow.MessageType.WARNING);
                                continue;
                            }
                        }

                        dataFileName = dataFile["filename"] as StringTunable;
                        fileTypeMapping = dataFile["fileType"] as EnumTunable;
                        disabled = dataFile["disabled"] as BoolTunable;
                        persistent = dataFile["persistent"] as BoolTunable;

                        // Reused entries and new entries both go through this same clean-up before
                        // being added.
                        if (string.Compare((dataFile["contents"] as EnumTunable).ValueAsString, "CONTENTS_DEFAULT") == 0)
                        {
                            //CONTENTS_DEFAULT is not a valid option, just stops the tunable saving out. This is only for scripts.
                            dataFile.Remove("contents");
                        }

                        foreach (string ommission in m_dataFileOmmisions)
                        {
                            dataFile.Remove(ommission);
                        }

                        if (addFiles)
                        {
                            dataFileName.Value = filePath;
                            // New entries are written disabled. Persistent is set only when the
                            // extension is exactly ".rpf", because Contains on the array is case
                            // sensitive, so "a.RPF" gives false.
                            disabled.Value = true;
                            persistent.Value = m_persistentExtensions.Contains(Path.GetExtension(filePath));
                            fileTypeMapping.ValueAsString = typeMapping;
                        }

                        dataFilesArray.Items.Add(dataFile);
                        if (!m_dataFilesData.ContainsKey(stringHashCode))
                        {
                            m_dataFilesData.Add(stringHashCode, filePath);
                        }
                        else
                        {
                            OutputWindow.appendOutput("Duplicated filename " + filePath + " in content.xml of " + project.m_toolsProject.Name, OutputWindow.MessageType.ERROR);
                        }

                        // Only internal files are enabled, and only if no other change set or
                        // earlier step already enables them. Files of the unlocking meta type go
                        // to the unlocks set and all others go to the project set.
                        if (fileNode.Internal && !m_addedFilesToEnable.ContainsKey(stringHashCode))
                        {
                            enableFile = (StringTunable)TunableFactory.Create(projectEnableFilesArray, (projectEnableFilesArray.Definition as ArrayMember).ElementType);
                            enableFile.Value = filePath;
                            m_addedFilesToEnable.Add(stringHashCode, filePath);

                            if (string.Compare(typeMapping, "CONTENT_UNLOCKING_META_FILE", true) == 0)
                            {
                                unlockEnableFilesArray.Add(enableFile);
                            }
                            else
                            {
                                projectEnableFilesArray.Add(enableFile);
                            }
                        }
                        // For reused entries this logs the values already stored in the entry, not
                        // the defaults set for new ones.
                        OutputWindow.appendOutput("Adding data file " + filePath + " persistent [" + persistent.Value + "] disabled [" + disabled.Value + "]", OutputWindow.MessageType.IMPORTANT);
                    }
                }

                OutputWindow.appendOutput("Sorting files", OutputWindow.MessageType.IMPORTANT);
                {
                    // Entries whose hash appears in the old order are placed first, in that order.
                    // All remaining entries follow in the order they were added. For example, an
                    // old order of B, A and current items A, B, C become B, A, C. Old entries that
                    // were not written this time do not appear.
                    List<ITunable> sortList = new List<ITunable>();
                    for (int i = 0; i < m_oldDataFilesOrder.Count; i++)
                    {
                        int value = m_oldDataFilesOrder[i];
                        // Each lookup scans the whole array, so the cost grows with the number of
                        // old entries times the number of current entries.
                        for (int j = 0; j < dataFilesArray.Items.Count; j++)
                        {
                            StructureTunable file = (dataFilesArray[j] as StructureTunable);
                            StringTunable filename = (file["filename"] as StringTunable);
                            if (value == Globals.getStringHashCode(filename.Value))
                            {
                                sortList.Add(file);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < dataFilesArray.Items.Count; i++)
                    {
                        if (!sortList.Contains(dataFilesArray[i]))
                        {
                            sortList.Add(dataFilesArray[i]);
                        }
                    }
                    dataFilesArray.Clear();
                    foreach (ITunable file in sortList)
                    {
                        dataFilesArray.Add(file);
                    }

                    // The same reordering is applied to the project set's enabled list. The
                    // unlocks set keeps the order in which files were added.
                    List<ITunable> enableFilesSortList = new List<ITunable>();
                    for (int i = 0; i < m_oldFilesToEnableOrder.Count; i++)
                    {
                        int value = m_oldFilesToEnableOrder[i];
                        for (int j = 0; j < projectEnableFilesArray.Items.Count; j++)
                        {
                            StringTunable file = (projectEnableFilesArray[j] as StringTunable);
                            if (value == Globals.getStringHashCode(file.Value))
                            {
                                enableFilesSortList.Add(file);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < projectEnableFilesArray.Items.Count; i++)
                    {
                        if (!enableFilesSortList.Contains(projectEnableFilesArray[i]))
                        {
                            enableFilesSortList.Add(projectEnableFilesArray[i]);
                        }
                    }
                    projectEnableFilesArray.Clear();
                    foreach (ITunable file in enableFilesSortList)
                    {
                        projectEnableFilesArray.Add(file);
                    }
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR);
            }
        }

        /// <summary>
        /// Writes this project first, which fills the hash collections that the merge checks depend
        /// on. It then reads each listed descriptor and copies its change sets into this one.
        /// </summary>
        public void mergeProjects(contentStar.Project project, List<string> contentsToMerge, List<contentStar.contentTreeNode> filesInProject, string deviceName)
        {
            //Write our current project first
            writeProject(project, filesInProject, deviceName);
            try
            {
                StructureTunable rootSt = findOrCreateStructTunableInMetaFile(m_rootTag);

                if (rootSt != null && getContentChangeSets() != null)
                {
                    ArrayTunable contentChangeSetsArray = getContentChangeSets();

                    // A single reader instance is reused for every merged descriptor.
                    ContentXML copyContent = new ContentXML();
                    StructureTunable copyRootSt = null;

                    string basePathSuffix = ":/";

                    foreach (string projToMerge in contentsToMerge)
                    {
                        if (copyContent.read(projToMerge))
                        {
                            copyRootSt = copyContent.findStructTunableInMetaFile(m_rootTag);

                            if (copyRootSt != null)
                            {
                                ArrayTunable copyContentChangeSetsArray = copyRootSt["contentChangeSets"] as ArrayTunable;

                                if (copyContentChangeSetsArray != null)
                                {
                                    foreach (StructureTunable copyContentChangeSet in copyContentChangeSetsArray.OfType<StructureTunable>())
                                    {
                                        StringTunable copyChangeSetName = copyContentChangeSet["changeSetName"] as StringTunable;
                                        ArrayTunable copyFilesToEnable = copyContentChangeSet["filesToEnable"] as ArrayTunable;
                                        ArrayTunable copyChangeSetFiles = null;

                                        foreach (StructureTunable contentChangeSet in contentChangeSetsArray.OfType<StructureTunable>())
                                        {
                                            StringTunable changeSetName = contentChangeSet["changeSetName"] as StringTunable;
                                            
                                            // For a change set with a matching name, ignoring
                                            // case, the files this descriptor already enables in
                                            // that set are removed from the enabled record. This
                                            // lets the copied list admit them again. The record
                                            // stays reduced even if nothing is copied afterwards.
                                            if (string.Compare(copyChangeSetName.Value, changeSetName.Value, true) == 0)
                                            {
                                                //Remove our references to return back to original state for the current project for the time being
                                                copyChangeSetFiles = contentChangeSet["filesToEnable"] as ArrayTunable;
                                                for(int i=0; i<copyChangeSetFiles.Length; ++i)
                                                {
                                                    StringTunable tun = copyChangeSetFiles[i] as StringTunable;
                                                    if (tun != null)
                                                    {
                                                        m_addedFilesToEnable.Remove(Globals.getStringHashCode(tun.Value));
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        for (int i = 0; copyFilesToEnable != null && i < copyFilesToEnable.Length; ++i)
                                        {
                                            StringTunable tun = copyFilesToEnable[i] as StringTunable;
                                            if (tun != null)
                                            {
                                                string copyFilePath = tun.Value;
                                                // The path is rebased onto this device. The text
                                                // after the first ":/" is appended to deviceName.
                                                // For example "other:/x64/a.rpf" with "dlc:/" gives
                                                // "dlc:/x64/a.rpf".
                                                int indexBasePath = copyFilePath.IndexOf(basePathSuffix);
                                                copyFilePath = copyFilePath.Substring(indexBasePath + basePathSuffix.Length);
                                                copyFilePath = deviceName + copyFilePath;
                                                int stringHashCode = Globals.getStringHashCode(copyFilePath);

                                                // A copied file is dropped if it was not written as
                                                // a data file in this descriptor or is already
                                                // enabled. Otherwise it is rewritten to the new path
                                                // and recorded.
                                                if (!m_dataFilesData.ContainsKey(stringHashCode) || m_addedFilesToEnable.ContainsKey(stringHashCode))
                                                {
                                                    copyFilesToEnable.Remove(tun);
                                                    // Remove shifts the later items down by one.
                                                    // Stepping the index back stops the next item from
                                                    // being skipped.
                                                    --i;
                                                }
                                                else
                                                {
                                                    tun.Value = copyFilePath;
                                                    m_addedFilesToEnable.Add(stringHashCode, copyFilePath);
                                                }
                                            }
                                        }

                                        // If any copied files remain, the matching set's whole
                                        // list is replaced by the copied list, or the copied
                                        // change set is appended as a new set. If nothing remains,
                                        // this descriptor is left unchanged for that set.
                                        if (copyFilesToEnable != null && copyFilesToEnable.Length > 0)
                                        {
                                            if (copyChangeSetFiles != null)
                                            {
                                                copyChangeSetFiles.Items = copyFilesToEnable.Items;
                                            }
                                            else
                                            {
                                                contentChangeSetsArray.Items.Add(copyContentChangeSet);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    OutputWindow.appendOutput("Unable to find or create content data!", OutputWindow.MessageType.IMPORTANT);
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR);
            }
        }

        /// <summary>
        /// Looks up without creating. It returns null when the root or the array is absent, or when
        /// the lookup throws, in which case the exception is logged.
        /// </summary>
        public ArrayTunable getContentChangeSets()
        {
            try
            {
                StructureTunable rootSt = findStructTunableInMetaFile(m_rootTag);

                if (rootSt != null)
                {
                    return (rootSt["contentChangeSets"] as ArrayTunable);
                }
            }
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR);
            }
            return null;
        }

        /// <summary>
        /// These members are removed from every data file entry that writeProject writes.
        /// </summary>
        private static string[] m_dataFileOmmisions = { "registerAs", "locked", "loadCompletely", "enforceLsnSorting", "installPartition" };
        /// <summary>
        /// Extensions that mark a new entry as persistent. They are compared with exact case.
        /// </summary>
        private static string[] m_persistentExtensions = { ".rpf" };

        //Prevent us adding duplicate hash-codes to our array
        private Dictionary<int, string> m_dataFilesData;
        //Prevent us adding duplicate hash-codes to our array
        private Dictionary<int, string> m_addedFilesToEnable;

        /// <summary>
        /// Data file entries taken from the descriptor by preSerialise, keyed by filename hash,
        /// with the first occurrence winning. writeProject reuses them to keep existing settings.
        /// </summary>
        private Dictionary<int, StructureTunable> m_oldDataFiles;
        /// <summary>
        /// Filename hashes in their original dataFiles order, one for each entry read, duplicates
        /// included.
        /// </summary>
        private List<int> m_oldDataFilesOrder;
        /// <summary>
        /// Hashes of the files both project change sets enabled before the write, in their original
        /// order.
        /// </summary>
        private List<int> m_oldFilesToEnableOrder;
    }

    /// <summary>
    /// Example implementation of file exclusion, a reader creates a collection of excludes that allows Content Xml Writers to skip writing out files
    /// excluded.
    /// </summary>
    [System.Serializable]
    [XmlRoot("ExcludedFiles")]
    public class FileExclusions
    {
        /// <summary>
        /// Expected shape: an ExcludedFiles root holding an ExclusionArray element, with one
        /// Exclusion element per rule. The rule's fields are read from that element's attributes.
        /// </summary>
        [XmlArray("ExclusionArray")]
        [XmlArrayItem("Exclusion", typeof(ExcludedItem), IsNullable=false)]
        public List<ExcludedItem> m_exclusions = new List<ExcludedItem>();

        /// <summary>
        /// Pass in a full path to our excluded files xml to read in and parse.
        /// </summary>
        public static FileExclusions ReadFile(string filePath)
        {
            // A missing file gives an empty rule set and no error.
            FileExclusions excludeFileList = new FileExclusions();

            if (File.Exists(filePath))
            {
                OutputWindow.appendOutput("Reading " + filePath, OutputWindow.MessageType.IMPORTANT);
                XmlSerializer serializer = new XmlSerializer(typeof(FileExclusions));
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document containing a DTD makes the reader throw instead of processing it, and
                // no external resources are resolved. Errors from reading or deserialising are not
                // caught here and reach the caller.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (TextReader reader = new StreamReader(filePath))
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    excludeFileList = (FileExclusions)serializer.Deserialize(xmlReader);
                    reader.Close();
                }
            }

            return excludeFileList;
        }

        public void CullExcludedNodes(ref List<contentStar.contentTreeNode> nodes, LORVIVIO.Platform.Platform currentPlatform)
        {
            // The platform's directory name is parsed as a BuildPlatform member. Enum.Parse throws
            // if the name is not one.
            BuildManager.BuildPlatform devicePlatform = (BuildManager.BuildPlatform)Enum.Parse(typeof(BuildManager.BuildPlatform), BuildManager.GetDirectoryPlatformName(currentPlatform));

            List<contentStar.contentTreeNode> nodesToCull = new List<contentStar.contentTreeNode>();
            
            foreach (ExcludedItem exclusion in m_exclusions)
            {
                // Only FULL rules cull nodes here. A node is dropped when its path contains the
                // rule's fileName as a substring, is a platform path, and the rule's platform
                // flags include the current platform. Because the match is a substring test,
                // "a.rpf" also matches "xa.rpf".
                if (exclusion.exclusionType == ExclusionType.FULL)
                {
                    foreach (contentStar.contentTreeNode node in nodes)
                    {
                        if (node.FullFilePath.Contains(exclusion.fileName) && BuildManager.isPlatformPath(node.FullFilePath))
                        {
                            if (exclusion.excludedPlatform.HasFlag(devicePlatform))
                            {
                                OutputWindow.appendOutput("Stripping " + node.FullFilePath, OutputWindow.MessageType.IMPORTANT);
                                Console.WriteLine("Stripping " + node.FullFilePath);
                                nodesToCull.Add(node);
                            }
                        }
                    }
                }
            }

            // Except removes the culled nodes and also collapses repeated nodes into one. The
            // reference passed in is replaced by a new list, so other holders of the old list
            // still see every node.
            IEnumerable<contentStar.contentTreeNode> exceptEnumerable = nodes.Except(nodesToCull);
            nodes = exceptEnumerable.ToList();
        }

        /// <summary>
        /// The first rule whose fileName is a substring of the file, whose build type equals the
        /// given one or is NONE, and which names no platform makes this return true. The exclusion
        /// type is not checked. Because a rule without a buildType attribute defaults to ALL, such
        /// a rule matches only when ALL is passed.
        /// </summary>
        public bool IsExcluded(string file, BuildManager.BuildType buildType)
        {
            for (int i = 0; i < m_exclusions.Count; ++i)
            {
                if (file.Contains(m_exclusions[i].fileName))
                {
                    //Is it a global exclusion (0) or one that matches our build type?
                    if (m_exclusions[i].buildType == buildType || m_exclusions[i].buildType == BuildManager.BuildType.NONE)
                    {
                        if (m_exclusions[i].excludedPlatform == BuildManager.BuildPlatform.NONE)
                        {
                            OutputWindow.appendOutput("Stripping " + file, OutputWindow.MessageType.IMPORTANT);
                            Console.WriteLine("Stripping " + file);
                            return true;
                        }
                    }
                }            
            }
            return false;
        }

        /// <summary>
        /// Same test as IsExcluded, except that only FULL rules count.
        /// </summary>
        public bool IsFullyExcluded(string file, BuildManager.BuildType buildType)
        {
            for (int i = 0; i < m_exclusions.Count; ++i)
            {
                if (file.Contains(m_exclusions[i].fileName) && m_exclusions[i].exclusionType == ExclusionType.FULL && m_exclusions[i].excludedPlatform == BuildManager.BuildPlatform.NONE)
                {
                    //Is it a global exclusion (0) or one that matches our build type?
                    if (m_exclusions[i].buildType == buildType || m_exclusions[i].buildType == BuildManager.BuildType.NONE)
                    {
                        OutputWindow.appendOutput("Stripping " + file, OutputWindow.MessageType.IMPORTANT);
                        Console.WriteLine("Stripping " + file);
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// One exclusion rule, filled from the attributes of an Exclusion element.
    /// </summary>
    public class ExcludedItem
    {
        [XmlAttribute("fileName")]
        public string fileName;
        [XmlAttribute("projectName")]
        public string projectName;
        [XmlAttribute("exclusionType")]
        public ExclusionType exclusionType;
        [XmlAttribute("buildType")]
        public BuildManager.BuildType buildType;
        [XmlAttribute("excludedPlatform")]
        public BuildManager.BuildPlatform excludedPlatform;

        /// <summary>
        /// These values apply when an attribute is absent from the XML, because the serializer
        /// creates each item through this constructor before reading its attributes.
        /// </summary>
        public ExcludedItem()
        {
            buildType = BuildManager.BuildType.ALL;
            excludedPlatform = BuildManager.BuildPlatform.NONE;
        }
    }
}
