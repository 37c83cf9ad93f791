/*
 * Loads the signed-in user's company and its tracks for the media page and holds the selected
 * track. StartLoad re-authenticates with the stored instance and user ids and picks the stored
 * company. It converts that company's media into MediaItemModel rows, marks those already on disk
 * as downloaded with their length, then sets Company and MediaItems. SelectFirstItem depends on a
 * StartLoad that returned true.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DorsaNo.Downloader.Interfaces;
using DorsaNo.Helpers;
using DorsaNo.Models;
using DorsaNo.Services;
using Xamarin.Forms;

namespace DorsaNo.ViewModels
{
    public class MediaItemViewModel : INotifyPropertyChanged
    {
        MediaItemModel _selectedItem;

        public CompanyInfoModel Company { get; private set; }
        public ObservableCollection<MediaItemModel> MediaItems { get; private set; }

        public MediaItemModel SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Authenticates the stored session and loads the stored company's tracks; false on any
        /// failure.
        /// </summary>
        public async Task<bool> StartLoad()
        {
            try
            {
                var response = await new ApiServices().AuthenticateAsync(Settings.AppInstanceId, Settings.UserId);
                // First throws when the stored company is not in the response, and the catch turns
                // that into false.
                var company = response.Companies.First(c => c.Id == Settings.CompanyId);
                var manager = DependencyService.Get<IDownloadManager>(DependencyFetchTarget.GlobalInstance);
                var items = ModelHelpers.ConvertOnlineMediaItemToOffline(company.MediaItems);

                // A track whose file is already on disk needs no download.
                foreach (var item in items)
                {
                    var path = Path.Combine(manager.GetAppDirectory(), item.FileName);
                    if (File.Exists(path))
                    {
                        item.Duration = manager.GetTrackDuration(path);
                        item.DownloadRequired = false;
                    }
                }

                // These are assigned only after every step above succeeded, so a failed load
                // leaves them unchanged; their setters raise no PropertyChanged, so a view should
                // read them after StartLoad returns true.
                Company = ModelHelpers.ConverOnlineCompanyInfoToOffline(company);
                MediaItems = new ObservableCollection<MediaItemModel>(items);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SelectFirstItem()
        {
            // Gives null for an empty list, and throws if no StartLoad has succeeded yet, since
            // MediaItems is then null.
            SelectedItem = MediaItems.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
