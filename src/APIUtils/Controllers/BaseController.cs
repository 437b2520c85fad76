/*
 * Base API controller that builds its RequestContext once, in the constructor, from the HTTP
 * context accessor. It offers helpers that wrap the current Response, a status code, a message
 * from Resource and a payload into an ApiResponse. Success carries the caller's result as the
 * payload. The fixed-status helpers pass the exception message as the payload. Error differs: it
 * uses the exception message as the message itself and takes an optional result.
 */
using System.Net;
using APIUtils.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace APIUtils.Controllers;

public class BaseController : ControllerBase
{
    public BaseController(IHttpContextAccessor httpContextAccessor)
    {
        Context = new RequestContext(httpContextAccessor);
    }

    protected RequestContext Context { get; private set; }

    protected ApiResponse Success(object result) =>
        new(Response, (int)HttpStatusCode.OK, Resource.Success, result);
    protected ApiResponse Error(Exception ex, HttpStatusCode? statusCode, object result = null) =>
        new(Response, (int?)statusCode ?? (int)HttpStatusCode.InternalServerError, ex.Message, result);
    protected ApiResponse BadRequest(Exception ex) =>
        new(Response, (int)HttpStatusCode.BadRequest, Resource.BadRequest, ex.Message);
    protected ApiResponse Unauthorized(Exception ex) =>
        new(Response, (int)HttpStatusCode.Unauthorized, Resource.Unauthorized, ex.Message);
    protected ApiResponse Forbidden(Exception ex) =>
        new(Response, (int)HttpStatusCode.Forbidden, Resource.Forbidden, ex.Message);
    protected ApiResponse NotFound(Exception ex) =>
        new(Response, (int)HttpStatusCode.NotFound, Resource.NotFound, ex.Message);
    protected ApiResponse MissingData(Exception ex) =>
        new(Response, (int)HttpStatusCode.UnprocessableEntity, Resource.MissingData, ex.Message);
    protected ApiResponse UnexpectedError(Exception ex) =>
        new(Response, (int)HttpStatusCode.InternalServerError, Resource.UnexpectedError, ex.Message);
    protected ApiResponse PowerBuilderError(Exception ex) =>
        new(Response, (int)HttpStatusCode.InternalServerError, Resource.PowerBuilderError, ex.Message);
}
