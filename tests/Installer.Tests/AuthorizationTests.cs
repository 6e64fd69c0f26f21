/*
 * Checks the authorization service's sign-in, registration, licence, e-mail and saved sign-in
 * paths against the results each test expects. Every test but the last reads the service's
 * ErrorCode right after the call that should set it, so each assertion sees that call's result.
 * The last test writes a registry key itself and reads it back through UserAuthInfo.
 */
using InstGlobal;
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using Microsoft.Win32;
using System;
using Xunit;

namespace Installer.Tests
{
    public class AuthorizationTests
    {
        private readonly AuthorizationService service = AuthorizationService.GetInstance();

        [Fact]
        public void SignInTakesAPasswordOrTheStoredHashAndRefusesAnEmptyPassword()
        {
            service.Authorize(new User() { Login = "user@example.com", Password = "secret" });
            Assert.Equal(ErrCode.None, service.ErrorCode);

            service.Authorize(new User() { Login = "user@example.com", Password = "" });
            Assert.Equal(ErrCode.ERR_INVALID_LOGIN_OR_PASSWORD, service.ErrorCode);

            // An empty password still signs in when a stored hash is given, so the hash alone
            // serves as the secret.
            service.Authorize(new User() { Login = "user@example.com", Password = "", PasswordHash = "5f4dcc3b" });
            Assert.Equal(ErrCode.None, service.ErrorCode);
        }

        [Fact]
        public void ASecondRegistrationOfOneEmailGivesLoginExist()
        {
            // A login built from a fresh GUID, so no earlier registration in the same process
            // already holds it.
            string login = Guid.NewGuid().ToString("N") + "@example.com";
            service.Registration(new User() { Login = login, Password = "" });
            Assert.Equal(ErrCode.None, service.ErrorCode);

            // Registering the same login again is refused with LOGIN_EXIST.
            service.Registration(new User() { Login = login, Password = "" });
            Assert.Equal(ErrCode.LOGIN_EXIST, service.ErrorCode);
        }

        [Fact]
        public void TheLicenceIsRefusedAfterAGoodSignIn()
        {
            var product = TestFiles.LoadProduct(TestFiles.NewFolder(), "", "a.txt");
            service.CurrentProduct = product;
            service.Authorize(new User() { Login = "user@example.com", Password = "secret" });

            // Even after a good sign-in the licence request fails: GetLicense returns false, no
            // licence is set and the product gains no entries in Licenses.
            Assert.False(service.GetLicense());
            Assert.Equal(ErrCode.ERR_SERVER_CONNECTION_ERROR, service.ErrorCode);
            Assert.Null(service.ProductLicense);
            Assert.Empty(product.Licenses);
        }

        [Fact]
        public void IsCorrectEmailChecksTheForm()
        {
            Assert.True(service.IsCorrectEmail("user@example.com"));
            Assert.False(service.IsCorrectEmail("user@"));
        }

        [Fact]
        public void SavedSignInIsReadFromTheRegistry()
        {
            string name = Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\InstallerTests\\en\\" + name))
            {
                key.SetValue("Login", "user@example.com");
                key.SetValue("PasswordHash", "5f4dcc3b");
            }

            // Manufacturer, locale and name select the key under Software in the current user's
            // hive. A name with no key gives null.
            User user = UserAuthInfo.GetAuthInfoFromRegistry("InstallerTests", "en", name);

            Assert.Equal("user@example.com", user.Login);
            Assert.Equal("5f4dcc3b", user.PasswordHash);
            Assert.Null(UserAuthInfo.GetAuthInfoFromRegistry("InstallerTests", "en", "unknown" + name));
        }
    }
}
