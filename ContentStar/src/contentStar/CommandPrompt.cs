/*
 * Wraps one hidden cmd.exe child process and one m_p4 object obtained from the project's
 * SCMConnect, both held in static fields shared by every caller. A shell session follows a fixed
 * order: OpenPrompt starts the process, Run writes a single command line and closes standard
 * input, and ClosePrompt drains the redirected output and error streams, waits for exit and
 * disposes the process. createPerforceChangeSet looks up or creates a pending changelist and
 * caches its number in Globals.ACTIVE_CL. The checkout methods then pass the given paths to "add"
 * and "edit" against that changelist. Exceptions are caught and reported to OutputWindow rather
 * than thrown.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using LORVIVIO.SourceControl.Perforce;
using P4API;

namespace ContentStar
{
    public class CommandPrompt
    {
        /// <summary>
        /// Current shell process; each OpenPrompt replaces it and ClosePrompt disposes it, so only
        /// one shell session can be in progress at a time.
        /// </summary>
        static Process m_cmdPrompt;
        /// <summary>
        /// Set by initialise and released by shutdown; the changelist and checkout methods all use
        /// it, so initialise must run before any of them.
        /// </summary>
        static P4 m_p4;

        public static void initialise()
        {
            m_p4 = Globals.TOOLS_CONFIG.Project.SCMConnect();
        }

        public static void shutdown()
        {
            // Disconnect comes before Dispose; calling shutdown before initialise would
            // dereference a null field.
            m_p4.Disconnect();
            m_p4.Dispose();
        }

        public static void OpenPrompt()
        {
            try
            {
                m_cmdPrompt = new System.Diagnostics.Process();
                // The hidden style plus CreateNoWindow keeps the shell invisible, and
                // UseShellExecute must be false for .NET to allow the stream redirection set
                // below.
                m_cmdPrompt.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                m_cmdPrompt.StartInfo.CreateNoWindow = true;
                m_cmdPrompt.StartInfo.FileName = "cmd.exe";
                m_cmdPrompt.StartInfo.UseShellExecute = false;
                m_cmdPrompt.StartInfo.RedirectStandardInput = true;
                m_cmdPrompt.StartInfo.RedirectStandardOutput = true;
                m_cmdPrompt.StartInfo.RedirectStandardError = true;
                m_cmdPrompt.StartInfo.WorkingDirectory = @"x:\";
                m_cmdPrompt.Start();
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Sends one command to the prompt started by OpenPrompt; when printLog is true the command
        /// is echoed to the output window, prefixed with the process name in brackets.
        /// </summary>
        public static void Run(string command, bool printLog)
        {
            try
            {
                if (printLog)
                {
                    OutputWindow.appendOutput("[" + m_cmdPrompt.ProcessName + "] " + command, OutputWindow.MessageType.IMPORTANT, true);
                }
                // AutoFlush pushes the line to cmd.exe at once, and closing standard input sends
                // end-of-file so cmd.exe exits after running the command. A second Run on the same
                // prompt therefore fails on the closed writer and is only logged.
                m_cmdPrompt.StandardInput.AutoFlush = true;
                m_cmdPrompt.StandardInput.WriteLine(command);
                m_cmdPrompt.StandardInput.Close();
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Must follow Run, because it blocks until cmd.exe exits, which only happens once its
        /// input has been closed; it then shows stdout as normal text and stderr as error text when
        /// the flags allow.
        /// </summary>
        public static void ClosePrompt(bool showStdOutput, bool showStdError)
        {   
            try
            {
                StringBuilder sbOutput = new StringBuilder();
                StringBuilder sbError = new StringBuilder();

                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    // These handlers run on thread-pool threads; a null Data marks the end of the
                    // stream and signals the matching wait handle, so the calling thread knows
                    // every line has been appended.
                    m_cmdPrompt.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else 
                        {
                            sbOutput.AppendLine(e.Data);
                        }
                    };

                    m_cmdPrompt.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            sbError.AppendLine(e.Data);
                        }
                    };

                    // Both streams are read asynchronously at the same time so neither pipe can
                    // fill up and stall the child while the other is read; waiting for both end
                    // markers before reading the builders guarantees they are complete.
                    m_cmdPrompt.BeginOutputReadLine();
                    m_cmdPrompt.BeginErrorReadLine();

                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();
                    m_cmdPrompt.WaitForExit();

                    if (showStdOutput)
                    {
                        string stdOut = sbOutput.ToString();
                        if (stdOut.Length > 0)
                        {
                            OutputWindow.appendOutput(stdOut, OutputWindow.MessageType.NORMAL, true);
                            
                        }
                    }

                    if (showStdError)
                    {
                        string stdErr = sbError.ToString();
                        // Any stderr text containing "code -1" suppresses the whole error block,
                        // not just that line.
                        if (!stdErr.Contains("code -1") && stdErr.Length > 0)  // temp fix cus got a java error thing
                        {
                            OutputWindow.appendOutput(stdErr, OutputWindow.MessageType.ERROR, true);
                        }
                    }

                    m_cmdPrompt.Dispose();
                }
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        // find or create the pending changelist that files are opened into
        public static void createPerforceChangeSet()
        {
            try
            {
                // Scans the current user's pending changelists and takes the first one returned
                // whose description starts with the prefix; later matches are ignored.
                bool existingCLFound = false;
                List<string> args = new List<string>();

                string changelistPrefix = "ContentStar DLC Build Data";

                args.Add("-u");
                args.Add(m_p4.User);
                args.Add("-s");
                args.Add("pending");
                foreach (P4Record record in m_p4.Run("changes", false, args.ToArray()))
                {
                    if (record["desc"].StartsWith(changelistPrefix))
                    {
                        existingCLFound = true;
                        // TryParse writes straight into Globals.ACTIVE_CL; if the change number
                        // does not parse, the scan stops, ACTIVE_CL is reset to 0 and the flag is
                        // cleared so a new changelist is created instead.
                        if (int.TryParse(record["change"], out Globals.ACTIVE_CL))
                        {
                            break;
                        }
                        existingCLFound = false;
                        Globals.ACTIVE_CL = 0;
                        break;
                    }
                }

                if (!existingCLFound)
                {
                    // The new description is the prefix followed by the current short date in
                    // brackets, so later scans still find it by prefix; if creation returns null,
                    // ACTIVE_CL keeps whatever value it already had.
                    P4PendingChangelist newCL = m_p4.CreatePendingChangelist(changelistPrefix + " [" + System.DateTime.Now.ToShortDateString() + "]");
                    if (newCL != null)
                    {
                        Globals.ACTIVE_CL = newCL.Number;
                    }
                }

                // 0 is the "no changelist" value that the checkout methods test before adding
                // "-c".
                if (Globals.ACTIVE_CL != 0)
                {
                    OutputWindow.appendOutput("Targeting pending CL [" + Globals.ACTIVE_CL + "]", OutputWindow.MessageType.IMPORTANT, true);
                }
                else
                {
                    OutputWindow.appendOutput("Failed to create/find pending CL!", OutputWindow.MessageType.ERROR, true);
                }
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Opens every path with one "add" call and one "edit" call sharing the same arguments, so
        /// new files get added and existing ones opened for edit; the records returned by Run are
        /// not examined.
        /// </summary>
        public static void perforceCheckoutArray(string[] fullPaths)
        {
            // The changelist is found or created lazily on first use, and once ACTIVE_CL is
            // non-zero it is reused for every later checkout.
            if (Globals.ACTIVE_CL == 0)
            {   
                createPerforceChangeSet();
            }
            try
            {
                List<string> args = new List<string>();

                // Without a changelist the "-c" option is left out and the files are opened
                // without naming one.
                if (Globals.ACTIVE_CL != 0)
                {
                    args.Add("-c");
                    args.Add(Globals.ACTIVE_CL.ToString());
                }

                // Paths follow the "-c" pair in one array; an empty array still runs both commands
                // with no file arguments.
                for (int i = 0; i < fullPaths.Length; i++)
                {
                    OutputWindow.appendOutput("Add/Edit " + fullPaths[i] + " [" + Globals.ACTIVE_CL + "]", OutputWindow.MessageType.IMPORTANT, true);
                    args.Add(fullPaths[i]);
                }

                m_p4.Run("add", false, args.ToArray());    // run p4 add
                m_p4.Run("edit", false, args.ToArray());   // run p4 edit
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }

        /// <summary>
        /// Single-path form of perforceCheckoutArray, with the same lazy changelist lookup and the
        /// same add-then-edit sequence.
        /// </summary>
        public static void perforceCheckout(string fullPath)
        {
            if (Globals.ACTIVE_CL == 0)
            {   
                createPerforceChangeSet();
            }
            try
            {
                List<string> args = new List<string>();

                if (Globals.ACTIVE_CL != 0)
                {
                    args.Add("-c");
                    args.Add(Globals.ACTIVE_CL.ToString());
                }
                args.Add(fullPath);

                OutputWindow.appendOutput("Add/Edit " + fullPath + " [" + Globals.ACTIVE_CL + "]", OutputWindow.MessageType.IMPORTANT, true);

                m_p4.Run("add", false, args.ToArray());    // run p4 add
                m_p4.Run("edit", false, args.ToArray());   // run p4 edit
            }
            catch (Exception e)
            {
                OutputWindow.appendOutput(e.Message, OutputWindow.MessageType.ERROR, true);
            }
        }
    }
}
