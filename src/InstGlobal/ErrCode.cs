/*
 * Maps the server's numeric answers to the text the error page shows; 0 means success.
 */
using System.ComponentModel;

namespace InstGlobal
{
    /// <summary>
    /// Answers of the user-area server; the error page shows the description.
    /// </summary>
    public enum ErrCode
    {
        [Description("No errors")]
        None = 0,
        /// <summary>
        /// Shares the value 0 with None, so a check against None also matches this answer.
        /// </summary>
        [Description("No errors")]
        ERR_OK_ERR_SUCCESSFULL = 0,
        [Description("Invalid email and password combination")]
        ERR_INVALID_LOGIN_OR_PASSWORD = 1,
        [Description("Too many login attempts")]
        ERR_TOO_MANY_INVALID_LOGIN_ATTEMPTS = 2,
        /// <summary>
        /// Same value 2 as ERR_TOO_MANY_INVALID_LOGIN_ATTEMPTS, with the same description, so
        /// either name gives the same text.
        /// </summary>
        [Description("Too many login attempts")]
        TOO_MANY_LOGIN_ATTEMPTS = 2,
        [Description("No connection to the licence server")]
        ERR_SERVER_CONNECTION_ERROR = 3,
        [Description("This E-mail is already registered")]
        LOGIN_EXIST = 4
    }
}
