using InstGlobal.UserAuth;
using Microsoft.Win32;

namespace InstGlobal
{
    public static class UserAuthInfo
    {
        /// <summary>
        /// The sign-in saved under HKCU\Software\&lt;manufacturer&gt;\&lt;locale&gt;\&lt;name&gt;
        /// (values Login and PasswordHash), or null when the key is absent.
        /// </summary>
        public static User GetAuthInfoFromRegistry(string manufacturer, string locale, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\{1}\\{2}", manufacturer, locale, name)))
            {
                if (key == null)
                {
                    return null;
                }
                return new User()
                {
                    Login = key.GetValue("Login") as string,
                    PasswordHash = key.GetValue("PasswordHash") as string
                };
            }
        }
    }
}
