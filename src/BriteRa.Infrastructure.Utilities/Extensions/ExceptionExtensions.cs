/*
 * Sends an exception to elmah.io with its request context. Without a context nothing is sent, and
 * any error raised while sending is swallowed.
 */
using Elmah.Io.AspNetCore;

using Microsoft.AspNetCore.Http;

using System;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class ExceptionExtensions
    {
        public static void LogElmah(this Exception ex, HttpContext context)
        {
            if (context != null)
            {
                try
                {
                    ex.Ship(context);
                }
                catch { }
            }
        }
    }
}
