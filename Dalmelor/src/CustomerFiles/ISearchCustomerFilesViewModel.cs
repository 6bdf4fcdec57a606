/*
 * A write-only flag choosing whether customer files search works by name.
 */
namespace Dalmelor.CustomerFiles
{
    public interface ISearchCustomerFilesViewModel
    {
        bool CustomerNameSearchMode { set; }
    }
}
