namespace GoogleMobileAds.Api
{
    using System;

    /// <summary>
    /// Event data carrying the failure message for an ad that did not load.
    /// </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        ///
        /// An ad error message.
        ///
        public string Message { get; set; }
    }
}
