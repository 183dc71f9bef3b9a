/*
 * The IP version choices a server or task can carry.
 */
namespace Welsaro.Datum.Net.Connection
{
    public enum IPVersions
    {
        IPv4,
        IPv6,
        IPv6Pref
    }
}
