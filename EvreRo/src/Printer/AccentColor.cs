/*
 * Holds a name and number pair, both strings, set once by the constructor and read-only
 * afterwards.
 */
namespace EvreRo.Printer
{
    public class AccentColor
    {
        public AccentColor(string name, string number)
        {
            Name = name;
            Number = number;
        }

        public string Name { get; private set; }
        public string Number { get; private set; }
    }
}
