/*
 * Carries one download progress reading as a fraction of the whole.
 */
namespace DorsaNo.Downloader
{
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(long bytesReceived, long totalBytes)
        {
            // 4096 of 16384 bytes gives 0.25; an unknown total of 0 gives 0 instead of a division.
            PercentComplete = totalBytes > 0 ? (double)bytesReceived / totalBytes : 0;
        }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double PercentComplete { get; }
    }
}
