using DorsaNo.Models;
using FenbeZa.ServiceModels.Company;
using FenbeZa.ServiceModels.Media;
using System.Collections.Generic;

namespace DorsaNo.Helpers
{
    public static class ModelHelpers
    {
        /// <summary>
        /// Returns a new list in input order; the input list is only read.
        /// </summary>
        public static List<MediaItemModel> ConvertOnlineMediaItemToOffline(List<MediaItem> onlineItems)
        {
            List<MediaItemModel> newList = new List<MediaItemModel>();

            foreach (MediaItem item in onlineItems)
            {
                // Only audio items (tracks) are kept; every other media type is skipped, so the
                // result can be shorter than the input or empty.
                if(item.Type != MediaType.Audio)
                {
                    continue;
                }

                MediaItemModel newItem = new MediaItemModel(item.Display, item.Type, item.SAS, item.Filename);
                newList.Add(newItem);
            }

            return newList;
        }

        public static CompanyInfoModel ConverOnlineCompanyInfoToOffline(CompanyDetails online)
        {
            // Copies fields one to one.
            CompanyInfoModel newCompanyInfo = new CompanyInfoModel(online.Id, online.Name, online.Description, online.Email, online.URL);
            return newCompanyInfo;
        }
    }
}
