/*
 * Declares a receiver class that implements IDataReceive; its body holds no members.
 */
namespace Relay_Station.DataReceive
{
    class ActiveMQ_DataReceive : IDataReceive
    {
    }
}
