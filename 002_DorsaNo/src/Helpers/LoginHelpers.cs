/*
 * Keeps login state in Settings: logging in stores the ids, logging out resets them, and only
 * UserId decides login.
 */
using System;

namespace DorsaNo.Helpers
{
    public static class LoginHelpers
    {
        public static void FlagUserAsLoggedIn(Guid userId, int companyId)
        {
            Settings.UserId = userId;
            Settings.CompanyId = companyId;
        }

        public static void FlagUserAsLoggedIn(Guid userId, string userEmail, int companyId)
        {
            Settings.UserId = userId;
            Settings.UserEmail = userEmail;
            Settings.CompanyId = companyId;
        }

        public static void FlagUserAsLoggedOut()
        {
            // CompanyId -1 and an empty UserId mark the user as logged out, while UserEmail stays
            // stored.
            Settings.CompanyId = -1;
            Settings.UserId = Guid.Empty;
        }

        public static bool IsLoggedIn()
        {
            // A login made with an empty Guid therefore still reads as logged out.
            if(Settings.UserId == Guid.Empty)
            {
                return false;
            }
            return true;
        }
    }
}
