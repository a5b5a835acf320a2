using System.Collections.Generic;
using Android.Gms.Ads;
using Quavivel.PasswordGenerator.Services;

namespace Quavivel.PasswordGenerator.Helpers;

/// <summary>
/// Tracks each failed banner load with the error's code and message.
/// </summary>
public class AdListenerHelper : AdListener
{
    public override void OnAdFailedToLoad(LoadAdError error)
    {
        LoggingService.Instance.TrackAdErrorEvent(new Dictionary<string, string>
        {
            ["Code"] = $"{error.Code}",
            ["Message"] = error.Message
        });
        base.OnAdFailedToLoad(error);
    }
}
