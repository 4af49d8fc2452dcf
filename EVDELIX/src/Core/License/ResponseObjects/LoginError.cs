/*
 * Reasons a login can fail: None (0) means no error, and four members name failures.
 */
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.License;
using EVDELIX.Core.License.RequestObjects;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal enum LoginError
    {
        None = 0,
        RegistrationIncomplete,
        InvalidPassword,
        UserBlocked,
        UserNotFound,
    }
}
