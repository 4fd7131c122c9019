/*
 * Logs requests that end with status 400–599, giving method, path, status and the character counts
 * of the request and response bodies. It buffers the request body and rewinds it for later
 * readers. During next() it swaps the response stream for a MemoryStream so the response can be
 * read, then copies it back to the original stream. The finally block restores the original stream
 * even when next() throws.
 */
using Enterprise.Logging;

namespace Enterprise.Web.Middleware;

public static class LogErrorRequestsMiddleware
{
    public static IApplicationBuilder UseLogErrorRequestsMiddleware(this IApplicationBuilder builder)
    {
        return builder.Use(async (context, next) =>
        {
            var originalResponseBodyStream = context.Response.Body;

            try
            {
                using (var responseBodyMemoryStream = new MemoryStream())
                {
                    context.Response.Body = responseBodyMemoryStream;

                    // Request body
                    context.Request.EnableBuffering();
                    var requestBody = await new StreamReader(context.Request.Body).ReadToEndAsync();
                    context.Request.Body.Position = 0;

                    await next();

                    // Response body
                    responseBodyMemoryStream.Position = 0;
                    var responseBody = new StreamReader(responseBodyMemoryStream).ReadToEnd();

                    // Reset the position and copy the stream back for the actual request
                    responseBodyMemoryStream.Position = 0;
                    await responseBodyMemoryStream.CopyToAsync(originalResponseBodyStream);

                    // Only lengths are logged, not body contents; e.g. a 404 with an empty body
                    // logs "RESPOSTA: 0 caracteres".
                    if (context.Response.StatusCode >= 400 && context.Response.StatusCode <= 599)
                        new Log("ERRO_EM_REQUISICAO").Error($"{context.Request.Method} {context.Request.PathBase}{context.Request.Path} {context.Response.StatusCode} REQUISICAO: {requestBody.Length} caracteres RESPOSTA: {responseBody.Length} caracteres");
                }
            }
            finally
            {
                context.Response.Body = originalResponseBodyStream;
            }
        });
    }
}
