using APIUtils.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace APIUtils.Filters;

/// <summary>
/// Turns any exception thrown by an action into a 500 ApiResponse that carries the exception
/// message.
/// </summary>
public class GlobalExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        // Cria a resposta padronizada
        var response = new ApiResponse(
            context.HttpContext.Response,
            StatusCodes.Status500InternalServerError,
            Resource.UnexpectedError,
            context.Exception.Message
        );

        // Converte para um retorno adequado
        context.Result = new JsonResult(response)
        {
            StatusCode = StatusCodes.Status500InternalServerError
        };

        // Marca que a exceção foi tratada
        context.ExceptionHandled = true; // Impede que outras partes do pipeline ativem outro comportamento de erro.
    }
}
