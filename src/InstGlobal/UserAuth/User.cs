namespace InstGlobal.UserAuth
{
    /// <summary>
    /// A user-area account: the password typed in, or the hash saved from an earlier sign-in.
    /// </summary>
    public class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string PasswordHash { get; set; }
    }
}
