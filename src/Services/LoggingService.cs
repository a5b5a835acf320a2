/*
 * Central analytics logger, reached through one static instance. Each method forwards an event
 * name, with any parameters, to the analytics service from CrossAndroidServices and catches every
 * exception, so logging never throws to its caller. Failures go to ExceptionHelper.Publish, except
 * in TrackException, which drops them. The constants are the event names that callers pass in.
 */
using Quavivel.Maui.Common.Android.Services;
using Quavivel.PasswordGenerator.Exceptions;
using System;
using System.Collections.Generic;

namespace Quavivel.PasswordGenerator.Services
{
    public class LoggingService
    {
        public static LoggingService Instance { get; } = new LoggingService();
        /// <summary>
        /// Event name used by TrackAdErrorEvent for banner ad failures.
        /// </summary>
        internal const string BannerAdError = "ad_banner_error";

        internal const string ClickedExtra = "clicked_extra";
        internal const string ClickedBuy = "clicked_buy";
        internal const string ClickedRestore = "clicked_restore";
        internal const string AskedForReview = "asked_review";

        internal const string WatchAdButtonClick = "watchad_btn_clicked";
        internal const string WatchAdMenuClick = "watchad_menu_clicked";

        internal const string GenerateButtonClicked = "generate_clicked";
        internal const string ShareMenuClicked = "share_clicked";
        internal const string ReviewMenuClicked = "review_clicked";

        internal const string CopyMenuClicked = "copy_menu_clicked";
        internal const string CopyButtonClicked = "copy_btn_clicked";

        internal const string SaveMenuClicked = "save_menu_clicked";
        internal const string ExtraMenuClicked = "extra_menu_clicked";

        internal const string ExtraButtonClicked = "extra_btn_clicked";
        internal const string DownloadButtonClicked = "download_btn_clicked";
        internal const string MoreInfoButtonClicked = "moreinfo_btn_clicked";

#pragma warning disable IDE0044, CA2211
        private LoggingService() { }
#pragma warning restore IDE0044, CA2211

        /// <summary>
        /// Read on each access and never cached, so every call uses the shared service as it stands
        /// at that moment, including the Firebase instance set in MyApplication.OnCreate.
        /// </summary>
        private IAnalyticsService _analyticsService { get => CrossAndroidServices.AnalyticsService; }

        public void TrackEvent(string eventName)
        {
            try
            {
                _analyticsService.LogEvent(eventName);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(TrackEvent));
            }
        }

        public void TrackEvent(string eventName, string paramName, string value)
        {
            try
            {
                _analyticsService.LogEvent(eventName, paramName, value);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(TrackEvent));
            }
        }

        public void TrackEvent(string eventName, IDictionary<string,string> parameters)
        {
            try
            {
                _analyticsService.LogEvent(eventName, parameters);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(TrackEvent));
            }
        }

        /// <summary>
        /// Unlike the other methods, failures here are neither published nor logged; the exception
        /// is simply discarded.
        /// </summary>
        public void TrackException(string eventName, IDictionary<string, string> parameters)
        {
            try
            {
                _analyticsService.LogEvent(eventName, parameters);
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Sends the given properties unchanged under the BannerAdError event name.
        /// </summary>
        internal void TrackAdErrorEvent(IDictionary<string,string> properties)
        {
            try
            {
                _analyticsService.LogEvent(BannerAdError, properties);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(TrackAdErrorEvent));
            }
        }

        /// <summary>
        /// Logs ClickedBuy with one parameter, Name, holding the given string; callers pass a
        /// product id from the in-app list and a product name from the free list.
        /// </summary>
        internal void TrackProductBuyEvent(string productName)
        {
            IDictionary<string, string> properties = null;

            try
            {
                // Built inside the try, so even a failure while building it is published and not
                // thrown.
                properties = new Dictionary<string, string>(1);
                properties.Add(@"Name", productName);
                _analyticsService.LogEvent(ClickedBuy, properties);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(TrackProductBuyEvent));
            }
        }
    }
}
