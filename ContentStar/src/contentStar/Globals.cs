/*
 * Holds the names and shared state the rest of ContentStar reads, along with a few small helpers.
 * META_DICTIONARY and TOOLS_CONFIG stay null until MainWindow.initialise loads them, so anything
 * that reads or builds metadata has to run after the window has loaded. The helpers give a
 * case-blind hash for paths, the device-name prefix, a modal one-line text prompt, and a file
 * watcher. The watcher re-reads the global fields or the type mappings whenever one of those files
 * changes on disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Metadata.Parser;

namespace ContentStar
{
    public static class Globals
    {
        /// <summary>
        /// The watcher in setupFileWatcher matches this name, ignoring case, before it re-reads the
        /// global fields.
        /// </summary>
        public const string GLOBAL_FIELDS_FILE = "GlobalFields.xml";
        /// <summary>
        /// The watcher matches this name, ignoring case, before it re-reads the type mappings.
        /// </summary>
        public const string FILE_TYPE_MAPPING_FILE = "FileTypeMappings.xml";
        /// <summary>
        /// MainWindow.buildBranch joins this name to each branch build folder and to each merge
        /// pack folder.
        /// </summary>
        public const string CONTENT_XML = "content.xml";
        public const string PROJECT_CS_SUFFIX = "_AUTOGEN";
        public const string UNLOCKS_CS_SUFFIX = "_UNLOCKS_AUTOGEN";

        // The definitions that ship with ContentStar, loaded at start
        public static StructureDictionary META_DICTIONARY;
        // The tools config, loaded at start
        public static IConfig TOOLS_CONFIG;
        // The pending changelist files are opened into (0 until one is known)
        public static int ACTIVE_CL = 0;

        /// <summary>
        /// Hash of a path; paths are compared without case
        /// </summary>
        public static int getStringHashCode(string value)
        {
            // Lowering the case first makes paths that differ only in case hash alike, so
            // "Data/A.xml" and "data/a.xml" give the same value.
            return value.ToLowerInvariant().GetHashCode();
        }

        public static string prefixDeviceName(string title)
        {
            // For example, the title "pack1" gives "dlc_pack1".
            return "dlc_" + title;
        }

        /// <summary>
        /// Modal prompt for a line of text; value holds the entered text when it returns OK
        /// </summary>
        public static DialogResult InputBox(string title, string prompt, ref string value, IWin32Window owner)
        {
            // The using block disposes the form and its controls once ShowDialog returns.
            using (Form form = new Form())
            {
                Label label = new Label();
                TextBox textBox = new TextBox();
                Button okButton = new Button();
                Button cancelButton = new Button();

                form.Text = title;
                label.Text = prompt;
                label.SetBounds(9, 12, 378, 40);
                textBox.Text = value;
                textBox.SetBounds(12, 56, 372, 20);
                okButton.Text = "OK";
                // A button with a DialogResult closes the modal form with that result, so neither
                // button needs a click handler.
                okButton.DialogResult = DialogResult.OK;
                okButton.SetBounds(228, 88, 75, 23);
                cancelButton.Text = "Cancel";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.SetBounds(309, 88, 75, 23);

                form.ClientSize = new Size(396, 123);
                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // These make Enter act as OK and Esc act as Cancel.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                DialogResult result = form.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    // The caller's value changes only on OK, so Cancel or closing the form leaves
                    // it as passed in.
                    value = textBox.Text;
                }
                return result;
            }
        }

        /// <summary>
        /// Watch the file and re-read it with its own reader when it changes on disk
        /// </summary>
        public static void setupFileWatcher(FileSystemWatcher watcher, string fullPath)
        {
            // The watcher watches the file's folder and filters on the bare file name, so only
            // that one file raises events.
            watcher.Path = Path.GetDirectoryName(fullPath);
            watcher.Filter = Path.GetFileName(fullPath);
            // A single save can raise more than one Changed event, so the file may be read again
            // several times.
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;
            // The handler runs on a thread-pool thread. appendOutput moves the line onto the
            // window's thread itself.
            watcher.Changed += (sender, e) =>
            {
                OutputWindow.appendOutput(e.FullPath + " changed on disk, reading it again", OutputWindow.MessageType.IMPORTANT);
                // Changes to any other watched name are only logged and are not read again.
                if (string.Compare(e.Name, GLOBAL_FIELDS_FILE, true) == 0)
                {
                    GlobalFieldsManager.readGlobalFields();
                }
                else if (string.Compare(e.Name, FILE_TYPE_MAPPING_FILE, true) == 0)
                {
                    FileTypeMappingMgr.readTypeMappings();
                }
            };
            // Events start only once this is set, which is why Path and Filter are assigned first.
            watcher.EnableRaisingEvents = true;
        }
    }
}
