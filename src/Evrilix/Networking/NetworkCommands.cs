/*
 * Declares callback signatures for received commands and dropped connections.
 */
namespace Evrilix.Networking
{
    public delegate void MessageReceivedHandler(Command Command, Connection connection);
    public delegate void ConnectionDisconectedHandler(Connection connection);
}
