/*
 * Three protocol kinds, valued 0 to 2 in declared order.
 */
namespace EvreRo.Tinters
{
    public enum ProtocolType
    {
        Integrated,
        Remote,
        Direct
    }
}
