/*
 * Reports whether any network connection is available, as NetworkInterface.GetIsNetworkAvailable
 * tells.
 */
using System.Net.NetworkInformation;

namespace Internet
{
    public static class CheckConnection
    {
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
