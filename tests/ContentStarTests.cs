/*
 * Drives the running ContentStar window through the shared fixture and checks its behaviour on the
 * sample copy: the project tree, file type mappings, global field banks, filters, exclusions, the
 * content and setup XML writers, the Perforce store and the watched settings files. Tree and
 * window state is read through OnWindow so it runs on the window's thread, and the dialogs a call
 * opens there are answered by the timer that AnswerPrompts starts. One fixture, and so one window,
 * current folder and Perforce store, serves every test, so changelists, opened files and
 * Globals.ACTIVE_CL left by one test are seen by the next. Tests that rewrite the mappings or
 * global fields file keep its text and write it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using contentStar;
using LORVIVIO.Platform;
using Xunit;

namespace ContentStar.Tests
{
    /// <summary>
    /// The collection name ties the class to ContentStarCollection, so xUnit hands the one
    /// ContentStarFixture to the constructor, and with parallelization off for the assembly the
    /// tests run one at a time against that window.
    /// </summary>
    [Collection("ContentStar")]
    public class ContentStarTests
    {
        private readonly ContentStarFixture m_fixture;

        public ContentStarTests(ContentStarFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// Example: "mpSampleOld/build/dev/content.xml" becomes SampleFolder joined with
        /// mpSampleOld, build, dev and content.xml, using the platform's separator.
        /// </summary>
        private string SampleFile(string relativePath)
        {
            return Path.Combine(m_fixture.SampleFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Single throws unless exactly one mpSample file node matches, so a name found in several
        /// folders, such as mpsample.rpf under both x64 and ps4, needs the folder text to pick one.
        /// </summary>
        private contentTreeNode FileNode(string name, string folder)
        {
            return m_fixture.Files(m_fixture.ProjectNode("mpSample")).Single(node => node.Text == name && node.FullFilePath.Contains(folder));
        }

        [Fact]
        public void StartShowsTheProjectsFilesWithFoldersFirstAndFiltersApplied()
        {
            // The node objects are fetched on the window's thread and their Text and Nodes are
            // read back through OnWindow again, never directly from the test thread.
            List<string> projects = m_fixture.OnWindow(() => m_fixture.Window.m_projectTree.Nodes.Cast<TreeNode>().Select(node => node.Text).ToList());
            TreeNode branch = m_fixture.OnWindow(() => m_fixture.ProjectNode("mpSample").Nodes[0]);
            List<string> branchChildren = m_fixture.OnWindow(() => branch.Nodes.Cast<TreeNode>().Select(node => node.Text).ToList());
            TreeNode common = m_fixture.OnWindow(() => branch.Nodes[0]);
            List<string> commonChildren = m_fixture.OnWindow(() => common.Nodes.Cast<TreeNode>().Select(node => node.Text).ToList());

            Assert.Equal(new[] { "mpSample", "mpSampleOld" }, projects);
            Assert.Equal("dev", m_fixture.OnWindow(() => branch.Text));
            // Folders come before files: the data folder is listed ahead of content_unlocks.meta
            // under common.
            Assert.Equal(new[] { "common", "ps4", "x64" }, branchChildren);
            Assert.Equal(new[] { "data", "content_unlocks.meta" }, commonChildren);
            // Five file nodes remain under mpSample; content.xml sits in its build folder yet is
            // not among the five names listed in the exclusions test, and mpSampleOld shows no
            // files at all.
            Assert.Equal(5, m_fixture.Files(m_fixture.ProjectNode("mpSample")).Count);
            Assert.Empty(m_fixture.Files(m_fixture.ProjectNode("mpSampleOld")));
            Assert.Contains("FileTypeMappings.xml", m_fixture.Output);
        }

        [Fact]
        public void TreeNodesKnowTheirBuildsPathsAndProject()
        {
            contentTreeNode x64File = FileNode("mpsample.rpf", "x64");
            contentTreeNode commonFile = FileNode("shop_ped_apparel.meta", "common");

            // The x64 file is in the Win64 build only, while the common file lists both builds,
            // joined by " // " and each followed by a space.
            Assert.True(x64File.isIncludedInBuild(Platform.Win64));
            Assert.False(x64File.isIncludedInBuild(Platform.PS4));
            Assert.Equal("x64 ", x64File.getIncludedBuildsText());
            Assert.Equal("x64 // PS4 ", commonFile.getIncludedBuildsText());
            // The project-relative path starts with a backslash and uses backslashes whatever the
            // platform's separator.
            Assert.Equal("\\x64\\levels\\mpsample\\mpsample.rpf", x64File.ProjectRelativeFilePath);
            Assert.True(x64File.Internal);

            // A node with the same project but a path in the temp folder is expected to come out
            // not internal once determineInternal runs.
            contentTreeNode outside = new contentTreeNode();
            outside.ContentProject = x64File.ContentProject;
            outside.FullFilePath = Path.GetTempPath();
            outside.determineInternal();
            Assert.False(outside.Internal);

            // toggleBuildStatus flips the project's in-build flag; setBuildStatus puts the old
            // value back because the project object is shared with later tests.
            bool wasInBuild = x64File.ContentProject.getIsInBuild();
            x64File.toggleBuildStatus();
            Assert.NotEqual(wasInBuild, x64File.ContentProject.getIsInBuild());
            x64File.setBuildStatus(wasInBuild);
        }

        [Fact]
        public void FileTypesComeFromRootMetaTagsOrNamesAndAreSavedAndReadBack()
        {
            // The mappings file sits in the output folder, where the running program reads it, not
            // in the sample copy, so its text is kept for the finally block.
            string mappingsFile = Path.Combine(ContentStarFixture.OutputFolder, Globals.FILE_TYPE_MAPPING_FILE);
            string original = File.ReadAllText(mappingsFile);
            FileTypeMappingMgr manager = FileTypeMappingMgr.GetInstance;
            try
            {
                // The added mapping types files by their root element, so content.xml becomes
                // CONTENT_FILE, while .meta and .rpf files keep the types the mappings file
                // already gives them, and the depot list, which matches nothing, gives null.
                FileTypeMapping contentMapping = new FileTypeMapping();
                contentMapping.m_fileType = "CONTENT_FILE";
                contentMapping.m_mappingType = FileTypeMapping.MappingType.DFMT_ROOT_METATAG;
                contentMapping.m_mappingValue = "CDataFileMgr::ContentsOfDataFileXml";
                manager.MappingList.Add(contentMapping);

                Assert.Equal("CONTENT_FILE", manager.getFileType(SampleFile("mpSampleOld/build/dev/content.xml")));
                Assert.Equal("SHOP_PED_APPAREL_META_FILE", manager.getFileType(FileNode("shop_ped_apparel.meta", "common").FullFilePath));
                Assert.Equal("RPF_FILE", manager.getFileType(FileNode("mpsample.rpf", "ps4").FullFilePath));
                Assert.Null(manager.getFileType(SampleFile("p4store/depot")));

                // Saving, re-creating the instance and reading again proves the in-memory mapping
                // survives a trip through the file, so the last check asks the new GetInstance
                // rather than the old manager.
                FileTypeMappingMgr.saveTypeMappings();
                FileTypeMappingMgr.initialise();
                FileTypeMappingMgr.readTypeMappings();
                Assert.Equal("CONTENT_FILE", FileTypeMappingMgr.GetInstance.getFileType(SampleFile("mpSampleOld/build/dev/content.xml")));
            }
            finally
            {
                // Writing the original back and reading it at once restores the mappings in memory
                // without waiting for the file watcher.
                ContentStarFixture.WriteWatchedFile(mappingsFile, original);
                FileTypeMappingMgr.readTypeMappings();
            }
        }

        [Fact]
        public void AMissingFileTypeIsPromptedForAndAdded()
        {
            // notes.txt has no mapping, so addTypeMapping prompts: the timer types ".txt" into the
            // value dialog and confirms adding; the call runs through OnWindow because the dialogs
            // open on the window's thread, where the timer ticks.
            string textFile = SampleFile("notes.txt");
            File.WriteAllText(textFile, "not a metadata file");
            // The list is captured so the TEXT_FILE entry can be removed afterwards; the other.txt
            // check shows the new mapping matches by the ".txt" value, not only for notes.txt.
            List<FileTypeMapping> mappings = FileTypeMappingMgr.GetInstance.MappingList;
            using (m_fixture.AnswerPrompts(new Dictionary<string, Action<Form>>
            {
                { "File path mapping value required", form => { form.Controls.OfType<TextBox>().Single().Text = ".txt"; form.DialogResult = DialogResult.OK; } },
                { "Add missing mapping", form => form.DialogResult = DialogResult.Yes }
            }))
            {
                Assert.Equal("TEXT_FILE", m_fixture.OnWindow(() => FileTypeMappingMgr.GetInstance.addTypeMapping(textFile, "TEXT_FILE")));
            }

            Assert.Equal("TEXT_FILE", FileTypeMappingMgr.GetInstance.getFileType(SampleFile("other.txt")));
            mappings.RemoveAll(mapping => mapping.m_fileType == "TEXT_FILE");
        }

        [Fact]
        public void GlobalFieldBanksAreReadAddedFoundDeletedAndSaved()
        {
            string fieldsFile = Path.Combine(ContentStarFixture.OutputFolder, Globals.GLOBAL_FIELDS_FILE);
            string original = File.ReadAllText(fieldsFile);
            GlobalFieldsManager manager = GlobalFieldsManager.GetInstance;
            try
            {
                // Bank names match without regard to case, and an unknown bank yields the default
                // bank's very fields object, not a copy.
                Assert.Equal("Sample Game", manager.getGlobalFieldsFromBank("MPSAMPLE").m_gameTitle);
                Assert.Same(manager.m_defaultBank.m_fields, manager.getGlobalFieldsFromBank("mpMissing"));

                // Asking again with the name in another case returns the same bank, so no
                // duplicate is added.
                GlobalFieldsBank added = manager.addOrFindBank("mpNew");
                added.m_fields.m_titleID = "NEW00001";
                Assert.Same(added, manager.addOrFindBank("MPNEW"));
                Assert.True(manager.globalFieldBankExists("mpNew"));

                // The new title ID must survive saving and reading back, and deleting with a
                // lower-case name removes the bank.
                GlobalFieldsManager.saveGlobalFields();
                GlobalFieldsManager.initialise();
                GlobalFieldsManager.readGlobalFields();
                Assert.Equal("NEW00001", GlobalFieldsManager.GetInstance.getGlobalFieldsFromBank("mpNew").m_titleID);

                GlobalFieldsManager.GetInstance.deleteGlobalFieldBank("mpnew");
                Assert.False(GlobalFieldsManager.GetInstance.globalFieldBankExists("mpNew"));
            }
            finally
            {
                ContentStarFixture.WriteWatchedFile(fieldsFile, original);
                GlobalFieldsManager.readGlobalFields();
            }
        }

        [Fact]
        public void FileFiltersMatchFileNamesAndRootMetaTags()
        {
            // The filters come from the output folder; a file that is not filter XML, such as the
            // depot list, reads as null.
            FileFilters filters = FileFilters.readFiltersFile(Path.Combine(ContentStarFixture.OutputFolder, "FileFilters.xml"));

            Assert.True(filters.isFileNameFiltered("setup2.xml"));
            Assert.False(filters.isFileNameFiltered("mpsample.rpf"));
            Assert.True(filters.isMetaTagFiltered("SSetupData"));
            Assert.False(filters.isMetaTagFiltered("ShopPedApparel"));
            Assert.Null(FileFilters.readFiltersFile(SampleFile("p4store/depot")));
        }

        [Fact]
        public void FileExclusionsCullByPlatformAndExcludeByBuildType()
        {
            string exclusionsFile = SampleFile("exclusions.xml");
            // Three rules: mpsample.rpf fully excluded on ps4, names containing "unlocks" partly
            // excluded with build type NONE, and names containing "sounds" fully excluded with no
            // platform.
            File.WriteAllText(exclusionsFile,
                "<ExcludedFiles><ExclusionArray>" +
                "<Exclusion fileName=\"mpsample.rpf\" exclusionType=\"Full\" excludedPlatform=\"ps4\" />" +
                "<Exclusion fileName=\"unlocks\" exclusionType=\"Partial\" buildType=\"NONE\" />" +
                "<Exclusion fileName=\"sounds\" exclusionType=\"Full\" />" +
                "</ExclusionArray></ExcludedFiles>");
            FileExclusions exclusions = FileExclusions.ReadFile(exclusionsFile);
            List<contentTreeNode> files = m_fixture.Files(m_fixture.ProjectNode("mpSample"));

            // For Win64 all five files stay; for PS4 both mpsample.rpf nodes go, the x64 one too,
            // so culling goes by file name, and the list passed by ref is replaced with the culled
            // one.
            exclusions.CullExcludedNodes(ref files, Platform.Win64);
            Assert.Equal(5, files.Count);
            exclusions.CullExcludedNodes(ref files, Platform.PS4);
            Assert.Equal(new[] { "shop_ped_apparel.meta", "content_unlocks.meta", "dlc_mpsample_sounds.dat54.rel" }, files.Select(file => file.Text));

            // The "unlocks" rule excludes for ALL though it names NONE, the "sounds" rule excludes
            // for ALL but not NONE, and the platform rule does not exclude mpsample.rpf by build
            // type; IsFullyExcluded holds only for the Full rule.
            Assert.True(exclusions.IsExcluded("content_unlocks.meta", BuildManager.BuildType.ALL));
            Assert.True(exclusions.IsExcluded("dlc_mpsample_sounds.dat54.rel", BuildManager.BuildType.ALL));
            Assert.False(exclusions.IsExcluded("dlc_mpsample_sounds.dat54.rel", BuildManager.BuildType.NONE));
            Assert.False(exclusions.IsExcluded("mpsample.rpf", BuildManager.BuildType.ALL));
            Assert.True(exclusions.IsFullyExcluded("dlc_mpsample_sounds.dat54.rel", BuildManager.BuildType.ALL));
            Assert.False(exclusions.IsFullyExcluded("content_unlocks.meta", BuildManager.BuildType.ALL));
        }

        [Fact]
        public void ContentXmlKeepsOldDataFilesAndAddsTheProjectsFiles()
        {
            // A temporary copy of the untouched sample content.xml from the output folder is used,
            // so the sample copy that the build test writes stays as it was.
            string contentFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(ContentStarFixture.OutputFolder, "sample", "mpSample", "build", "dev", "content.xml"), contentFile);
            contentTreeNode projectNode = m_fixture.ProjectNode("mpSample");
            List<contentTreeNode> files = m_fixture.Files(projectNode);
            // readme.txt has no type mapping; the "Type mapping missing" prompt is cancelled, and
            // the writer is expected to skip the file and report it in the output window.
            contentTreeNode unmapped = new contentTreeNode();
            unmapped.ContentProject = projectNode.ContentProject;
            unmapped.FullFilePath = SampleFile("readme.txt");
            files.Add(unmapped);

            // The calls go read, preSerialise, writeProject, write; only writeProject goes through
            // OnWindow, since it is the step that may prompt.
            ContentXML content = new ContentXML();
            Assert.True(content.read(contentFile));
            content.preSerialise(projectNode.ContentProject);
            using (m_fixture.AnswerPrompts(new Dictionary<string, Action<Form>> { { "Type mapping missing", form => form.DialogResult = DialogResult.Cancel } }))
            {
                m_fixture.OnWindow(() => { content.writeProject(projectNode.ContentProject, files, "dlc_mpSample:/"); return 0; });
            }
            content.write();

            XElement root = XDocument.Load(contentFile).Root;
            // Expected: the x64 and ps4 copies of mpsample.rpf become one %PLATFORM% entry,
            // dlc_mpsample_sounds.dat54.rel is listed as .dat, only the RPF entries are
            // persistent, and the unmapped readme.txt is absent.
            Assert.Equal(new[]
            {
                "dlc_mpSample:/common/data/shop_ped_apparel.meta|SHOP_PED_APPAREL_META_FILE|false",
                "dlc_mpSample:/%PLATFORM%/levels/mpsample/|RPF_FILE|true",
                "dlc_mpSample:/common/content_unlocks.meta|CONTENT_UNLOCKING_META_FILE|false",
                "dlc_mpSample:/%PLATFORM%/levels/mpsample/mpsample.rpf|RPF_FILE|true",
                "dlc_mpSample:/%PLATFORM%/audio/sfx/dlc_mpsample_sounds.dat|AUDIO_SOUNDDATA|false"
            }, root.Element("dataFiles").Elements().Select(file =>
                file.Element("filename").Value + "|" + file.Element("fileType").Value + "|" + file.Element("persistent").Attribute("value").Value));
            // Only the folder entry carries a contents element, CONTENTS_MAP.
            Assert.Equal("CONTENTS_MAP", root.Element("dataFiles").Elements().ElementAt(1).Element("contents").Value);
            Assert.Single(root.Element("dataFiles").Elements().Where(file => file.Element("contents") != null));

            // Change sets are keyed by their names, which are the upper-case project name plus a
            // Globals suffix; the unlocks file goes only to the unlocks set and every other entry
            // to the project set.
            Dictionary<string, string[]> changeSets = root.Element("contentChangeSets").Elements().ToDictionary(
                set => set.Element("changeSetName").Value, set => set.Element("filesToEnable").Elements().Select(file => file.Value).ToArray());
            Assert.Equal(new[]
            {
                "dlc_mpSample:/common/data/shop_ped_apparel.meta",
                "dlc_mpSample:/%PLATFORM%/levels/mpsample/",
                "dlc_mpSample:/%PLATFORM%/levels/mpsample/mpsample.rpf",
                "dlc_mpSample:/%PLATFORM%/audio/sfx/dlc_mpsample_sounds.dat"
            }, changeSets["MPSAMPLE" + Globals.PROJECT_CS_SUFFIX]);
            Assert.Equal(new[] { "dlc_mpSample:/common/content_unlocks.meta" }, changeSets["MPSAMPLE" + Globals.UNLOCKS_CS_SUFFIX]);
            Assert.Contains("File does not have a type mapping! " + unmapped.FullFilePath, m_fixture.Output);
        }

        [Fact]
        public void SetupXmlNamesTheDeviceAndGroupsTheChangeSets()
        {
            // A top-level contentChangeSets holding LEGACY_CS is inserted to check that it is
            // moved into the first group and the top-level element is removed.
            string setupFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(setupFile, File.ReadAllText(SampleFile("mpSampleOld/build/dev/setup2.xml"))
                .Replace("<contentChangeSetGroups>", "<contentChangeSets><Item>LEGACY_CS</Item></contentChangeSets><contentChangeSetGroups>"));
            Project project = m_fixture.ProjectNode("mpSampleOld").ContentProject;
            // The sub pack count is set on the shared project and back to 0 after writing, so
            // later tests see the project as loaded.
            project.m_subPackCount = 3;

            SetupXML setup = new SetupXML();
            Assert.True(setup.read(setupFile));
            // The device name read from the file is mpSampleOld's; the one given to writeProject
            // lands in deviceName without its ":/".
            Assert.Equal("dlc_mpSampleOld:/", setup.getDeviceName(project));
            setup.preSerialise(project);
            setup.writeProject(project, "dlc_renamed:/");
            setup.modifySetupXML(project);
            setup.write();
            project.m_subPackCount = 0;

            XElement root = XDocument.Load(setupFile).Root;
            Assert.Equal("dlc_renamed", root.Element("deviceName").Value);
            Assert.Equal("mpSampleOld", root.Element("nameHash").Value);
            Assert.Equal("EXTRACONTENT_PAID_PACK", root.Element("type").Value);
            Assert.Null(root.Element("order"));
            Assert.Null(root.Element("contentChangeSets"));
            Assert.Equal("3", root.Element("subPackCount").Attribute("value").Value);
            // The first group is expected to list MPSAMPLE_AUTOGEN, then the moved LEGACY_CS, then
            // mpSampleOld's own project and unlocks sets.
            Assert.Equal(new[] { "MPSAMPLE_AUTOGEN", "LEGACY_CS", "MPSAMPLEOLD_AUTOGEN", "MPSAMPLEOLD_UNLOCKS_AUTOGEN" },
                root.Element("contentChangeSetGroups").Elements().First().Element("ContentChangeSets").Elements().Select(set => set.Value));
        }

        [Fact]
        public void BuildWritesTheCheckedProjectsMetadataIntoThePendingChangelist()
        {
            contentTreeNode projectNode = m_fixture.ProjectNode("mpSample");
            // Checking, building and unchecking run in one call on the window's thread, so the
            // build sees only mpSample checked and later tests find it unchecked.
            m_fixture.OnWindow(() => { projectNode.Checked = true; m_fixture.Window.buildCheckedProjects(); projectNode.Checked = false; return 0; });

            XElement content = XDocument.Load(SampleFile("mpSample/build/dev/content.xml")).Root;
            Assert.Equal(5, content.Element("dataFiles").Elements().Count());
            Assert.Equal(new[] { "MPSAMPLE_AUTOGEN", "MPSAMPLE_UNLOCKS_AUTOGEN", "MPSAMPLE_MAP" },
                content.Element("contentChangeSets").Elements().Select(set => set.Element("changeSetName").Value));
            // The map change set enables only the RPF file, under its %PLATFORM% path.
            Assert.Equal("dlc_mpSample:/%PLATFORM%/levels/mpsample/mpsample.rpf", content.Element("contentChangeSets").Elements().Last().Element("filesToEnable").Value);

            XElement setup = XDocument.Load(SampleFile("mpSample/build/dev/setup2.xml")).Root;
            Assert.Equal("dlc_mpSample", setup.Element("deviceName").Value);
            Assert.Equal("2", setup.Element("subPackCount").Attribute("value").Value);
            Assert.Equal(new[] { "GROUP_STARTUP", "GROUP_MAP" }, setup.Element("contentChangeSetGroups").Elements().Select(group => group.Element("NameHash").Value));

            // The store's opened file holds path, action and changelist separated by tabs;
            // content.xml must already be in the depot to be opened for edit, and setup2.xml is
            // not, so it is opened for add.
            string[] opened = File.ReadAllLines(SampleFile("p4store/opened"));
            Assert.Contains(SampleFile("mpSample/build/dev/content.xml") + "\tedit\t" + Globals.ACTIVE_CL, opened);
            Assert.Contains(SampleFile("mpSample/build/dev/setup2.xml") + "\tadd\t" + Globals.ACTIVE_CL, opened);
        }

        [Fact]
        public void PerforceFindsOrCreatesThePendingChangelistAndOpensFiles()
        {
            // With ACTIVE_CL reset to 0 each call must look for a pending changelist; the second
            // call finds the first one instead of creating another, so the store holds a single
            // changelist line.
            Globals.ACTIVE_CL = 0;
            CommandPrompt.createPerforceChangeSet();
            int changelist = Globals.ACTIVE_CL;
            Globals.ACTIVE_CL = 0;
            CommandPrompt.createPerforceChangeSet();

            Assert.NotEqual(0, changelist);
            Assert.Equal(changelist, Globals.ACTIVE_CL);
            Assert.Single(File.ReadAllLines(SampleFile("p4store/changelists")));

            string newFile = SampleFile("new.meta");
            string depotFile = SampleFile("submitted.meta");
            // Depot paths are joined to the store folder before being resolved, so
            // "../submitted.meta" names the sample copy's submitted.meta, which is then opened for
            // edit while new.meta, not in the depot, is opened for add.
            File.AppendAllText(SampleFile("p4store/depot"), "../submitted.meta\n");
            CommandPrompt.perforceCheckoutArray(new[] { newFile, depotFile });
            string[] opened = File.ReadAllLines(SampleFile("p4store/opened"));
            Assert.Contains(newFile + "\tadd\t" + changelist, opened);
            Assert.Contains(depotFile + "\tedit\t" + changelist, opened);
        }

        [Fact]
        public void TheCommandPromptRunsACommandAndShowsItsOutputAndErrors()
        {
            // The command uses shell syntax, found through the cmd folder the fixture puts first
            // on PATH.
            CommandPrompt.OpenPrompt();
            CommandPrompt.Run("pwd; echo prompt-output; echo prompt-error >&2", true);
            CommandPrompt.ClosePrompt(true, true);

            string output = m_fixture.Output;
            Assert.Contains("pwd; echo prompt-output", output);
            // pwd prints the folder literally named x:\ inside the sample copy, which the fixture
            // creates, and the echo follows on the next line; standard error is shown in the
            // output window too.
            Assert.Contains(Path.Combine(m_fixture.SampleFolder, "x:\\") + "\nprompt-output", output);
            Assert.Contains("prompt-error", output);
        }

        [Fact]
        public void WatchedFilesAreReadAgainWhenTheyChangeOnDisk()
        {
            // Both files are watched by the running program, so after rewriting them WaitFor polls
            // up to 200 times at 50 ms, about ten seconds, until the changes are read; a.rpx maps
            // to RPF_FILE only once ".rpf" became ".rpx".
            string mappingsFile = Path.Combine(ContentStarFixture.OutputFolder, Globals.FILE_TYPE_MAPPING_FILE);
            string fieldsFile = Path.Combine(ContentStarFixture.OutputFolder, Globals.GLOBAL_FIELDS_FILE);
            string originalMappings = File.ReadAllText(mappingsFile);
            string originalFields = File.ReadAllText(fieldsFile);
            try
            {
                ContentStarFixture.WriteWatchedFile(mappingsFile, originalMappings.Replace(".rpf", ".rpx"));
                ContentStarFixture.WriteWatchedFile(fieldsFile, originalFields.Replace("Sample Game", "Changed Game"));

                Assert.True(ContentStarFixture.WaitFor(() => FileTypeMappingMgr.GetInstance.getFileType("a.rpx") == "RPF_FILE"));
                Assert.True(ContentStarFixture.WaitFor(() => GlobalFieldsManager.GetInstance.getGlobalFieldsFromBank("mpSample").m_gameTitle == "Changed Game"));
            }
            finally
            {
                // Restoring waits for the watcher to read the original text again, but does not
                // assert it, so a slow read leaves the test passing.
                ContentStarFixture.WriteWatchedFile(mappingsFile, originalMappings);
                ContentStarFixture.WriteWatchedFile(fieldsFile, originalFields);
                ContentStarFixture.WaitFor(() => FileTypeMappingMgr.GetInstance.getFileType("a.rpf") == "RPF_FILE");
                ContentStarFixture.WaitFor(() => GlobalFieldsManager.GetInstance.getGlobalFieldsFromBank("mpSample").m_gameTitle == "Sample Game");
            }
        }
    }
}
