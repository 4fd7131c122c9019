/*
 * Appends a free-text note to an order's history for the Separacao or Conferencia phase. Executar
 * validates the input, then _ContinuarAposValidacoes reads the order's branch, sale and conference
 * situations and seller code. It then inserts one HistoricoPedido row whose text is prefixed by
 * the phase. A missing order is not treated as an error: nothing is written and Output.Gravou
 * comes back false. Validation failures return error E000A, and exceptions become results through
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Linq;

namespace Enterprise.UseCases.Separacao
{
    using HistoricoPedido = Enterprise.Models.HistoricoPedido;
    /// <summary>
    /// Use case para salvar a observação da Separação e Conferência.
    /// </summary>
    public class SalvarObservacaoSeparacaoConferencia : ISalvarObservacaoSeparacaoConferencia
    {
        /// <summary>
        /// Enumerador para identificar a fase da operação.
        /// </summary>
        public enum FaseOperacao: int
        {
            /// <summary>
            /// Enum.IsDefined accepts only 1 and 2, so an unset property left at the default 0 is
            /// rejected by validation.
            /// </summary>
            Separacao = 1,
            Conferencia = 2,
        }

        /// <summary>
        /// Parâmetros de entrada.
        /// </summary>
        public record Input
        {
            /// <summary>
            /// Must be above 7 to pass validation. It is also the key used to find the order.
            /// </summary>
            public int NumeroPedido { get; set; }
            /// <summary>
            /// Must contain non-whitespace text. It is stored after the phase prefix in the history
            /// text.
            /// </summary>
            public string Observacao { get; set; }
            public FaseOperacao FaseOperacao { get; set; }
            /// <summary>
            /// Accepted when above 7 or exactly 1. It is stored as OidUsuario on the history row.
            /// </summary>
            public int UsuarioOid { get; set; }
        }

        /// <summary>
        /// Parâmetros de saída.
        /// </summary>
        public record Output
        {
            private bool _gravou;

            /// <summary>
            /// Set from whether the order was found. It is true only when a history row was added
            /// and saved.
            /// </summary>
            public bool Gravou { get => _gravou; set => _gravou = value; }
        }

        /// <summary>
        /// Execução do use case.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbContext"></param>
        /// <param name="obterDataHoraBD"></param>
        /// <returns></returns>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            try
            {
                // Validation runs before any database access. On failure, erroSistema carries the
                // E000A error and nothing is written.
                if(!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                Output output = _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD);
                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (System.Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Standard de validações que devem ser aplicadas nos dados de entrada.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="erroSistema"></param>
        /// <returns></returns>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // Rules run in the order added, starting with the null check on the input itself. For
            // example, UsuarioOid 5 fails the last rule with "ID [5] do usuário é inválido.",
            // while UsuarioOid 1 passes.
            ResultadoValidacao<Input> validacaoResultado =
               (new PipelineValidacoes<Input>(input))
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NumeroPedido > 7, $"Número do pedido precisa ser maior do que {7}.")
                .Adicionar(p => ! string.IsNullOrWhiteSpace(p.Observacao), "Observação não pode ser vazia.")
                .Adicionar(p => System.Enum.IsDefined<FaseOperacao>(p.FaseOperacao), (Input p) => $"Campo \"FaseOperacao\" com valor inválido.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, (Input p) => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Executar();

            // An error object is built only when a rule failed. Its message comes from the E000A
            // template, with the failing rule's text under "%mensagem".
            erroSistema = !validacaoResultado.DadosValidos ? (new ErroSistema { CodigoErro = "E000A", Mensagem = (new ObterMensagemErro()).Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", (string)validacaoResultado.Mensagem } }) }) : null;

            // Deriving the return value from whether an error was built keeps it consistent with
            // the out parameter.
            return erroSistema == null;
        }

        /// <summary>
        /// Método que será executado se as validações tiverem passado nos testes.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbContext"></param>
        /// <param name="obterDataHoraBD"></param>
        /// <returns></returns>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            // Reads only the four order columns that the history row copies, taken from the first
            // order with that number.
            var datasPedido = (from p in dbContext.Pedidos
                               where p.NumeroPedido == input.NumeroPedido
                               select new
                               {
                                   p.Filial,
                                   p.SituacaoVenda,
                                   p.SituacaoConferencia,
                                   p.CodigoVendedor
                               }).FirstOrDefault();

            // An unknown order number skips the insert without raising an error. The caller learns
            // of it only through Gravou being false.
            if(datasPedido is not null)
            {
                string tipoOperacao;
                // Chooses the prefix written before the note. The default branch leaves it empty,
                // but validation has already rejected undefined phases before this method runs.
                switch(input.FaseOperacao)
                {
                    case FaseOperacao.Separacao:
                        tipoOperacao = "[Separação] ";   break;
                    case FaseOperacao.Conferencia:
                        tipoOperacao = "[Conferência] "; break;
                    default:
                        tipoOperacao = string.Empty;     break;
                }

                // For example, Conferencia with Observacao "Falta item" gives Historico
                // "[Conferência] Falta item". The Oid comes from GerarOid and the date from the
                // database clock through obterDataHoraBD. The release code and release type are
                // stored as empty strings.
                HistoricoPedido novoHistorico = new()
                {
                    Oid = (new GerarOid()).Executar<HistoricoPedido>(dbContext),
                    Data = obterDataHoraBD.Executar(dbContext),
                    CodigoFilial = datasPedido.Filial,
                    NumeroPedido = input.NumeroPedido,
                    OidUsuario = input.UsuarioOid,
                    CodigoSenhaLiberacao = string.Empty,
                    SituacaoVenda = datasPedido.SituacaoVenda,
                    SituacaoConferencia = datasPedido.SituacaoConferencia,
                    TipoLiberacao = string.Empty,
                    Historico = $"{tipoOperacao}{input.Observacao}",
                    CodigoVendedor = datasPedido.CodigoVendedor
                };

                dbContext.HistoricosPedidos.Add(novoHistorico);
                // SaveChanges writes the new row within this call, before the output is returned.
                dbContext.SaveChanges();
            }

            // Gravou mirrors whether the order was found, since the insert happens only in that
            // case.
            return new Output
            {
                Gravou = datasPedido is not null
            };
        }
    }
}
