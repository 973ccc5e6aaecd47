using System;

namespace SentinelLDK
{
    /// <summary>
    /// Base settings for the licence server: the base URL and whether requests use the redirect
    /// API.
    /// </summary>
    public class EmsProfile
    {
        public String EmsServerUrl { get; set; }
        public bool Redirect { get; set; }

        public EmsProfile() { }
    }

    /// <summary>
    /// Direct EMS profile.
    /// </summary>
    public class DirectEmsProfile : EmsProfile
    {
        /// <summary>
        /// Sets Redirect to false, which OfflineActivation rejects in its constructor.
        /// </summary>
        public DirectEmsProfile(string emsServerUrl)
        {
            EmsServerUrl = emsServerUrl;
            Redirect = false;
        }
    }
    /// <summary>
    /// EMS redirect profile.  This profile is required for offline activation requests.
    /// </summary>
    public class RedirectEmsProfile : EmsProfile
    {
        /// <summary>
        /// The only profile kind OfflineActivation accepts.
        /// </summary>
        public RedirectEmsProfile(string emsServerUrl)
        {
            EmsServerUrl = emsServerUrl;
            Redirect = true;
        }
    }
}
