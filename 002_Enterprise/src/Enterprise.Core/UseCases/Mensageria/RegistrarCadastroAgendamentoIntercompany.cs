using System;
using System.Threading.Tasks;
using Enterprise.Utils;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// As a record, equality compares all four values, but the public setters leave instances
    /// mutable after creation.
    /// </summary>
    public record EventoCadastroAgendamentoIntercompanyInput
    {
        /// <summary>
        /// Token obtido atraves da autenticacao na API IoT
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// UID do cliente Iot
        /// </summary>
        public Guid Uid { get; set; }

        /// <summary>
        /// Metodo de negocio que foi solicitado
        /// </summary>
        public string Requisicao { get; set; }

        /// <summary>
        /// Payload para envio do cadastro do agendamento intercompany
        /// </summary>
        public string PayloadRequisicao { get; set; }

    }

    /// <summary>
    /// The shown implementation reports failure in the returned result instead of throwing, so
    /// callers must check Status.
    /// </summary>
    public interface IRegistrarCadastroAgendamentoIntercompany
    {
        /// <summary>
        /// Registra uma mensagem no microkafka
        /// </summary>
        /// <param name="dados"></param>
        /// <returns></returns>
        Task<ResultadoOperacao<bool>> Registrar(EventoCadastroAgendamentoIntercompanyInput dados);
    }
}
