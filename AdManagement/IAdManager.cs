/*
 * Contract for ad providers chosen by AdService and AdType flags: register, create or destroy
 * services, show, hide or refresh ads, read status, and forward host lifecycle events.
 */
namespace AdManagement
{
    /// <summary>
    /// State reported by GetServiceStatus for one service and ad type.
    /// </summary>
    public enum AdServiceStatus
    {
        NotCreated,
        Created_Initializing,
        Created_AdAvailable,
        Created_AdNotAvailable
    }

    public interface IAdManager
    {
        void AddService(AdService service, AdType adTypes, string appId, bool createService);
        void AddServiceTestDeviceId(AdService service, string deviceId);
        void CreateService(AdService adServices, AdType adTypes);
        void DestroyService(AdService adServices, AdType adTypes);
        void RefreshAd(AdService adService, AdType adType);
        void ShowAd(AdService service, AdType adType, string rewardItem);
        void HideAd(AdService service, AdType adType);
        /// <summary>
        /// The handler receives CallbackData naming the service, ad type and event.
        /// </summary>
        void SetClientCallback(System.EventHandler<CallbackData> clientCallback);
        AdServiceStatus GetServiceStatus(AdService service, AdType adType);
        void ContextStart();
        void ContextStop();
        void ContextDestroy();
        void ContextResume();
        void ContextCallback(ContextCallBackData callbackData);
        AdService GetAllServicesExcept(AdService services);
    }
}
