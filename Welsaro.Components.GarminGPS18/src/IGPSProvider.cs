namespace Welsaro.Datum.Utils
{
    /// <summary>
    /// A GPS receiver that Datum can detect.
    /// </summary>
    public interface IGPSProvider
    {
        bool IsDevicePresent();
    }
}
