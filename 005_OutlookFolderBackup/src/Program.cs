/*
 * Runs as the command-line and UI entry point for backing up and restoring Outlook folders. It
 * exits if another instance is running, picks a UI language from the registry, and sets up a
 * licensing library with product details and artwork. That library's working mode decides whether
 * BackupRestore runs in trial or full UI mode. The first recognised command-line keyword then
 * picks a single action, after which the process ends. Any exception thrown during this sequence
 * is logged rather than shown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using JaldaRel.OutlookFoldersBackup;
using JaldaRel.Utils;
using JaldaRel.Licensing.Wrapper;

namespace OutlookFolderBackup
{
    static class Program
    {
        private const string ProductCode = "OutlookFolderBackup";

        //Fix hang after close welcome screen
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The list includes the current process, so a count of 2 means one other copy is
                // already running; with 3 or more, the process exits without showing a message.
                Process[] processesByName = Process.GetProcessesByName("outlookfolderbackup");
                if (processesByName != null && processesByName.Length > 2)
                    return;

                if (processesByName != null && processesByName.Length > 1)
                {
                    MessageBox.Show("Folder Backup for Outlook is currently running", "Folders Backup for Outlook", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // The language code is looked up per user first, then machine-wide, and defaults
                // to "EN" when neither registry key gives a non-empty value.
                string strLang = "";
                string strPath = String.Format(@"Software\4Team\{0}", ProductCode);
                RegistryKey objSubKey = Registry.CurrentUser.OpenSubKey(strPath);
                if (objSubKey != null)
                {
                    try
                    {
                        // The "as String" cast yields null for a missing or non-string value, and
                        // the IsNullOrEmpty check below treats that as unset.
                        strLang = objSubKey.GetValue("Lang") as String;
                    }
                    finally
                    {
                        objSubKey.Dispose();
                    }
                }

                if (String.IsNullOrEmpty(strLang))
                {
                    RegistryKey objSubKeyHKLM = Registry.LocalMachine.OpenSubKey(strPath);
                    try
                    {
                        if (objSubKeyHKLM != null)
                            strLang = objSubKeyHKLM.GetValue("Lang") as String;
                    }
                    finally
                    {
                        if (objSubKeyHKLM != null)
                            objSubKeyHKLM.Dispose();
                    }
                }

                if (String.IsNullOrEmpty(strLang))
                    strLang = "EN";

                Language.LangCodes iCurLCID = Language.LangCodes.EN;
                try
                {
                    // Parsing ignores case, so "de" matches the same member as "DE". An unknown
                    // code makes Enum.Parse throw, and the catch keeps EN without calling
                    // SetLanguage.
                    iCurLCID = (Language.LangCodes)Enum.Parse(typeof(Language.LangCodes), strLang, true);
                    Language.SetLanguage(iCurLCID);
                }
                catch
                {
                    strLang = "EN";
                    iCurLCID = Language.LangCodes.EN;
                }

                CLib4TeamInitParams strInitParam = new CLib4TeamInitParams();

                CLib4Team cLib4Team = new CLib4Team();
                // InitParams fills the structure first, so the product-specific fields set
                // afterwards override its values before InitNET reads them.
                cLib4Team.InitParams(ref strInitParam, System.Reflection.Assembly.GetExecutingAssembly().Location.ToString());

                strInitParam.strProductName = "Folder Backup for Outlook";
                strInitParam.strProductShortName = ProductCode;

                // Unless "WELCOME" appears anywhere in the command line, the library's welcome
                // screen is turned off for this run.
                if (!Environment.CommandLine.ToUpper().Contains("WELCOME"))
                    strInitParam.bDisableWelcomeScr = true;


                strInitParam.eLicMode = eLicMode.eLmNETWithRetrialR;
                // When an email address is available, it is passed to the licensing library as the
                // customer identifier.
                string strUser = RDOProvider.CurrentEmailAddress;
                if (!string.IsNullOrEmpty(strUser))
                    strInitParam.strCustIDString = strUser;

                strInitParam.hLogoAbout = Properties.Resources.OFB_aboutscreenbar.GetHbitmap();
                strInitParam.hLogo = Properties.Resources.OFB_logobar.GetHbitmap();
                strInitParam.hMainIcon = Properties.Resources.OFB_Logo.Handle;
                strInitParam.strLanguage = strLang;
                strInitParam.strLegalCopyright = Language.GetText("mLib4Team", "Copyright");
                strInitParam.strComments = Language.GetText("mLib4Team", "Comments");
                strInitParam.strFileDescription = Language.GetText("mLib4Team", "Description");
                strInitParam.strProductURL = "http://www.product-site.example";

                // Any non-zero result from initialisation ends the program before any command
                // runs.
                int iRes = cLib4Team.InitNET(ref strInitParam);
                if (iRes != 0)
                    return;

                BackupRestore.RunModes eMode = BackupRestore.RunModes.rmUI;

                // Only the trial and registered modes continue; every other working mode returns
                // without doing anything.
                switch(cLib4Team.GetWorkingMode())
                {
                    case (int)eLicMode.eLmTrial:
                        eMode = BackupRestore.RunModes.rmTrial;
                            break;
                    case (int)eLicMode.eLmReg:
                        eMode = BackupRestore.RunModes.rmUI;
                        break;
                    default:
                        return;
                }

                using (BackupRestore objCmdProcessor = new BackupRestore(eMode, iCurLCID))
                {
                    // A null help ID is turned into an empty string before it reaches the
                    // context-help call.
                    objCmdProcessor.HelpAction = (ID) => cLib4Team.ShowContextHelp(ID ?? "");
                    // The whole command line, including the executable path, is uppercased and
                    // split on spaces, so the path token matches no case and is skipped.
                    string[] cmds = Environment.CommandLine.ToUpper().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    // Each case returns, so only the first recognised keyword is acted on.
                    for (int i = 0; i < cmds.Length; ++i)
                    {
                        switch (cmds[i])
                        {
                            case "BACKUP":
                                {
                                    // The next two tokens, when present, are consumed as arguments
                                    // and any missing ones are passed as null. For example,
                                    // "BACKUP INBOX" gives folder "INBOX" and null for the second
                                    // argument.
                                    string strFolder = i + 1 < cmds.Length ? cmds[++i] : null;
                                    objCmdProcessor.BackupFolder(strFolder, i + 1 < cmds.Length ? cmds[++i] : null, true);
                                    return;
                                }
                            case "RESTORE":
                                {
                                    string strFolder = i + 1 < cmds.Length ? cmds[++i] : null;
                                    objCmdProcessor.RestoreFolder(strFolder, i + 1 < cmds.Length ? cmds[++i] : null);
                                    return;
                                }
                            case "OPTIONS":
                                objCmdProcessor.ShowOptionsDialog();
                                return;
                            case "REPORT":
                                cLib4Team.ReportProblem();
                                return;
                            case "ACTIVATE":
                                cLib4Team.Activate();
                                return;
                            case "ABOUT":
                                cLib4Team.ShowAbout();
                                return;
                            case "HELP":
                                cLib4Team.ShowContextHelp((string)null);
                                return;
                            // After the welcome screen closes, the loop below waits until no
                            // window with this process's main title remains. It pumps messages and
                            // sleeps 100 ms between checks, so the process does not exit while
                            // that window is still open.
                            case @"WELCOME":
                                cLib4Team.ShowWelcomeScreen(false, true);
                                string caption = System.Diagnostics.Process.GetCurrentProcess().MainWindowTitle;
                                // The wait only happens when the main window title starts with the
                                // product name, so an empty or unrelated title skips the loop.
                                if (caption.StartsWith(strInitParam.strProductName))
                                {
                                    while (FindWindow(null, caption).ToInt32() != 0)
                                    {
                                        Application.DoEvents();
                                        System.Threading.Thread.Sleep(100);
                                    }
                                }
                                return;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step above are logged instead of reaching the user, and Main
                // then returns normally.
                Logs.Log(ex);
            }

        }
    }
}
