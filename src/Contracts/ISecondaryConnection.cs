namespace EvteTo.Horizon.Client.Contracts;

// The connection a certificate error interrupted, handed back to IServer.ProceedToConnection.
public interface ISecondaryConnection
{
}
