using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenbeZa.ServiceModels.Media;

namespace DorsaNo.Models
{
    /// <summary>
    /// A track as the media list shows it; the download state raises PropertyChanged so the row's
    /// bindings follow.
    /// </summary>
    public class MediaItemModel : INotifyPropertyChanged
    {
        string _duration;
        bool _downloadRequired = true;
        bool _isDownloading;
        double _downloadProgress;

        public MediaItemModel(string title, MediaType type, string sas, string fileName)
        {
            Title = title;
            Type = type;
            SAS = sas;
            FileName = fileName;
        }

        public string Title { get; }
        public MediaType Type { get; }
        public string SAS { get; }
        public string FileName { get; }

        /// <summary>
        /// Length of the downloaded file as text, such as 1:05; null until the file is on disk.
        /// </summary>
        public string Duration
        {
            get { return _duration; }
            set { _duration = value; OnPropertyChanged(); }
        }

        public bool DownloadRequired
        {
            get { return _downloadRequired; }
            set { _downloadRequired = value; OnPropertyChanged(); OnPropertyChanged(nameof(ShowDownloadButton)); }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { _isDownloading = value; OnPropertyChanged(); OnPropertyChanged(nameof(ShowDownloadButton)); }
        }

        /// <summary>
        /// From 0 to 1, as ProgressBar.Progress expects.
        /// </summary>
        public double DownloadProgress
        {
            get { return _downloadProgress; }
            set { _downloadProgress = value; OnPropertyChanged(); }
        }

        public bool ShowDownloadButton
        {
            get { return DownloadRequired && !IsDownloading; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
