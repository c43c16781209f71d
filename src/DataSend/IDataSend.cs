/*
 * Contract for a sender: set the server address, connect, send strings, then disconnect.
 */
namespace Relay_Station.DataSend
{
    interface IDataSend
    {
        string ServerIP { get; set; }
        bool Connection();
        bool Disconnection();
        bool Send(string data);
    }

}
