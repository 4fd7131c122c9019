using System.Threading.Tasks;
using Enterprise.Utils;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Evento para registrar um envio de email no MicroKafka
    /// </summary>
    public interface IRegistrarEnvioEmailMicroKafka
    {
        /// <summary>
        /// Registra uma mensagem no microkafka
        /// </summary>
        /// <param name="dados"></param>
        /// <returns></returns>
        Task<ResultadoOperacao<bool>> Registrar(Contratos.EventoEmailInput dados);
    }    
}
