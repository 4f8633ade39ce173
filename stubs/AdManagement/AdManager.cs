// Stand-in for the AdManagement ad services (AdMob, Applifier): a plain replacement so the game
// runs on the desktop; it shows no ads.
using System;
using System.Collections.Generic;

namespace AdManagement
{
    /// <summary>
    /// Records the services and ad types added and created; every ad asked for is answered
    /// through the client callback as not available.
    /// </summary>
    public class AdManager : IAdManager
    {
        Dictionary<AdService, AdType> added = new Dictionary<AdService, AdType>();
        Dictionary<AdService, AdType> created = new Dictionary<AdService, AdType>();
        EventHandler<CallbackData> clientCallback;

        public void AddService(AdService service, AdType adTypes, string appId, bool createService)
        {
            AdType types;
            added.TryGetValue(service, out types);
            added[service] = types | adTypes;
            if (createService)
            {
                CreateService(service, adTypes);
            }
        }

        public void AddServiceTestDeviceId(AdService service, string deviceId)
        {
        }

        public void CreateService(AdService adServices, AdType adTypes)
        {
            foreach (KeyValuePair<AdService, AdType> service in added)
            {
                if (adServices.HasFlag(service.Key))
                {
                    AdType types;
                    created.TryGetValue(service.Key, out types);
                    created[service.Key] = types | (adTypes & service.Value);
                }
            }
        }

        public void DestroyService(AdService adServices, AdType adTypes)
        {
            foreach (AdService service in new List<AdService>(created.Keys))
            {
                if (adServices.HasFlag(service))
                {
                    created[service] &= ~adTypes;
                }
            }
        }

        public void RefreshAd(AdService adService, AdType adType)
        {
            NotAvailable(adService, adType);
        }

        public void ShowAd(AdService service, AdType adType, string rewardItem)
        {
            NotAvailable(service, adType);
        }

        public void HideAd(AdService service, AdType adType)
        {
        }

        public void SetClientCallback(EventHandler<CallbackData> clientCallback)
        {
            this.clientCallback = clientCallback;
        }

        /// <summary>
        /// Created_AdNotAvailable when every type asked for is created for the service, else
        /// NotCreated.
        /// </summary>
        public AdServiceStatus GetServiceStatus(AdService service, AdType adType)
        {
            AdType types;
            if (adType != AdType.None && created.TryGetValue(service, out types) && types.HasFlag(adType))
            {
                return AdServiceStatus.Created_AdNotAvailable;
            }
            return AdServiceStatus.NotCreated;
        }

        public void ContextStart()
        {
        }

        public void ContextStop()
        {
        }

        public void ContextDestroy()
        {
        }

        public void ContextResume()
        {
        }

        public void ContextCallback(ContextCallBackData callbackData)
        {
        }

        public AdService GetAllServicesExcept(AdService services)
        {
            AdService all = AdService.None;
            foreach (AdService service in added.Keys)
            {
                all |= service;
            }
            return all & ~services;
        }

        void NotAvailable(AdService service, AdType adType)
        {
            if (clientCallback != null)
            {
                clientCallback(this, new CallbackData(service, adType, CallbackData.EventType.AdNotAvailable));
            }
        }
    }
}
