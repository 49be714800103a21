/*
 * Reports whether the device has a network connection; Shared.IsNetworkConnected returns it
 * unchanged.
 */
namespace com.zenvolia.ygorules.Dependencies
{
    public interface IConnectivityService
    {
        bool IsConnected { get; }
    }
}
