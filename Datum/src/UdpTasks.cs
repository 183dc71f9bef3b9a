namespace Datum
{
    // The UDP task types take UdpDownloadTask's attributes and record, grade and chart their
    // cycles as it does.

    class UdpUploadTask : UdpDownloadTask
    {
    }

    class SimultaneousUdpUploadDownloadTask : UdpDownloadTask
    {
    }

    class BandwidthDownlinkUdpTask : UdpDownloadTask
    {
    }

    class BandwidthUplinkUdpTask : UdpDownloadTask
    {
    }

    class BandwidthSimultaneousUdpTask : UdpDownloadTask
    {
    }
}
