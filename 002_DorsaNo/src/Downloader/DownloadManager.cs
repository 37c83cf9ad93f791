/*
 * Downloads company media into the app's local data folder with progress reports, and reads the
 * length of saved tracks. CreateDownloadTask builds the address and target path, then repeats
 * Download until one call succeeds or the retries run out; Download streams into a .part file and
 * renames it when complete. All instances share one HttpClient, and the class is registered with
 * DependencyService.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DorsaNo.Downloader;
using DorsaNo.Downloader.Interfaces;
using DorsaNo.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(DownloadManager))]
namespace DorsaNo.Downloader
{
    public class DownloadManager : IDownloadManager
    {
        static readonly HttpClient _httpClient = new HttpClient();

        public async Task<bool> CreateDownloadTask(IProgress<DownloadBytesProgress> progress, int companyId, int retries, string fileName, string sas)
        {
            // sas is appended with no separator, so it must carry its own query prefix; companyId
            // 3 and "a.wav" give BaseUrl/media/3/a.wav followed by sas.
            var url = $"{ApiServices.BaseUrl}/media/{companyId}/{fileName}{sas}";
            var path = Path.Combine(GetAppDirectory(), fileName);
            var saved = await Download(progress, url, path);
            // Counts only the extra tries: retries 2 allows three downloads in all, and retries 0
            // allows just one.
            for (var attempt = 0; !saved && attempt < retries; attempt++)
            {
                saved = await Download(progress, url, path);
            }

            return saved;
        }

        /// <summary>
        /// The file is written under a temporary name and only renamed once it is whole, so a
        /// failed download leaves nothing that looks downloaded.
        /// </summary>
        async Task<bool> Download(IProgress<DownloadBytesProgress> progress, string url, string path)
        {
            var partPath = path + ".part";
            try
            {
                Directory.CreateDirectory(GetAppDirectory());
                // Completing at the headers lets the body be streamed to disk in 8 KB chunks
                // instead of being held in memory first.
                using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // With no Content-Length the total is 0, and every report then gives 0.
                    var totalBytes = response.Content.Headers.ContentLength ?? 0;
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(partPath))
                    {
                        var buffer = new byte[8192];
                        long bytesReceived = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            bytesReceived += read;
                            progress.Report(new DownloadBytesProgress(bytesReceived, totalBytes));
                        }
                    }
                }

                // File.Move fails when the target exists, so an earlier copy is removed first;
                // File.Delete does nothing when there is none.
                File.Delete(path);
                File.Move(partPath, path);
                return true;
            }
            catch (Exception)
            {
                // Also reached when the delete or rename fails, so the result is false even after
                // the whole body was read.
                File.Delete(partPath);
                return false;
            }
        }

        public string GetTrackDuration(string path)
        {
            using (var file = TagLib.File.Create(path))
            {
                var duration = file.Properties.Duration;
                // Hours fold into minutes and seconds are padded: 65 s gives 1:05, and 3725 s
                // gives 62:05.
                return $"{(int)duration.TotalMinutes}:{duration.Seconds:00}";
            }
        }

        public string GetAppDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
    }
}
