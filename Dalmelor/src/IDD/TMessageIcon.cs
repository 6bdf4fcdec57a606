/*
 * Message icon kinds: information, question, warning or error, tagged with a fixed GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace IDD
{
[Guid("47A46E3D-EB18-4757-9241-9BB7DE39586D")]
public enum TMessageIcon
    {
    iconInformation,
    iconQuestion,
    iconWarning,
    iconError
    }
}
