/*
 * A read-only pair of protocol ID and name strings.
 */
namespace EvreRo.Tinters
{
    public interface IProtocol
    {
        string ID { get;  }
        string Name { get; }  
    }
}
