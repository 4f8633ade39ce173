/*
 * Event arguments that report which provider, ad format and lifecycle event a callback concerns;
 * the constructor copies all three into public fields.
 */
#region Namespaces
using System;
#endregion

namespace AdManagement
{
	public class CallbackData : EventArgs 
	{
		/// <summary>
		/// Events a provider can report; this is the type the handler given to SetClientCallback
		/// receives.
		/// </summary>
		public enum EventType
        {
            AdAvailable,
            AdNotAvailable,
            AdOpened,
            AdClosed,
            AdStarted,
            AdStopped,
            AdCompleted
        }
        
        public AdService adService;
        public AdType adType;
		public EventType eventType;
		 
		public CallbackData(AdService adService, AdType adType, CallbackData.EventType eventType)
		{
		    this.adService = adService;
		    this.adType = adType;
		    this.eventType = eventType;
		}
	}
}
