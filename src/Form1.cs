/*
 * Downloads an update archive from the URL given to the form, shows its progress on a bar and a
 * label, extracts it into the process's current directory, deletes the archive, then starts a
 * program found there and ends the current process. The constructor attaches the WebClient events
 * and starts the download, and the completion handler passes any download error on to UnZip.
 * UnZip's finally block deletes the archive and relaunches whether or not extraction worked. The
 * file name and folder fields are set in DownloadUpdate and must be set before UnZip builds paths
 * from them.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace AutoUpdater
{
    public class Form1 : XtraForm
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl;
        private DevExpress.XtraEditors.LabelControl labelControl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBarControl = new DevExpress.XtraEditors.ProgressBarControl();
            this.labelControl = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBarControl
            // 
            this.progressBarControl.Location = new System.Drawing.Point(21, 22);
            this.progressBarControl.Name = LookupString(0);
            this.progressBarControl.Size = new System.Drawing.Size(362, 27);
            this.progressBarControl.TabIndex = 0;
            // 
            // labelControl
            // 
            this.labelControl.Location = new System.Drawing.Point(21, 55);
            this.labelControl.Name = LookupString(42);
            this.labelControl.Size = new System.Drawing.Size(70, 14);
            this.labelControl.TabIndex = 1;
            this.labelControl.Text = LookupString(42);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 95);
            this.Controls.Add(this.labelControl);
            this.Controls.Add(this.progressBarControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = LookupString(72);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = LookupString(86);
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Control names, captions and file names come from a string table read by offset through
        /// LicenseVerifier, and the cast assumes the value read there is a string.
        /// </summary>
        static string LookupString(int offset)
        {
            return (string)Licensing.Verification.LicenseVerifier.ReadStringAt(offset);
        }

        #region MyVariables
        string DownloadUrl;
        string _UpdateFileName;
        string AppFolder;
        #endregion

        #region WebClientStuff
        WebClient webClient = new WebClient();
        #endregion

        // Instantiation of the form with url to zip file
        public Form1(string url)
        {
            InitializeComponent();

            DownloadUrl = url;

            // Both handlers are attached before LaunchAutoUpdate starts the download, so no
            // progress or completion event is lost.
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.Proxy = WebRequest.DefaultWebProxy;
            webClient.Proxy.Credentials = new NetworkCredential();

            Hide();
            LaunchAutoUpdate();
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            labelControl.Text = StringTable.PrepareFiles;
            // The error is passed on rather than checked here, so a failed or cancelled download
            // still reaches UnZip's cleanup and relaunch.
            UnZip(e.Error);
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBarControl.EditValue = e.ProgressPercentage;
        }

        // Start downloading update
        void DownloadUpdate()
        {
            // For "a/b/update.zip" the last slash precedes "update.zip", which becomes the file
            // name. With no slash, LastIndexOf gives -1, so the start is 0, the length is the full
            // length, and the whole URL is used.
            _UpdateFileName = DownloadUrl.Substring(DownloadUrl.LastIndexOf("/") + 1, DownloadUrl.Length - DownloadUrl.LastIndexOf("/") - 1);
            AppFolder = GetCurrentDirectory();

            try
            {
                WebRequest.Create(DownloadUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LookupString(130));
            }

            try
            {
                labelControl.Text = StringTable.InitiateDownload;
                // DownloadFileAsync returns at once, and the rest of the update continues in the
                // event handlers.
                webClient.DownloadFileAsync(new Uri(DownloadUrl), AppFolder + "\\" + _UpdateFileName);
            }
            catch (WebException ex)
            {
                labelControl.Text = ex.Message;
            }
        }

        // Unzip update file, unless the download failed
        void UnZip(Exception downloadError)
        {
            bool unzipped = false;
            try
            {
                try
                {
                    if (downloadError != null)
                    {
                        // Rethrowing sends a download error to the same catch as an extraction
                        // failure, so both show a message and skip the completion notice.
                        throw downloadError;
                    }
                    ZipHelper.UnZip(AppFolder + "\\" + _UpdateFileName, AppFolder);
                    unzipped = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            finally
            {
                if (unzipped)
                {
                    MessageBox.Show(StringTable.UpdateComplete);
                }
                ProcessStartInfo info = new ProcessStartInfo();
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                File.Delete(AppFolder + "\\" + _UpdateFileName);
                if (File.Exists(AppFolder + LookupString(198)))
                {
                    info.FileName = AppFolder + LookupString(198);
                }

                // When both candidate files exist, this second check overwrites FileName, so the
                // second program is the one started.
                if (File.Exists(AppFolder + LookupString(228)))
                {
                    info.FileName = AppFolder + LookupString(228);
                }

                Process.Start(info);
                // Killing the process right after Application.Exit ends it at once, so the started
                // program can run on its own.
                Application.Exit();

                Process.GetCurrentProcess().Kill();
            }
        }

        // Method to launch autoupdate running
        void LaunchAutoUpdate()
        {
            DownloadUpdate();
        }

        string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        protected override void WndProc(ref Message msg)
        {
            // 0x112 is WM_SYSCOMMAND and 0xF060 is SC_CLOSE, so the window's close command hides
            // the form instead of closing it, and the update keeps running.
            if (msg.Msg == 0x112)
                if (msg.WParam == (IntPtr)0xF060) { Hide(); return; }
            base.WndProc(ref msg);
        }
    }
}
