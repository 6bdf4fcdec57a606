/*
 * Holds the customer and formula counts produced by an import. The view model reads them after the
 * import finishes, and a customer total of -1 signals a failed import.
 */
namespace Dalmelor.Housekeeping.CustomerFiles
{
    public class CustomerFormulaTotalWrapper
    {
        private int _totalCustomers;
        private int _totalFormulas;

        public void SetTotalCustomers(int totalCustomers) { _totalCustomers = totalCustomers; }
        public void SetTotalFormulas(int totalFormulas) { _totalFormulas = totalFormulas; }

        public int GetTotalCustomers() { return _totalCustomers; }
        public int GetTotalFormulas() { return _totalFormulas; }
    }
}
