/*
 * A covariant factory: an IFactory of a derived type can be used as one of its base type.
 */
namespace SoldaTix
{
    public interface IFactory<out T>
    {
        T Create();
    }
}
