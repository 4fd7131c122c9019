namespace Enterprise.Web.Seguranca;

public enum MetodoHttp
{
    TODOS,
    POST,
    GET,
    PATCH,
    PUT,
    DELETE,
    OPTIONS
}
