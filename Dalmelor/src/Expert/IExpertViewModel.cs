/*
 * Lets external sources load a named color, a Capsure lookup or Capsure Lab values.
 */
using Dalmelor.Capsure;
using ColorLibWrapper.ColorSpace;

namespace Dalmelor.Expert
{
    public interface IExpertViewModel
    {
        void LoadExternalColor(string colorCollectionName, string colorName);
        void LookupCapsureColor(CapsureMeasurement capsureMeasurement);
        void OnCapsureMeasurement(Lab lab);
    }
}
