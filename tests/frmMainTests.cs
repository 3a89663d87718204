/*
 * Drives frmMain through its real UI inside a fresh temporary working directory. Each test builds
 * a local PolicyJava8.zip, points FIXJAVAFILEPOLICY_ZIP_URL at it as a file URI, and lays out
 * policy folders on disk. It then shows the form and clicks btnFix or presses Enter in txtLicenza.
 * A timer started by Show answers every message box with _answer and logs each box's control texts
 * into _boxes, so tests can assert the sequence of prompts. Outcomes are checked on disk and in
 * explorer.log, and Dispose removes the forms and the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Two forms on two threads at once crash Mono's WinForms driver.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FixJavaFilePolicy.Tests
{
    public class frmMainTests : IDisposable
    {
        /// <summary>
        /// Policy folder of a local install; the tests expect its previous contents to move to this
        /// path plus "_prefix".
        /// </summary>
        private const string Local = @"C:\Entratel-Multifile\prog\Policy_Java\PolicyJava8";

        private readonly string _previousDirectory = Environment.CurrentDirectory;
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly List<string> _boxes = new List<string>();
        /// <summary>
        /// The result the timer gives every box; Cancel on the first confirmation makes the fix
        /// stop with nothing changed.
        /// </summary>
        private DialogResult _answer = DialogResult.OK;

        public frmMainTests()
        {
            // Relative paths such as the zips and explorer.log therefore resolve inside a
            // directory private to this test.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var source = Directory.CreateDirectory(Path.Combine("zip", "PolicyJava8")).FullName;
            File.WriteAllText(Path.Combine(source, "local_policy.jar"), "new");
            // includeBaseDirectory true puts entries under a PolicyJava8/ folder; flat.zip below
            // leaves it out to make extraction fail.
            ZipFile.CreateFromDirectory(source, "PolicyJava8.zip", CompressionLevel.Fastest, true);
            SetZipUrl("PolicyJava8.zip");
            _timer.Tick += (sender, e) =>
            {
                // Requiring DialogResult None skips a box that was already answered but has not
                // closed yet, so each box is logged once.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is frmMain) && f.Visible && f.DialogResult == DialogResult.None);
                if (box == null) return;
                // Joins the Text of every child control with commas; the assertions expect button
                // captions such as "OK,Cancel".
                _boxes.Add(string.Join(",", box.Controls.Cast<Control>().Select(c => c.Text)));
                box.DialogResult = _answer;
            };
        }

        public void Dispose()
        {
            _timer.Dispose();
            // ToList takes a snapshot because disposing a form removes it from OpenForms during
            // the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            var directory = Environment.CurrentDirectory;
            // Leaves the temporary directory first so it is not the current directory while it is
            // deleted.
            Environment.CurrentDirectory = _previousDirectory;
            Directory.Delete(directory, true);
        }

        [Fact]
        public void Start_ShowsLicenceBoxOnlyOnHostedInstall()
        {
            var form = Show();
            Assert.False(Find<TextBox>(form, "txtLicenza").Visible);
            Assert.Equal(new Point(75, 19), Find<Button>(form, "btnFix").Location);
            form.Close();

            // With this marker file present, a newly shown form is expected to show the licence
            // box.
            File.WriteAllText(@"C:\Gb\gbcloud.gb", "");
            Assert.True(Find<TextBox>(Show(), "txtLicenza").Visible);
        }

        [Fact]
        public void Fix_LocalInstall_KeepsOldFolderAsPrefixAndUnpacksZip()
        {
            Install(Local + "_prefix", "earlier.txt");
            Install(Local, "old.txt");
            var form = Show();
            Find<Button>(form, "btnFix").PerformClick();

            Assert.Equal(new[] { "OK,Cancel", "OK" }, _boxes);
            // Only old.txt is expected, so the earlier backup's earlier.txt must be gone.
            Assert.Equal(new[] { "old.txt" }, Directory.GetFiles(Local + "_prefix").Select(Path.GetFileName));
            Assert.Equal("new", File.ReadAllText(Extracted(Local)));
            Assert.Equal("/select," + Local, ExplorerLog());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Fix_Cancelled_ChangesNothing()
        {
            Install(Local, "old.txt");
            _answer = DialogResult.Cancel;
            var form = Show();
            Find<Button>(form, "btnFix").PerformClick();

            Assert.Equal(new[] { "OK,Cancel" }, _boxes);
            Assert.True(File.Exists(Path.Combine(Local, "old.txt")));
            Assert.False(Directory.Exists(Local + "_prefix"));
            Assert.True(form.IsDisposed);
        }

        [Theory]
        [InlineData(false, @"C:\GB-CLI\123\GB")]
        [InlineData(true, @"E:\GB-CLI\123\GB")]
        public void Fix_HostedInstall_NeedsLicenceThenFixesItsFolder(bool azure, string root)
        {
            File.WriteAllText(@"C:\Gb\gbcloud.gb", "");
            // The azure marker moves the expected install root from C: to E:, as in the two
            // InlineData rows.
            if (azure) File.WriteAllText(@"C:\Gb\azure.gb", "");
            var policy = root + @"\Entratel-Multifile\prog\Policy_Java\PolicyJava8";
            Install(policy, "old.txt");
            var form = Show();
            var licence = Find<TextBox>(form, "txtLicenza");
            // An empty licence only brings up one OK box; the form stays open and no folder is
            // moved.
            PressEnter(licence);

            Assert.Equal(new[] { "OK" }, _boxes);
            Assert.False(form.IsDisposed);
            Assert.False(Directory.Exists(policy + "_prefix"));

            // "123" matches the numbered folder in root, after which the fix goes ahead on that
            // hosted folder.
            licence.Text = "123";
            PressEnter(licence);
            Assert.True(File.Exists(Path.Combine(policy + "_prefix", "old.txt")));
            Assert.Equal("new", File.ReadAllText(Extracted(policy)));
            Assert.Equal("/select," + policy, ExplorerLog());
        }

        // Without an installed policy the earlier backup stays; after a failed download or
        // extraction the installed policy is back in place.
        [Theory]
        [InlineData(false, "PolicyJava8.zip")]
        [InlineData(true, "missing.zip")]
        [InlineData(true, "corrupt.zip")]
        [InlineData(true, "flat.zip")]
        public void Fix_Failure_ReportsErrorAndKeepsOldPolicy(bool installed, string zip)
        {
            // Without an installed policy, the old copy already lives in the "_prefix" backup, and
            // that folder must survive.
            var kept = installed ? Local : Local + "_prefix";
            Install(kept, "old.txt");
            File.WriteAllText("corrupt.zip", "not a zip");
            ZipFile.CreateFromDirectory(Path.Combine("zip", "PolicyJava8"), "flat.zip");
            SetZipUrl(zip);
            var form = Show();
            Find<Button>(form, "btnFix").PerformClick();

            // Confirmation, then two OK boxes, the same sequence for every failure case.
            Assert.Equal(new[] { "OK,Cancel", "OK", "OK" }, _boxes);
            Assert.False(File.Exists(Extracted(Local)));
            Assert.True(File.Exists(Path.Combine(kept, "old.txt")));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void OpenExplorerSelectingFile_PassesPathAsOneArgumentWithoutQuotes()
        {
            // A quote and a double space in the path: the quote must be dropped and both spaces
            // kept in one argument.
            frmMain.OpenExplorerSelectingFile(@"C:\a ""b  c");
            Assert.Equal(@"/select,C:\a b  c", ExplorerLog());
        }

        // Shows the form as the program does; the timer answers each message box and records its buttons.
        private frmMain Show()
        {
            var form = new frmMain();
            // Started before Show so that any box opened while the form loads is also answered.
            _timer.Start();
            form.Show();
            // Lets the form's load and show handlers run before the test touches its controls.
            Application.DoEvents();
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void PressEnter(TextBox box)
        {
            // Calls the protected OnKeyDown through reflection to simulate Enter without real
            // keyboard input.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
        }

        private static void Install(string policy, string file)
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(policy).FullName, file), file);
        }

        private static void SetZipUrl(string zip)
        {
            // missing.zip yields a file URI to a file that does not exist, which exercises the
            // failed-download path.
            Environment.SetEnvironmentVariable("FIXJAVAFILEPOLICY_ZIP_URL", new Uri(Path.GetFullPath(zip)).AbsoluteUri);
        }

        // Where btnFix_Click extracts the zip's PolicyJava8 entry: under the policy folder's parent.
        private static string Extracted(string policy)
        {
            // Removing "PolicyJava8" turns Local into "...\Policy_Java\", and appending
            // "PolicyJava8\local_policy.jar" lands back inside the policy folder.
            return Path.Combine(policy.Replace("PolicyJava8", ""), "PolicyJava8", "local_policy.jar");
        }

        private static string ExplorerLog()
        {
            // Polls up to 50 times at 100 ms (about 5 s); a trailing newline marks the log as
            // completely written. Returns null if it never appears.
            for (var i = 0; i < 50; i++, Thread.Sleep(100))
                if (File.Exists("explorer.log") && File.ReadAllText("explorer.log").EndsWith("\n"))
                    return File.ReadAllText("explorer.log").TrimEnd('\n');
            return null;
        }
    }
}
