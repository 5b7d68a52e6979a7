namespace BusinessIntelligenceCollection.ProxyImpl
{
    /// <summary>
    /// The HTTP transmitter contract.
    /// </summary>
    internal interface IHttpClientTransmitter
    {
    }
}
