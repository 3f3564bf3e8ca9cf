/*
 * Base API controller, routed at api/ plus the controller name. Its Conflict, BadRequest and
 * NotFound overloads take an exception, log it through LogElmah with the current HttpContext, and
 * return the matching empty status result.
 */
using BriteRa.Infrastructure.Utilities.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using static BriteRa.Infrastructure.Utilities.Extensions.ExceptionExtensions;

namespace BriteRa.Infrastructure.Utilities.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ApiController : ControllerBase
    {

        /// <summary>
        /// NonAction keeps these public helpers from being exposed as endpoints.
        /// </summary>
        [NonAction]
        public ConflictResult Conflict(Exception ex)
        {
            ex.LogElmah(HttpContext);
            return base.Conflict();
        }

        [NonAction]
        public BadRequestResult BadRequest(Exception ex)
        {
            ex.LogElmah(HttpContext);
            return base.BadRequest();
        }

        [NonAction]
        public NotFoundResult NotFound(Exception ex)
        {
            ex.LogElmah(HttpContext);
            return base.NotFound();
        }
    }
}
