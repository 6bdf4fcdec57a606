// Stand-in for the CONFIGLib COM type library (SystemConfig, class id 4CFF2BCD-7CC1-11D3-8746-00C04F394BAD):
// the MR configuration component whose Language is set to the program's language. Here it only holds
// the language it was given. Compiled into Dalmelor (linked from its project).
using System.Runtime.InteropServices;

namespace CONFIGLib
{
    public interface ISystemConfig
    {
        string Language { get; set; }
    }

    [Guid("4CFF2BCD-7CC1-11D3-8746-00C04F394BAD")]
    public class SystemConfig : ISystemConfig
    {
        public string Language { get; set; }
    }
}
