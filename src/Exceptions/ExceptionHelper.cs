using System;
using System.Collections.Generic;
using Android.Util;
using Quavivel.PasswordGenerator.Services;

namespace Quavivel.PasswordGenerator.Exceptions;

public static class ExceptionHelper
{
    private const string ExceptionEvent = "app_exception";

    /// <summary>
    /// Writes the exception to the device log and tracks where it happened, its type and message.
    /// </summary>
    public static void Publish(Exception exception, string where)
    {
        Log.Debug(where, exception.ToString());
        LoggingService.Instance.TrackException(ExceptionEvent, new Dictionary<string, string>
        {
            ["Where"] = where,
            ["Type"] = exception.GetType().Name,
            ["Message"] = exception.Message
        });
    }
}
