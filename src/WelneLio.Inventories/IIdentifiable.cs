/*
 * Contract for objects that expose a string identifier.
 */
namespace WelneLio.Inventories
{
    public interface IIdentifiable
    {
        string Id { get; }
    }
}
