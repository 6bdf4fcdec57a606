/*
 * Declares a Formulation class whose Formulate method takes no input and returns nothing.
 */
namespace EvreRo.Formulation
{
    public class Formulation
    {
        public void Formulate()
        {
        }
    }
}
