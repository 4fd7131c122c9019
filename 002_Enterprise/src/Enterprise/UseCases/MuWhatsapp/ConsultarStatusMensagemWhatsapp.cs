/*
 * Validates a request for a sent message's status and fetches it from the MuWhatsapp API through
 * the session tied to the type and code. It then maps the reply's ack level and viewed flag into
 * delivery and view flags with a readable label. MapearStatusMensagem and DescreverAck are static
 * and work on the reply data alone.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp
{
    /// <summary>
    /// Consulta o status (entrega/leitura) de uma mensagem enviada pela sessão do tipo/código informados
    /// (GET api/Whatsapp/statusMensagem/{messageId}).
    /// </summary>
    public class ConsultarStatusMensagemWhatsapp
    {
        public ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput> Executar(int oidUsuario, string messageId, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            try
            {
                string sessao = new ObterSessaoWhatsapp()._(codigo, tipo);

                // A token must already be stored for the session; otherwise the API is never
                // called.
                var resultadoValidacao = new PipelineValidacoes<object>()
                    .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                    .Adicionar(_ => !string.IsNullOrWhiteSpace(messageId), _ => "O id da mensagem não pode ser vazio.")
                    .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
                    .Adicionar(_ => TokenStorageWhatsapp.TokenExists(sessao), _ => $"Token não encontrado. A sessão [{sessao}] não esta ativa na Api Enterprise.")
                    .Executar();

                if (!resultadoValidacao.DadosValidos)
                    return new ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };

                var resposta = new ConsultarStatusMensagem().Execute(sessao, messageId);
                // A success without a result is also treated as failure.
                if (resposta.Status != StatusOperacao.SUCESSO || resposta.Resultado == null)
                    return ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>.Falha(resposta.Erro);

                return ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>.Sucesso(MapearStatusMensagem(resposta.Resultado));
            }
            catch (Exception excecao)
            {
                // Exceptions from session lookup, validation or the API call all end here as a
                // result rather than propagating.
                return ObterResultadoOperacaoParaExcecao<ConsultarStatusMensagemWhatsappOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Converte o ack do WhatsApp em entregue/visualizada.
        /// </summary>
        public static ConsultarStatusMensagemWhatsappOutput MapearStatusMensagem(StatusMensagemData dados)
        {
            // A null reply maps to ack 0: id null, label PENDENTE, both flags false. With ack 2
            // the message counts as received, but as viewed only if the viewed flag is set. Ack 3
            // or 4 sets both flags, and ack -1 sets neither.
            return new ConsultarStatusMensagemWhatsappOutput
            {
                id = dados?.id,
                ack = dados?.ack ?? 0,
                descricaoAck = DescreverAck(dados?.ack ?? 0),
                viewed = dados?.viewed ?? false,
                foiRecebida = (dados?.ack ?? 0) >= 2,
                foiVisualizada = (dados?.ack ?? 0) >= 3 || (dados?.viewed ?? false)
            };
        }

        /// <summary>
        /// Only -1 through 4 have labels; any other value, such as 5, reads DESCONHECIDO.
        /// </summary>
        public static string DescreverAck(int ack) => ack switch
        {
            -1 => "ERRO",
            0 => "PENDENTE",
            1 => "ENVIADA",
            2 => "ENTREGUE",
            3 => "LIDA",
            4 => "REPRODUZIDA",
            _ => "DESCONHECIDO"
        };
    }

    public class ConsultarStatusMensagemWhatsappOutput
    {
        public string id { get; set; }
        /// <summary>
        /// Zero when the reply had no ack, so a missing ack cannot be told apart from PENDENTE.
        /// </summary>
        public int ack { get; set; }
        public string descricaoAck { get; set; }
        public bool viewed { get; set; }
        public bool foiRecebida { get; set; }
        public bool foiVisualizada { get; set; }
    }
}
