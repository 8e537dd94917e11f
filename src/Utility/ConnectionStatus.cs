namespace Calranex.Utility
{
    public enum ConnectionStatus
    {
        NotConnected,
        Connecting,
        Connected,
        FailedWithError
    }
}
