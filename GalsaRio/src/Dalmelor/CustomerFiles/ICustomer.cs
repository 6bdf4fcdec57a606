/*
 * Read-only customer identity: name and phone strings plus a Guid.
 */
using System;

namespace Dalmelor.CustomerFiles
{
    public interface ICustomer
    {
        string LastName { get; }
        string FirstName { get; }
        string PhoneNumber { get; }
        Guid Guid { get; }
    }
}
