/*
 * Exposes read-only customer fields plus a save step.
 */
using System;

namespace ActivationLauncher {
    /// <summary>
    /// Customer details sent with a registration.
    /// </summary>
    public interface IUserRegistrationInfo {
        string FirstName { get; }
        string LastName { get; }
        string Title { get; }
        string Company { get; }
        string Address1 { get; }
        string Address2 { get; }
        string City { get; }
        string State { get; }
        string PostalCode { get; }
        string Country { get; }
        string Phone { get; }
        string Email { get; }
        /// <summary>
        /// This is the only field that is not a string, while ProcessRegistrationWeb takes
        /// purchaseDate as a string, so it must be formatted before sending.
        /// </summary>
        DateTime PurchaseDate { get; }
        bool IsOKToSave { get; }
        void Save();
    }
}
