// Stand-in for the Elmah.Io.AspNetCore package, which is not served here: Ship builds a message from
// the exception and the request and hands it to the Elmah.Io.Client stand-in, which writes it to
// standard error.
using System;
using Elmah.Io.Client;
using Microsoft.AspNetCore.Http;

namespace Elmah.Io.AspNetCore
{
    public static class ShipExtensions
    {
        public static void Ship(this Exception exception, HttpContext context)
        {
            var baseException = exception.GetBaseException();
            ElmahioAPI.Create(null).Messages.Create(null, new CreateMessage
            {
                DateTime = DateTime.UtcNow,
                Detail = exception.ToString(),
                Type = baseException.GetType().FullName,
                Title = baseException.Message,
                Data = exception.ToDataList(),
                Severity = "Error",
                Source = baseException.Source,
                User = context.User?.Identity?.Name,
                Url = context.Request.Path,
                Method = context.Request.Method
            });
        }
    }
}
