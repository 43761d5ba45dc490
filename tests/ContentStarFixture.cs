using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using contentStar;
using LORVIVIO.Base.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentStar.Tests
{
    /// <summary>
    /// Every test in the collection shares one fixture and so one running window. Parallel runs are
    /// off for the whole assembly because the fixture changes the process's current folder and
    /// environment.
    /// </summary>
    [CollectionDefinition("ContentStar")]
    public class ContentStarCollection : ICollectionFixture<ContentStarFixture>
    {
    }

    /// <summary>
    /// Starts ContentStar as its users do (Program.Main on a UI thread) on a copy of the sample, with the cmd.exe
    /// stand-in on PATH and the x:\ folder in the current folder.
    /// </summary>
    public class ContentStarFixture : IDisposable
    {
        public static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Each run gets a fresh copy, so tests write there and never into the sample in the output
        /// folder.
        /// </summary>
        public readonly string SampleFolder = Path.Combine(Path.GetTempPath(), "contentstar-" + Guid.NewGuid());
        public readonly MainWindow Window;

        public ContentStarFixture()
        {
            CopyFolder(Path.Combine(OutputFolder, "sample"), SampleFolder);
            // Where x:\ is not a rooted path, this is a folder named x:\ inside the sample folder;
            // the command prompt test expects pwd to print it.
            Directory.CreateDirectory(Path.Combine(SampleFolder, "x:\\"));
            Environment.CurrentDirectory = SampleFolder;
            // These are set before Program.Main starts: the tools config is read from the
            // variable, and the cmd folder comes first on PATH, ahead of any other cmd.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(OutputFolder, "cmd") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable(ConfigFactory.CONFIG_VARIABLE, Path.Combine(SampleFolder, "tools.xml"));

            Thread thread = new Thread(Program.Main);
            // A WinForms UI thread needs STA. A background thread lets the test process exit even
            // if the window stays open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Invoke needs a created handle, so this polls until one exists, with no time limit.
            while (Program.getForm() == null || !Program.getForm().IsHandleCreated)
                Thread.Sleep(50);
            Window = (MainWindow)Program.getForm();
            // WaitFor's result is ignored, so the fixture goes on after about 10 s even if the
            // project tree is still empty.
            WaitFor(() => OnWindow(() => Window.m_projectTree.Nodes.Count) > 0);
        }

        public static void CopyFolder(string source, string destination)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // This relies on every returned path starting with source; empty folders are not
                // copied.
                string target = destination + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public T OnWindow<T>(Func<T> function)
        {
            // Invoke runs the function on the window's thread and blocks until it returns, since
            // controls may only be read there.
            return (T)Window.Invoke(function);
        }

        public string Output
        {
            get { return OnWindow(() => Window.m_outputWindow.Text); }
        }

        public contentTreeNode ProjectNode(string name)
        {
            // Single throws when no top-level node, or more than one, has the name.
            return OnWindow(() => Window.m_projectTree.Nodes.Cast<contentTreeNode>().Single(node => node.Text == name));
        }

        /// <summary>
        /// The file nodes under the node, as the tree holds them
        /// </summary>
        public List<contentTreeNode> Files(TreeNode node)
        {
            return OnWindow(() => AllNodes(node).Where(child => child.NodeType == nodeType.NT_FILE).ToList());
        }

        private static IEnumerable<contentTreeNode> AllNodes(TreeNode node)
        {
            // Nodes come depth first: each child, then its descendants, before the next child.
            return node.Nodes.Cast<contentTreeNode>().SelectMany(child => new[] { child }.Concat(AllNodes(child)));
        }

        /// <summary>
        /// Answers the prompts that open on the window's thread, by title, until the returned timer is disposed
        /// </summary>
        public System.Windows.Forms.Timer AnswerPrompts(Dictionary<string, Action<Form>> answers)
        {
            return OnWindow(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 200;
                // The Windows Forms timer ticks on the window's thread, so it still runs while a
                // modal prompt is open. A matching form is answered on every tick until it closes.
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied first because answering one can close it and
                    // change Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (answers.ContainsKey(form.Text))
                            answers[form.Text](form);
                    }
                };
                timer.Start();
                return timer;
            });
        }

        /// <summary>
        /// Waits for the condition, pumping nothing: the window's thread runs on its own
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            // This checks up to 200 times, 50 ms apart, for about 10 s; the last check decides the
            // result.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// Writes a watched file, trying again while the watcher's read of an earlier change holds it open (Mono
        /// empties the file on such a failed open)
        /// </summary>
        public static void WriteWatchedFile(string path, string text)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(path, text);
                    break;
                }
                catch (IOException) when (attempt < 200)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public void Dispose()
        {
            // Close runs on the window's thread.
            Window.Invoke(new Action(Window.Close));
        }
    }
}
