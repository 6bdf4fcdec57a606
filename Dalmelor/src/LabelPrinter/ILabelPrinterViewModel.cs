/*
 * Write-only contract: NumLabels can be set as a short but never read back through it.
 */
namespace Dalmelor.LabelPrinter
{
	internal interface ILabelPrinterViewModel
	{
		short NumLabels { set; }
	}
}
