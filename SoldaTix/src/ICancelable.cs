/*
 * Declares two settable flags: one records cancellation, the other that it was forced by lack of
 * resources.
 */
namespace SoldaTix {
    public interface ICancelable {
        bool ThreadCancelled { get; set; }
        bool CancelForcedByLackOfResources { get; set; }
    }
}
