/*
 * Fetches a JSON manifest, shows whether an update is needed, and on request downloads, verifies
 * and installs the packaged overlay build into Root. CheckAsync fills the shared Manifest field
 * that UpdateAsync later reads, so the package URL, hash and version come from the last successful
 * check. UpdateAsync downloads a zip to a temporary file, checks its SHA-256 against the manifest,
 * extracts it to a fresh staging folder, copies it over Root, then records the version. The
 * Updating flag blocks overlapping runs, and a finally block always deletes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

public sealed partial class SelleVikLauncher : Window
{
        async void RefreshAsync()
        {
            await CheckAsync();
        }

        async Task CheckAsync()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (var http = new WebClient())
                {
                    http.Headers[HttpRequestHeader.UserAgent] = "SelleVik Launcher/1.0";
                    // The millisecond timestamp makes every request URL unique, so an intermediate
                    // cache cannot return an older manifest.
                    string raw = await http.DownloadStringTaskAsync(ManifestUrl + "?t=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                    // If the JSON is not an object, `as` yields null and the indexer on the next
                    // line throws, which sends control to the offline branch.
                    Manifest = Json.DeserializeObject(raw) as Dictionary<string, object>;
                }
                // A manifest without "title" throws KeyNotFoundException, which also ends in
                // offline mode.
                NewsTitle.Text = Convert.ToString(Manifest["title"]);
                NewsBody.Text = Manifest.ContainsKey("notes") ? Convert.ToString(Manifest["notes"]) : "Official SelleVik update is ready.";
                VersionText.Text = "INSTALLED " + LocalVersion() + "   |   AVAILABLE " + RemoteVersion();
                bool missing = !File.Exists(Path.Combine(Root, "SelleVik Fortnite Overlay.exe"));
                bool skipInstall = false;
                if (Manifest != null && Manifest.ContainsKey("skipInstallIfFilePresent"))
                {
                    // This is true only when the manifest names this executable's own file name,
                    // and it then forces the ready state even if an update is needed or the
                    // overlay is missing.
                    skipInstall = Convert.ToString(Manifest["skipInstallIfFilePresent"]) == System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
                if ((NeedsUpdate() || missing) && !skipInstall)
                {
                    Status.Text = "UPDATE REQUIRED"; MainButton.Content = "INSTALL UPDATE"; MainButton.IsEnabled = true; MainButton.Background = B("#049A55");
                    Progress.Value = 0;
                }
                else
                {
                    Status.Text = "READY TO LAUNCH"; MainButton.Content = "LAUNCH SELLEVIK"; MainButton.IsEnabled = true; MainButton.Background = B("#6D4AFF");
                    Progress.Value = 100;
                }
            }
            catch (Exception ex)
            {
                Status.Text = "UPDATE SERVICE UNAVAILABLE";
                NewsTitle.Text = "Offline mode";
                NewsBody.Text = "You can still launch the installed SelleVik build.\n" + ex.Message;
                MainButton.Content = "LAUNCH INSTALLED BUILD";
                // In offline mode launching is offered only if the overlay executable is already
                // on disk.
                MainButton.IsEnabled = File.Exists(Path.Combine(Root, "SelleVik Fortnite Overlay.exe"));
            }
        }

        async void MainAction()
        {
            // The download path runs only when NeedsUpdate reports true.
            if (!NeedsUpdate()) { Launch(); return; }
            await UpdateAsync();
        }

        async Task UpdateAsync()
        {
            // The Updating flag stops a second click from starting a parallel download.
            if (Updating) return;
            if (!NeedsUpdate() && File.Exists(Path.Combine(Root, "SelleVik Fortnite Overlay.exe"))) { Launch(); return; }
            Updating = true;
            MainButton.IsEnabled = false;
            MainButton.Content = "UPDATING...";
            Status.Text = "DOWNLOADING UPDATE";
            // GUID-based names keep concurrent or leftover runs from colliding in the temp folder.
            string zip = Path.Combine(Path.GetTempPath(), "SelleVik-update-" + Guid.NewGuid().ToString("N") + ".zip");
            string stage = Path.Combine(Path.GetTempPath(), "SelleVik-stage-" + Guid.NewGuid().ToString("N"));
            try
            {
                // WebClient raises progress events off the UI thread, so Dispatcher.Invoke
                // marshals the updates; for example, 5242880 bytes received shows as 5.0 MB.
                DownloadProgressChangedEventHandler progress = (s, e) => Dispatcher.Invoke(delegate
                {
                    Progress.Value = e.ProgressPercentage;
                    Status.Text = e.ProgressPercentage + "  |  " + (e.BytesReceived / 1048576.0).ToString("0.0") + " MB OF " + (e.TotalBytesToReceive / 1048576.0).ToString("0.0") + " MB";
                });
                using (var http = new WebClient())
                {
                    http.Headers[HttpRequestHeader.UserAgent] = "SelleVik Launcher/1.0";
                    http.DownloadProgressChanged += progress;
                    // If the last check failed, Manifest may be null and this throws, ending in
                    // UPDATE FAILED.
                    await http.DownloadFileTaskAsync(new Uri(Convert.ToString(Manifest["package"])), zip);
                }
                Status.Text = "VERIFYING PACKAGE";
                string expected = Convert.ToString(Manifest["sha256"]).ToLowerInvariant();
                using (var sha = SHA256.Create())
                using (var fs = File.OpenRead(zip))
                {
                    // BitConverter produces dash-separated uppercase pairs, so dashes are removed
                    // and the text is lower-cased to match the lower-cased manifest hash.
                    string actual = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                    if (actual != expected) throw new Exception("Update verification failed.");
                }
                // Running overlay processes are stopped so their files can be overwritten; kill
                // failures are ignored.
                foreach (Process p in Process.GetProcessesByName("SelleVik Fortnite Overlay")) { try { p.Kill(); } catch { } }
                Directory.CreateDirectory(stage);
                // ExtractToDirectory throws on existing files, so extraction always targets the
                // newly created empty stage.
                ZipFile.ExtractToDirectory(zip, stage);
                Status.Text = "INSTALLING UPDATE";
                string source = stage;
                // Packages may nest the build under a payload folder; otherwise the stage root is
                // copied.
                if (File.Exists(Path.Combine(stage, "payload", "SelleVik Fortnite Overlay.exe"))) source = Path.Combine(stage, "payload");
                CopyTree(source, Root);
                // The version file is written only after the copy succeeds, so a failed install
                // leaves the old version recorded.
                File.WriteAllText(Path.Combine(Root, "installed-version.txt"), RemoteVersion());
                foreach (string oldName in new string[] { "launcher.ps1", "SelleVik Launcher Source.ps1", "Start SelleVik.exe", Path.Combine("data", "config.js") })
                {
                    // Each listed leftover is removed on its own, and a failure on one does not
                    // stop the others.
                    try { string p = Path.Combine(Root, oldName); if (File.Exists(p)) File.Delete(p); } catch { }
                }
                Progress.Value = 100;
                Status.Text = "UPDATE COMPLETE";
                VersionText.Text = "INSTALLED " + RemoteVersion();
                MainButton.Content = "LAUNCH SELLEVIK";
                MainButton.Background = B("#6D4AFF");
                MainButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Status.Text = "UPDATE FAILED";
                NewsBody.Text = ex.Message;
                MainButton.Content = "TRY AGAIN";
                MainButton.IsEnabled = true;
            }
            finally
            {
                // This runs on success and failure alike, clearing the guard and removing the zip
                // and stage.
                Updating = false;
                try { File.Delete(zip); } catch { }
                try { Directory.Delete(stage, true); } catch { }
            }
        }
}

public static class Program
{
    /// <summary>
    /// WPF requires the single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        // The process ends when the launcher window closes.
        new Application { ShutdownMode = ShutdownMode.OnMainWindowClose }.Run(new SelleVikLauncher());
    }
}
