using System;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases
{
    /// <summary>
    /// Dados de um registro do log de operações (LogOperCad).
    /// </summary>
    public class GravarLogOperacaoInput
    {
        public Operacao Tipo { get; set; }

        /// <summary>
        /// Descrição da operação (coluna REFERENCIA).
        /// </summary>
        public string Historico { get; set; }

        /// <summary>
        /// Detalhe da alteração, em geral o registro serializado (coluna HISTORICOALTERACAO, até 254 caracteres).
        /// </summary>
        public string HistoricoAlteracao { get; set; }

        public string Filial { get; set; }

        public string Opcao { get; set; }

        /// <summary>
        /// Tabela afetada.
        /// </summary>
        public string Arquivo { get; set; }

        public int? UsuarioOid { get; set; }

        public string CodigoProduto { get; set; }

        /// <summary>
        /// Sistema que gravou o log; padrão <see cref="Constantes.LogOperacao.Sistema.ENTERPRISE_API"/>.
        /// </summary>
        public string Sistema { get; set; }
    }

    /// <summary>
    /// Grava um registro no log de operações. Roda dentro da transação de quem chama.
    /// </summary>
    public class GravarLogOperacao
    {
        // Oid "vazio" usado pelo sistema para referências não informadas
        private const int OID_NAO_INFORMADO = 7;

        public ResultadoOperacao<bool> Executar(GravarLogOperacaoInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var log = new LogOperacao
                {
                    Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                    NumeroOrdem = 0,
                    Data = new ObterDataHoraBD().Executar(dbContext),
                    Arquivo = input.Arquivo ?? string.Empty,
                    UsuarioOid = input.UsuarioOid ?? OID_NAO_INFORMADO,
                    CodigoOperacao = _ObterCodigoOperacao(input.Tipo),
                    ClienteOid = OID_NAO_INFORMADO,
                    CodigoFilial = input.Filial ?? string.Empty,
                    Opcao = input.Opcao ?? string.Empty,
                    CodigoProduto = input.CodigoProduto ?? string.Empty,
                    NumeroDocumento = string.Empty,
                    Referencia = _Limitar(input.Historico, 254),
                    Sistema = string.IsNullOrEmpty(input.Sistema) ? Constantes.LogOperacao.Sistema.ENTERPRISE_API : input.Sistema,
                    HistoricoAlteracao = _Limitar(input.HistoricoAlteracao, 254)
                };

                dbContext.Add(log);
                dbContext.SaveChanges();

                return ResultadoOperacao<bool>.Sucesso(true);
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(excecao);
            }
        }

        /// <summary>
        /// Código da operação gravado em CODOPERA: I (inclusão), A (alteração), E (exclusão).
        /// </summary>
        public static string _ObterCodigoOperacao(Operacao tipo) => tipo switch
        {
            Operacao.INCLUSAO => "I",
            Operacao.EXCLUSAO => "E",
            _ => "A"
        };

        private static string _Limitar(string texto, int tamanho) =>
            texto == null ? string.Empty : texto.Length > tamanho ? texto.Substring(0, tamanho) : texto;
    }
}
