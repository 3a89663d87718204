/*
 * Replaces a Java policy folder with a freshly downloaded copy, keeping the previous folder as a
 * "_prefix" backup. The licence box is shown only when the cloud marker file exists. Pressing Fix,
 * or Enter in that box, builds the target path from the marker files and licence, asks for
 * confirmation, downloads the zip to a temp file, moves the old folder aside and extracts the
 * archive. Errors are shown with their stack trace, the temp zip is deleted, and the form then
 * closes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace FixJavaFilePolicy
{
    public partial class frmMain : Form
    {
        #region CAMPI

        /// <summary>
        /// The environment variable, when set, overrides the default download address; it is read
        /// once, when the form is created.
        /// </summary>
        private string _zipUrl = Environment.GetEnvironmentVariable("FIXJAVAFILEPOLICY_ZIP_URL") ?? "https://downloads.vendor.example/servizio/Java/PolicyJava8.zip";

        #endregion

        #region PROPRIETA

        #region IsAzure

        /// <summary>
        /// Checked on every access, so a marker file added or removed while the form is open takes
        /// effect at the next check.
        /// </summary>
        private static bool IsAzure
        {
            get { return File.Exists(@"C:\Gb\azure.gb"); }
        }

        #endregion

        #region IsCloud

        private static bool IsCloud
        {
            get { return File.Exists(@"C:\Gb\gbcloud.gb"); }
        }

        #endregion

        #region Licenza

        private string Licenza
        {
            get { return txtLicenza.Text; }
        }

        #endregion

        #endregion

        #region COSTRUTTORI

        public frmMain()
        {
            InitializeComponent();
        }

        #endregion

        #region METODI

        #region OpenExplorerSelectingFile

        public static void OpenExplorerSelectingFile(string fullFileName)
        {
            // Quotes are stripped so the name cannot end the quoted argument early; null becomes
            // an empty name.
            var safeFileName = (fullFileName ?? string.Empty).Replace("\"", string.Empty);
            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + safeFileName + "\"");
        }

        #endregion

        #endregion

        #region EVENTI

        #region btnFix_Click

        private void btnFix_Click(object sender, EventArgs e)
        {
            // On non-cloud installs the box is hidden, so a licence is required only for cloud.
            if (IsCloud && string.IsNullOrEmpty(txtLicenza.Text))
            {
                MessageBox.Show("Licenza non valida", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // The download goes to a new name in the temp folder and is deleted once the fix is
            // over.
            var zipPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");

            try
            {
                // Example: cloud on Azure with licence ABC gives E:\GB-CLI\ABC\GB; a non-cloud
                // install gives C:, so the policy folder is
                // C:\Entratel-Multifile\prog\Policy_Java\PolicyJava8.
                var rootPath = IsCloud ? (IsAzure ? @"E:\GB-CLI\" : @"C:\GB-CLI\") + Licenza + @"\GB" : @"C:";
                var policyPath = rootPath + @"\Entratel-Multifile\prog\Policy_Java\PolicyJava8";


                var policyPrefixPath = policyPath + @"_prefix";

                // Choosing Cancel skips the download, but the finally block and the closing of the
                // form still run.
                if (MessageBox.Show(this, "Il fix verrò applicato alla cartella " + policyPath, Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    using (var webClient = new WebClient())
                        webClient.DownloadFile(_zipUrl, zipPath);

                    // Only one backup is kept: an earlier _prefix copy is deleted so the move can
                    // succeed, but only when there is a current policy to take its place.
                    if (Directory.Exists(policyPrefixPath) && Directory.Exists(policyPath))
                        Directory.Delete(policyPrefixPath, true);

                    // Throws if the policy folder does not exist, which the outer catch reports
                    // before any download is extracted.
                    Directory.Move(policyPath, policyPrefixPath);

                    // Extracts into the parent folder, so the zip must hold a top-level
                    // PolicyJava8 entry to recreate policyPath. ExtractToDirectory throws if any
                    // entry's file already exists, which is why the old folder is moved aside
                    // first. If extraction fails or leaves no PolicyJava8 folder, the backup is put
                    // back.
                    var policyParentPath = policyPath.Replace("PolicyJava8", "");
                    try
                    {
                        ZipFile.ExtractToDirectory(zipPath, policyParentPath);
                        if (!Directory.Exists(Path.Combine(policyParentPath, "PolicyJava8")))
                            throw new DirectoryNotFoundException("PolicyJava8 non trovata nello zip");
                    }
                    catch
                    {
                        // A partial extraction may have recreated the folder, and it must be
                        // removed before the backup can be moved back under the same name.
                        if (Directory.Exists(policyPath)) Directory.Delete(policyPath, true);
                        Directory.Move(policyPrefixPath, policyPath);
                        throw;
                    }

                    MessageBox.Show(this, "Fix effettuato", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Explorer opens with the new policy folder selected so the user can check the
                    // result.
                    OpenExplorerSelectingFile(policyPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Fix fallito", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // A second box gives the exception text and stack trace after the short failure
                // notice.
                MessageBox.Show(this, ex.Message + Environment.NewLine + ex.StackTrace, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this also holds when the user
                // cancelled or the download never wrote the file.
                File.Delete(zipPath);
            }

            Cursor.Current = Cursors.Default;

            Close();
        }

        #endregion

        #region frm_Shown

        private void frm_Shown(object sender, EventArgs e)
        {
            txtLicenza.Focus();

            txtLicenza.Visible = IsCloud;
            // With the box hidden, the 75-wide button is centred in the 224-wide client area: 75 +
            // 37 = 112, about half of 224.
            if (!txtLicenza.Visible) btnFix.Location = new System.Drawing.Point(75, 19);
        }

        #endregion

        #region txtLicenza_KeyDown

        private void txtLicenza_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter runs the fix; it calls the button's handler directly, so the form closes
            // afterwards just as with a click.
            if (e.KeyCode != Keys.Return) return;

            btnFix_Click(btnFix, EventArgs.Empty);
        }

        #endregion

        #endregion
    }
}
