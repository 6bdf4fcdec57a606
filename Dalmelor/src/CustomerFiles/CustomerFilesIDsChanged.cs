/*
 * Callback signature carrying a customer file GUID and a formula GUID.
 */
using System;

namespace Dalmelor.CustomerFiles
{
public delegate void CustomerFilesIDsChanged(Guid customerFileID, Guid formulaID);
}
