/*
 * Writes a small XML mailbox and drives the provider against it through the OUTLOOK_MAILBOX
 * variable. The mailbox holds one store with a Deleted Items folder, a three-item Projects folder
 * and a search folder. The tests save Projects to a PST and read its backup info back, restore it
 * after edits, and add and remove PSTs in the profile. They also cover the folder and account
 * checks. WriteMailbox rewrites the file and sets the variable together, so a test that needs
 * another account calls it again before creating a provider. Most provider calls go through Call,
 * which picks an overload at run time by argument count and by the type of the first argument.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using JaldaRel.OutlookFoldersBackup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003's RedemptionProvider on a mailbox file written here (named by OUTLOOK_MAILBOX): backup to a
    /// PST and back, PSTs in the profile, the folder and account checks. Members whose signatures name
    /// 003's Interop.Redemption interfaces are called by reflection: those interfaces are marked
    /// [TypeIdentifier], so another assembly can't compile against them (CS1748).
    /// </summary>
    [Collection("OUTLOOK_MAILBOX")]
    public class RedemptionProviderTests : IDisposable
    {
        /// <summary>
        /// These are the entry IDs of the three folders the tests look up; the Deleted Items folder
        /// carries only a default attribute and no entryId.
        /// </summary>
        const string Projects = "P1", IpmRoot = "R0", Search = "S1";
        readonly string dir = Path.Combine(Path.GetTempPath(), "rp-" + Guid.NewGuid().ToString("N"));
        readonly string mailbox;

        public RedemptionProviderTests()
        {
            Directory.CreateDirectory(dir);
            mailbox = Path.Combine(dir, "mailbox.xml");
            // Every test starts from an IMAP account; the account theory overwrites the file with
            // its own value.
            WriteMailbox("IMAP");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        void WriteMailbox(string account)
        {
            new XElement("store", new XAttribute("name", "Mailbox"), new XAttribute("smtp", "ann@example.com"), new XAttribute("account", account),
                new XAttribute("ipmRootId", IpmRoot),
                new XElement("folder", new XAttribute("name", "Deleted Items"), new XAttribute("default", "DeletedItems")),
                new XElement("folder", new XAttribute("name", "Projects"), new XAttribute("entryId", Projects), Mail("A"), Mail("B"), Mail("C")),
                new XElement("folder", new XAttribute("name", "Unread"), new XAttribute("entryId", Search), new XAttribute("search", true))).Save(mailbox);
            // The variable is process-wide; the shared OUTLOOK_MAILBOX collection keeps xunit from
            // running this class in parallel with the sync tests, which set it too.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", mailbox);
        }

        static XElement Mail(string subject, string body = "as written", string modified = "2020-01-01T00:00:00Z")
        {
            // Each item's entryId is "M" plus its subject, so Mail("A") gets MA; MA, MB and MC are
            // the LocalIDs the backup test expects, in that order.
            return new XElement("item", new XAttribute("entryId", "M" + subject), new XElement("Subject", subject), new XElement("Body", body),
                new XElement("LastModificationTime", modified));
        }

        static XElement Folder(string file, string name)
        {
            // Single throws unless exactly one folder of that name exists anywhere in the file,
            // nested folders included.
            return XElement.Load(file).Descendants("folder").Single(f => (string)f.Attribute("name") == name);
        }

        static string[] Items(string file, string folder)
        {
            // Items are flattened to "Subject:Body" strings and sorted, so comparisons ignore item
            // order; for example, Mail("A") yields "A:as written".
            return Folder(file, folder).Elements("item").Select(i => i.Element("Subject").Value + ":" + i.Element("Body").Value).OrderBy(s => s).ToArray();
        }

        /// <summary>The provider's method of that name whose first parameter takes the first argument.</summary>
        static object Call(RedemptionProvider p, string name, params object[] args)
        {
            // Matching the first parameter's type against the runtime argument picks between
            // same-named overloads, such as GetFolder taking a string entry ID; each call here
            // passes a non-null first argument.
            var m = typeof(RedemptionProvider).GetMethods().Single(x => x.Name == name && x.GetParameters().Length == args.Length && x.GetParameters()[0].ParameterType.IsInstanceOfType(args[0]));
            try
            {
                return m.Invoke(p, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception with its original stack lets Assert.Throws see
                // the provider's own exception type. The following throw only satisfies the
                // compiler, since Throw never returns.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static object Folder(RedemptionProvider p, string entryId) { return Call(p, "GetFolder", entryId); }

        FolderBackupInfo Backup(RedemptionProvider p)
        {
            // The backup goes to one PST per test directory, and Items later loads that PST as
            // XML.
            var info = new FolderBackupInfo { PSTFileInfo = new FileInfo(Path.Combine(dir, "backup.pst")) };
            Call(p, "SaveFolderToPST", Folder(p, Projects), info);
            return info;
        }

        [Fact]
        public void SavedFolderAndItsInfoAreReadBackFromThePst()
        {
            using (var p = new RedemptionProvider(null, null))
            {
                var saved = Backup(p);
                var info = p.GetFolderBackupInfo(saved.PSTFileInfo);
                // Inside the PST, the folder sits under a top folder named "Backup of" plus the
                // folder's name.
                Assert.Equal(@"\Backup of Projects\Projects", info.FolderPathInPST);
                Assert.Equal(Projects, info.LocalFolderID);
                Assert.Equal(3, info.ItemsCount);
                Assert.Equal(new[] { "MA", "MB", "MC" }, info.ItemsMapping.Select(m => m.LocalID));
                // The RemoteIDs read back must equal those recorded during the save, in the same
                // order.
                Assert.Equal(saved.ItemsMapping.Select(m => m.RemoteID), info.ItemsMapping.Select(m => m.RemoteID));
            }
            Assert.Equal(new[] { "A:as written", "B:as written", "C:as written" }, Items(Path.Combine(dir, "backup.pst"), "Projects"));
            // Saving must not leave the backup PST attached to the profile's mailbox file.
            Assert.Empty(XElement.Load(mailbox).Elements("pst"));
        }

        [Fact]
        public void RestoreSendsChangedAndNewItemsToDeletedAndBringsBackTheBackup()
        {
            using (var p = new RedemptionProvider(null, null))
            {
                var info = Backup(p);
                var doc = XElement.Load(mailbox);
                var projects = doc.Elements("folder").Single(f => (string)f.Attribute("name") == "Projects");
                // The changed A gets a modification time one second ahead, so it differs from the
                // backed-up copy by time as well as by body.
                projects.Elements("item").Single(i => (string)i.Attribute("entryId") == "MA").ReplaceWith(Mail("A", "changed", DateTime.UtcNow.AddSeconds(1).ToString("o")));
                projects.Elements("item").Single(i => (string)i.Attribute("entryId") == "MB").Remove();
                projects.Add(Mail("D", "new"));
                doc.Save(mailbox);

                // Restore brings all three backed-up items back, including the removed B. The
                // edited A and the new D, which don't match the backup, are moved to Deleted
                // Items.
                Assert.True((bool)Call(p, "RestoreFolderFromPST", Folder(p, Projects), info));
            }
            Assert.Equal(new[] { "A:as written", "B:as written", "C:as written" }, Items(mailbox, "Projects"));
            Assert.Equal(new[] { "A:changed", "D:new" }, Items(mailbox, "Deleted Items"));
        }

        [Fact]
        public void OpenedPstStaysInTheProfileUntilClosed()
        {
            string pst = Path.Combine(dir, "archive.pst");
            using (var p = new RedemptionProvider(null, null))
            {
                // Opening and closing within one provider leaves no pst element. An open that is
                // never closed is still listed in the mailbox file after the provider is disposed.
                p.ClosePST(p.OpenPST(pst));
                Assert.Empty(XElement.Load(mailbox).Elements("pst"));
                p.OpenPST(pst);
            }
            Assert.Equal(pst, (string)XElement.Load(mailbox).Element("pst").Attribute("path"));
            // A fresh provider can close a PST opened by an earlier one, given only its FileInfo;
            // closing detaches the PST but keeps its file on disk.
            using (var p = new RedemptionProvider(null, null))
                p.ClosePST(new FileInfo(pst));
            Assert.Empty(XElement.Load(mailbox).Elements("pst"));
            Assert.True(File.Exists(pst));
        }

        [Fact]
        public void PstWithoutBackupInfoIsRejected()
        {
            string pst = Path.Combine(dir, "other.pst");
            using (var p = new RedemptionProvider(null, null))
            {
                p.ClosePST(p.OpenPST(pst));
                // A PST created by OpenPST has no backup info, so reading it throws a plain
                // Exception whose message contains "Not compatible PST".
                Assert.Contains("Not compatible PST", Assert.Throws<Exception>(() => p.GetFolderBackupInfo(new FileInfo(pst))).Message);
            }
        }

        [Fact]
        public void IpmRootAndSearchFoldersAreNotCompatible()
        {
            using (var p = new RedemptionProvider(null, null))
            {
                // The folder matching the store's ipmRootId and the folder flagged as search are
                // refused, while the ordinary Projects folder passes.
                Assert.False((bool)Call(p, "IsCompatibleFolder", Folder(p, IpmRoot)));
                Assert.False((bool)Call(p, "IsCompatibleFolder", Folder(p, Search)));
                Assert.True((bool)Call(p, "IsCompatibleFolder", Folder(p, Projects)));
            }
        }

        [Theory]
        [InlineData("IMAP", true)]
        [InlineData("Exchange", true)]
        [InlineData("POP3", false)]
        public void ImapAndExchangeAccountsAreRestricted(string account, bool restricted)
        {
            WriteMailbox(account);
            using (var p = new RedemptionProvider(null, null))
                Assert.Equal(restricted, Call(p, "IsRestrictedAccount", Folder(p, Projects)));
        }

        [Fact]
        public void CurrentEmailAddressIsTheProfileUsers()
        {
            // The static property is read without creating a provider and must equal the store's
            // smtp attribute.
            Assert.Equal("ann@example.com", RDOProvider.CurrentEmailAddress);
        }
    }
}
