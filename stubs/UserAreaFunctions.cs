// STAND-IN: the maker's user-area server (sign-in, registration, licences) can't be had here.
// This class stands in for its client so that the installer runs: it signs in any non-empty
// credentials, remembers registrations for the life of the process, and refuses every licence
// request with ERR_SERVER_CONNECTION_ERROR. No key, setting or switch grants a licence.
using InstInterface;
using System;
using System.Collections.Generic;

namespace InstGlobal
{
    public class UserAreaFunctions
    {
        public static UserAreaFunctions Instance { get; } = new UserAreaFunctions();

        private readonly HashSet<string> registeredLogins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private UserAreaFunctions()
        {
        }

        /// <summary>
        /// The login the server knows the saved one by: here the login itself.
        /// </summary>
        public string ResolveUserLogin(string login, out ErrCode error)
        {
            error = ErrCode.None;
            return login;
        }

        /// <summary>
        /// Signs in with a password or a saved password hash; empty credentials are refused.
        /// </summary>
        public ErrCode SignIn(string login, string secret)
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(secret))
            {
                return ErrCode.ERR_INVALID_LOGIN_OR_PASSWORD;
            }
            return ErrCode.None;
        }

        public ErrCode Register(string login)
        {
            lock (registeredLogins)
            {
                return registeredLogins.Add(login) ? ErrCode.None : ErrCode.LOGIN_EXIST;
            }
        }

        /// <summary>
        /// Asks for the product's licence, or for the given sale: always refused, the licence
        /// server is not there.
        /// </summary>
        public ErrCode RequestLicense(string login, ProductDescription product, Sale sale, out SaleHardwareAccessibility license, out List<SaleHardwareAccessibility> accessibilities)
        {
            license = null;
            accessibilities = new List<SaleHardwareAccessibility>();
            return ErrCode.ERR_SERVER_CONNECTION_ERROR;
        }
    }
}
