namespace Relay_Station.DataReceive
{
    /// <summary>
    /// The receive side's interface; it has no members yet.
    /// </summary>
    interface IDataReceive
    {
    }

}
