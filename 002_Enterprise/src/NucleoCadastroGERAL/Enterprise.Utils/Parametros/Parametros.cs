using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using static Enterprise.Utils.Parametros;

namespace Enterprise.Utils
{
    /// <summary>
    /// classe que contempla todos os parametros da aplicao do Enterprise estruturado para facil aprendizado e clareza.
    /// </summary>
    public partial class Parametros
    {

    }
}
