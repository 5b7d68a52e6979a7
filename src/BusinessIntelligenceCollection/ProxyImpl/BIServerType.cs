/*
 * Lists server types; Unknown is zero, so it is the default value.
 */
using System.Net.Http;

namespace BusinessIntelligenceCollection.ProxyImpl
{
    internal enum BIServerType
    {
        Unknown = 0,
        WorldWide = 1,
        China = 2,
    }
}
