/*
 * Sets up the app process: when Android creates the application object, it gets a Firebase
 * Analytics instance and hands it to the shared analytics service that the logging code reads
 * later.
 */
using Android.App;
using Android.Runtime;
using Android.Util;
using Quavivel.Maui.Common.Android.Services;
using Firebase.Analytics;
using System;

namespace Quavivel.PasswordGenerator
{
    [Application]
    public class MyApplication : Application
    {
        public MyApplication(IntPtr handle, JniHandleOwnership ownerShip) : base(handle, ownerShip)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Debug("MyApplication", "OnCreate()");

            var firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
            CrossAndroidServices.AnalyticsService.SetFirebaseAnalytics(firebaseAnalytics);
        }
    }
}
