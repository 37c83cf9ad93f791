using System;
using System.Threading.Tasks;

namespace DorsaNo.Downloader.Interfaces
{
    public interface IDownloadManager
    {
        /// <summary>
        /// Downloads a company's media file into GetAppDirectory(), trying again up to retries
        /// more times; true only when the whole file is saved.
        /// </summary>
        Task<bool> CreateDownloadTask(IProgress<DownloadBytesProgress> progress, int companyId, int retries, string fileName, string sas);

        /// <summary>
        /// The track's length as text, such as 1:05.
        /// </summary>
        string GetTrackDuration(string path);

        string GetAppDirectory();
    }
}
