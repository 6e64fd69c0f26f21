using InstGlobal;
using InstGlobal.UserAuth;
using InstInterface;
using SupportLib;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace InstHostWpf.Services
{
    /// <summary>
    /// Process-wide sign-in and licence requests to the user-area server; each request leaves its
    /// answer in ErrorCode.
    /// </summary>
    public class AuthorizationService
    {
        private static AuthorizationService instance;

        private IProductInstallInstruction currentProduct;
        private string signedInLogin;

        public ErrCode ErrorCode { get; private set; }

        public ProductDescription CurrentProductDescription { get; set; }

        public IProductInstallInstruction CurrentProduct
        {
            get { return currentProduct; }
            set
            {
                currentProduct = value;
                CurrentProductDescription = value?.ProductDescription;
            }
        }

        /// <summary>
        /// The licence the signed-in user holds for the product, once obtained.
        /// </summary>
        public SaleHardwareAccessibility ProductLicense { get; private set; }

        /// <summary>
        /// The licences the signed-in user can choose from.
        /// </summary>
        public List<SaleHardwareAccessibility> Accessibilities { get; } = new List<SaleHardwareAccessibility>();

        AuthorizationService()
        {
        }

        public static AuthorizationService GetInstance()
        {
            return instance ?? (instance = new AuthorizationService());
        }

        /// <summary>
        /// Signs in with the password, or with the saved hash when the password is empty.
        /// </summary>
        public void Authorize(User user)
        {
            string secret = string.IsNullOrEmpty(user.Password) ? user.PasswordHash : user.Password;
            ErrorCode = UserAreaFunctions.Instance.SignIn(user.Login, secret);
            signedInLogin = ErrorCode == ErrCode.None ? user.Login : null;
        }

        /// <summary>
        /// Registers the login; a new account is signed in.
        /// </summary>
        public void Registration(User user)
        {
            ErrorCode = UserAreaFunctions.Instance.Register(user.Login);
            signedInLogin = ErrorCode == ErrCode.None ? user.Login : null;
        }

        /// <summary>
        /// Asks for the current product's licence and the licences the user can choose from.
        /// </summary>
        public bool GetLicense()
        {
            return RequestLicense(null);
        }

        /// <summary>
        /// Asks for the licence the user chose.
        /// </summary>
        public void GetLicenses(SaleHardwareAccessibility accessibility)
        {
            RequestLicense(accessibility.Sale);
        }

        public bool IsCorrectEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// On success sets ProductLicense and Accessibilities and adds the licence to the
        /// product; on a refusal fills nothing.
        /// </summary>
        private bool RequestLicense(Sale sale)
        {
            SaleHardwareAccessibility license;
            List<SaleHardwareAccessibility> accessibilities;
            ErrorCode = UserAreaFunctions.Instance.RequestLicense(signedInLogin, CurrentProductDescription, sale, out license, out accessibilities);
            if (ErrorCode != ErrCode.None)
            {
                Logger.Write("Licence request refused: " + EnumSupport.GetEnumDescription(ErrorCode));
                return false;
            }
            ProductLicense = license;
            Accessibilities.Clear();
            Accessibilities.AddRange(accessibilities);
            if (license != null)
            {
                CurrentProduct?.Licenses.Add(license);
            }
            return true;
        }
    }
}
