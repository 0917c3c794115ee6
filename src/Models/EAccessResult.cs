/*
 * Defines two status enums: RequestState for a request's outcome, with failure at -1, and
 * EAccessResult for the outcome of an access check.
 */
namespace PelriRia.Models
{
    /// <summary>
    /// The request state.
    /// </summary>
    public enum RequestState
    {
        Failed = -1,
        NotAuth = 0,
        Success = 1
    }

    public enum EAccessResult
    {
        Unset = 0,
        Valid = 1,
        Locked = 2,
        WrongZone = 3,
        NoAccess = 4,
        AlreadyIn = 5,
        Error = 6,
        InvalidIdentification = 7,
        WongEvent = 8,
        /// <summary>
        /// ServiceError sits at 99, apart from the consecutive values 0 to 8.
        /// </summary>
        ServiceError = 99
    }
}
