/*
 * Turns text into an instance of the requested type T.
 */
namespace obmeRio.ServerClient
{
    public interface ISerializer
    {
        T Deserialize<T>(string text);
    }
}
