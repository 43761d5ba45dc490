/*
 * Reads and rewrites the SSetupData structure of a setup metadata file through the base loader's
 * tunable tree. preSerialise moves entries from the flat contentChangeSets array into the
 * GROUP_STARTUP change-set group. writeProject then fills in the device name, name hash, data
 * file, time stamp and sub-pack count, and deletes members that are no longer wanted. Because
 * writeProject deletes contentChangeSets, preSerialise has to run before it. mergeProjects writes
 * the project and then folds change-set groups from other setup files into this one, keeping only
 * the change sets listed as included. Failures inside the try blocks are reported to OutputWindow
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using contentStar;

using LORVIVIO.Metadata;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace ContentStar
{
    public class SetupXML : MetaFileLoader
    {
        /// <summary>
        /// This is the name hash of the group that preSerialise finds or creates; it is matched
        /// ignoring case.
        /// </summary>
        private const String GROUP_STARTUP = "GROUP_STARTUP";

        /// <summary>
        /// writeProject deletes these members from the root structure on every call, whatever they
        /// contain. contentChangeSets is among them, so legacy change sets must be migrated before
        /// the write.
        /// </summary>
        private static string[] m_globalOmmisions = new string[]
        {
            "contentChangeSets",
            "dependencyPackHash",
            "startupScript",
            "scriptCallstackSize"
        };

        public SetupXML()
            : base()
        {
            // Every find call in this class uses this tag to locate the setup structure.
            m_rootTag = "SSetupData";
        }//end method

        //Serialise project into new m_ files and delete non-required data
        public void preSerialise(Project project)
        {
            try
            {
                // findOrCreate gives a file that lacks the root structure a new one here; the null
                // check below covers the case where it can be neither found nor created.
                StructureTunable setupTunable = findOrCreateStructTunableInMetaFile(m_rootTag);

                if (setupTunable != null)
                {
                    // Both getters use find rather than findOrCreate. They give null when the
                    // member isn't an array tunable, or when the lookup throws.
                    ArrayTunable contentChangeSetGroups = getContentChangeSetGroups();
                    ArrayTunable legacyContentChangeSets = getLegacyContentChangeSets();
                    List<String> legacyContentChangeSetValues = new List<string>();

                    //Add legacy change sets to list
                    if (legacyContentChangeSets != null)
                    {
                        foreach (StringTunable legacyContentChangeSet in legacyContentChangeSets.Items.OfType<StringTunable>())
                        {
                            legacyContentChangeSetValues.Add(legacyContentChangeSet.Value);
                        }//end foreach
                        // The legacy values now exist only in the local list. Clearing the array
                        // stops them from being migrated again on a later call.
                        legacyContentChangeSets.Items.Clear();
                    }

                    if (contentChangeSetGroups != null)
                    {
                        StructureTunable standardChangeSetGroup = null;
                        //Find standard group
                        foreach (StructureTunable contentGroup in contentChangeSetGroups.Items.OfType<StructureTunable>())
                        {
                            StringTunable nameHashStringTunable = contentGroup["NameHash"] as StringTunable;
                            if (nameHashStringTunable != null)
                            {
                                if(String.Compare(nameHashStringTunable.Value, GROUP_STARTUP, true) == 0)
                                {
                                    standardChangeSetGroup = contentGroup;
                                    break;
                                }//end if
                            }//end if
                        }//end foreach

                        //If not found, create it
                        if (standardChangeSetGroup == null)
                        {
                            // The new group is built from the array definition's element type, so
                            // it carries the NameHash and ContentChangeSets members that the code
                            // below indexes.
                            IMember elementMemberArray = (contentChangeSetGroups.Definition as ArrayMember).ElementType;
                            StructureTunable newContentChangeSetGroup = TunableFactory.Create(contentChangeSetGroups, elementMemberArray) as StructureTunable;
                            (newContentChangeSetGroup["NameHash"] as StringTunable).Value = GROUP_STARTUP;
                            standardChangeSetGroup = newContentChangeSetGroup;
                            contentChangeSetGroups.Add(newContentChangeSetGroup);
                        }//end if

                        //If found or created, make sure it includes required changesets
                        if (standardChangeSetGroup != null)
                        {
                            ArrayTunable contentChangeSets = standardChangeSetGroup["ContentChangeSets"] as ArrayTunable;
                            IMember elementMember = (contentChangeSets.Definition as ArrayMember).ElementType;

                            //Add legacy change sets into the new mix
                            legacyContentChangeSetValues.Add(project.m_title.ToUpper() + Globals.PROJECT_CS_SUFFIX);
                            legacyContentChangeSetValues.Add(project.m_title.ToUpper() + Globals.UNLOCKS_CS_SUFFIX);

                            foreach (String contentChangeSetName in legacyContentChangeSetValues)
                            {
                                // Each name is checked against the group's current contents, which
                                // include names added earlier in this loop. A legacy name that
                                // appears twice, or again with different case, is therefore added
                                // only once.
                                bool isPresent = false;
                                //Make sure the changeset is not already present
                                foreach (StringTunable contentChangeSet in contentChangeSets.Items.OfType<StringTunable>())
                                {
                                    if (String.Compare(contentChangeSet.Value, contentChangeSetName, true) == 0)
                                    {
                                        isPresent = true;
                                        break;
                                    }
                                }//end foreach

                                //Add if not found
                                if (!isPresent)
                                {
                                    StringTunable newContentChangeSet = TunableFactory.Create(contentChangeSets, elementMember) as StringTunable;
                                    newContentChangeSet.Value = contentChangeSetName;
                                    contentChangeSets.Items.Add(newContentChangeSet);
                                }//end if
                            }//end foreach

                        }//end if
                    }//end
                }//end if
            }
            catch (Exception ex)
            {
                // Any exception ends the migration with an error message; tunables changed before
                // the exception stay changed in the tree.
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }
        }//end method

        /// <summary>
        /// The project's sub-pack count is written only when it is positive. A zero or negative
        /// count leaves the file's value as it is.
        /// </summary>
        public void modifySetupXML(Project project)
        {
            // This lookup is outside any try block, so its exceptions reach the caller.
            StructureTunable setupTunable = findOrCreateStructTunableInMetaFile(m_rootTag);

            if (setupTunable == null)
            {
                return;
            }//end if

            // subPackCount is null when the member is absent or isn't an S32Tunable. The
            // assignment below then throws, and the catch reports the error together with a hint
            // about the parser definition file.
            S32Tunable subPackCount = setupTunable.ContainsKey("subPackCount") ? setupTunable["subPackCount"] as S32Tunable : null;

            if (project.m_subPackCount > 0)
            {
                try
                {

                    subPackCount.Value = project.m_subPackCount;

                }//end try
                catch (Exception err)
                {
                    OutputWindow.appendOutput(err.Message + "Parser file not setup correctly, try updating //depot/gta5/assets_ng/metadata/definitions/game/scene/extracontent.psc", OutputWindow.MessageType.ERROR, true);
                }//end catch
            }//end if
        }//end method


        //Write project data to file
        public void writeProject(Project project, String deviceName)
        {
            try
            {
                StructureTunable setupTunable = findOrCreateStructTunableInMetaFile(m_rootTag);

                if (setupTunable != null)
                {
                    // All six lookups check ContainsKey first, so a missing member gives null and
                    // its step below is skipped. The references are taken before the removals that
                    // follow.
                    StringTunable deviceNameStringTunable = setupTunable.ContainsKey("deviceName") ? setupTunable["deviceName"] as StringTunable : null;
                    StringTunable nameHashStringTunable = setupTunable.ContainsKey("nameHash") ? setupTunable["nameHash"] as StringTunable : null;
                    StringTunable datFileStringTunable = setupTunable.ContainsKey("datFile") ? setupTunable["datFile"] as StringTunable : null;
                    StringTunable timeStampStringTunable = setupTunable.ContainsKey("timeStamp") ? setupTunable["timeStamp"] as StringTunable : null;
                    S32Tunable subPackCountIntTunable = setupTunable.ContainsKey("subPackCount") ? setupTunable["subPackCount"] as S32Tunable : null;
                    EnumTunable typeEnumTunable = setupTunable.ContainsKey("type") ? setupTunable["type"] as EnumTunable : null;

                    //Remove globally omitted tunables
                    foreach(String globalOmission in m_globalOmmisions)
                    {
                        setupTunable.Remove(globalOmission);
                    }//end foreach

                    //Remove dependent ommisions
                    if (typeEnumTunable != null && String.Compare(typeEnumTunable.ValueAsString, "EXTRACONTENT_TU_PACK", true) == 0)
                    {
                        typeEnumTunable.ValueAsString = "EXTRACONTENT_PAID_PACK";
                        setupTunable.Remove("order");
                    }//end if
                    else if (typeEnumTunable != null && String.Compare(typeEnumTunable.ValueAsString, "EXTRACONTENT_PAID_PACK", true) == 0)
                    {
                        setupTunable.Remove("order");
                    }//end if

                    if (deviceNameStringTunable != null)
                    {
                        // This strips the ":/" suffix that getDeviceName appends, so "dlcFoo:/" is
                        // stored as "dlcFoo". Replace removes every occurrence, not only a
                        // trailing one.
                        deviceNameStringTunable.Value = deviceName.Replace(":/", "");
                    }//end if

                    if (datFileStringTunable != null)
                    {
                        // datFile and nameHash are filled only when empty. Values already in the
                        // file take precedence over Globals.CONTENT_XML and the project title.
                        if (datFileStringTunable.Value == null || datFileStringTunable.Value.Length <= 0)
                        {
                            datFileStringTunable.Value = Globals.CONTENT_XML;
                        }//end if
                    }//end if

                    if (nameHashStringTunable != null)
                    {
                        if (nameHashStringTunable.Value == null || nameHashStringTunable.Value.Length <= 0)
                        {
                            nameHashStringTunable.Value = project.m_title;
                        }//end if
                    }//end if

                    if (timeStampStringTunable != null)
                    {
                        // The time stamp is overwritten on every write, in the current culture's
                        // default DateTime format.
                        timeStampStringTunable.Value = DateTime.Now.ToString();
                    }//end if

                    if (subPackCountIntTunable != null)
                    {
                        // Unlike modifySetupXML, this stores the count even when it is zero.
                        subPackCountIntTunable.Value = project.m_subPackCount;
                    }//end if

                    OutputWindow.appendOutput("Writing " + m_filePath + " deviceName [" + (deviceNameStringTunable != null ? deviceNameStringTunable.Value : "") + "] nameHash [" + (nameHashStringTunable != null ? nameHashStringTunable.Value : "") + "]", OutputWindow.MessageType.IMPORTANT, true);
                }//end if
                else
                {
                    OutputWindow.appendOutput("Unable to find or create setup data!", OutputWindow.MessageType.IMPORTANT, true);
                }//end if
            }//end try
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }//end catch
        }//end method



        //Merge changesets from previous project versions
        public void mergeProjects(
            Project project,
            List<String> setupsToMerge,
            ArrayTunable includedChangeSets,
            String deviceName)
        {
            // The target's header fields and omissions are settled first; the merge below then
            // adds groups to the same tunable tree.
            writeProject(project, deviceName);

            try
            {
                // A single loader instance is reused, reading each path in turn. A path whose read
                // returns false is skipped without a message.
                SetupXML setupMetaFile = new SetupXML();
                // Groups created while merging one file are already in this array when later files
                // are checked. A group name that appears in two files is therefore created once
                // and then merged into.
                ArrayTunable contentChangeSetGroups = getContentChangeSetGroups();

                //Read across all setup files that should be merged
                foreach (String filePath in setupsToMerge)
                {
                    if (setupMetaFile.read(filePath))
                    {
                        OutputWindow.appendOutput("Merging setup data from " + filePath, OutputWindow.MessageType.IMPORTANT, true);

                        ArrayTunable mergeChangeSetGroups = setupMetaFile.getContentChangeSetGroups();

                        if (mergeChangeSetGroups != null)
                        {
                            //Loop accross all change set groups
                            foreach (StructureTunable mergeChangeSetGroup in mergeChangeSetGroups.Items.OfType<StructureTunable>())
                            {
                                // nameHashMatch starts true and becomes false when an existing
                                // group has the same name. If it is still true after the loop, the
                                // group has to be created.
                                bool nameHashMatch = true;
                                StringTunable mergeNameHashString = mergeChangeSetGroup["NameHash"] as StringTunable;
                                ArrayTunable mergeContentChangeSets = mergeChangeSetGroup["ContentChangeSets"] as ArrayTunable;

                                //Check if group already exists. If so, merge in changesets to match
                                foreach (StructureTunable contentChangeSetGroup in contentChangeSetGroups.Items.OfType<StructureTunable>())
                                {
                                    StringTunable updateNameHashString = contentChangeSetGroup["NameHash"] as StringTunable;
                                    ArrayTunable updateContentChangeSets = contentChangeSetGroup["ContentChangeSets"] as ArrayTunable;

                                    // Group names are matched exactly, case included, while the
                                    // change-set names below are compared ignoring case.
                                    if (mergeNameHashString.Value == updateNameHashString.Value)
                                    {
                                        nameHashMatch = false;

                                        //Add changesets if not present and included from ui
                                        foreach (StringTunable mergeStringTunable in mergeContentChangeSets.Items.OfType<StringTunable>())
                                        {
                                            // A change set is added only when the target group
                                            // lacks it (ignoring case) and it appears in
                                            // includedChangeSets.
                                            if (!getHasStringValue(updateContentChangeSets, mergeStringTunable) && getIsChangeSetIncluded(includedChangeSets, mergeStringTunable))
                                            {
                                                updateContentChangeSets.Add(mergeStringTunable);
                                            }//end if
                                        }//end foreach
                                    }//end if
                                }//end foreach

                                //If group does not exist, create it with changesets included from ui
                                if (nameHashMatch)
                                {
                                    // The new group takes the merged group's name and only its
                                    // included change sets. If none of them are included, the
                                    // group is still added, empty.
                                    IMember elementMemberArray = (contentChangeSetGroups.Definition as ArrayMember).ElementType;
                                    StructureTunable newStructureTunable = TunableFactory.Create(contentChangeSetGroups, elementMemberArray) as StructureTunable;
                                    StringTunable localNameHashTunable = newStructureTunable["NameHash"] as StringTunable;
                                    ArrayTunable localChangeSetArray = newStructureTunable["ContentChangeSets"] as ArrayTunable;

                                    localNameHashTunable.Value = mergeNameHashString.Value;

                                    //Add if changeset is included
                                    foreach (StringTunable mergeStringTunable in mergeContentChangeSets.Items.OfType<StringTunable>())
                                    {
                                        if (getIsChangeSetIncluded(includedChangeSets, mergeStringTunable))
                                        {
                                            localChangeSetArray.Add(mergeStringTunable);
                                        }//end if
                                    }//end foreach

                                    contentChangeSetGroups.Add(newStructureTunable);
                                }//end if
                            }//end foreach
                        }//end if
                    }//end if
                }//end foreach

            }//end try
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }//end catch
        }//end method


        //Validate if change set is included and should be merged in
        private bool getIsChangeSetIncluded(ArrayTunable changeSets, StringTunable changeSetToCheck)
        {
            // includedChangeSets holds structures with a changeSetName member, not plain strings.
            // The first match ignoring case returns true; an empty array returns false.
            foreach (StructureTunable item in changeSets.OfType<StructureTunable>())
            {
                StringTunable changeSetName = item["changeSetName"] as StringTunable;

                if (String.Compare(changeSetName.Value, changeSetToCheck.Value, true) == 0)
                {
                    return true;
                }
            }//end foreach

            return false;
        }//end method


        //Check if is present in string tunable array
        private bool getHasStringValue(ArrayTunable stringArray, StringTunable stringToCheck)
        {
            // The match ignores case, so "mypack_cs" counts as present when the array holds
            // "MYPACK_CS".
            foreach (StringTunable stringTunable in stringArray.OfType<StringTunable>())
            {
                if (String.Compare(stringTunable.Value, stringToCheck.Value, true) == 0)
                {
                    return true;
                }
            }//end foreach

            return false;
        }//end method


        //Return device name
        public String getDeviceName(Project project)
        {
            // The default comes from Globals.prefixDeviceName applied to the title; a non-empty
            // deviceName in the file replaces it.
            String deviceName = Globals.prefixDeviceName(project.m_title);

            // Unlike the getters below, this call can create the root structure when it is
            // missing.
            StructureTunable setupTunable = findOrCreateStructTunableInMetaFile(m_rootTag);

            if (setupTunable != null)
            {
                StringTunable deviceNameStringTunable = setupTunable["deviceName"] as StringTunable;

                if (deviceNameStringTunable != null && deviceNameStringTunable.Value != null && deviceNameStringTunable.Value.Length > 0)
                {
                    deviceName = deviceNameStringTunable.Value;
                }//end if
            }//end if

            // ":/" is appended to whichever name was chosen; writeProject strips it again before
            // storing the name.
            return deviceName + ":/";
        }//end method


        //Return content change set list
        public ArrayTunable getContentChangeSetGroups()
        {
            try
            {
                // Using find rather than findOrCreate means a file without the root structure
                // gives null here instead of gaining one.
                StructureTunable setupTunable = findStructTunableInMetaFile(m_rootTag);

                if (setupTunable != null)
                {
                    return setupTunable["contentChangeSetGroups"] as ArrayTunable;
                }//end if
            }//end try
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }//end catch

            return null;
        }//end method


        //Return legacy change set list
        public ArrayTunable getLegacyContentChangeSets()
        {
            try
            {
                StructureTunable setupTunable = findStructTunableInMetaFile(m_rootTag);

                if (setupTunable != null)
                {
                    // This flat legacy list is read by preSerialise before writeProject deletes
                    // the member.
                    return setupTunable["contentChangeSets"] as ArrayTunable;
                }//end if
            }//end try
            catch (Exception ex)
            {
                OutputWindow.appendOutput(ex.Message, OutputWindow.MessageType.ERROR, true);
            }//end catch

            return null;
        }//end method

    }//end class
}//end namespace
