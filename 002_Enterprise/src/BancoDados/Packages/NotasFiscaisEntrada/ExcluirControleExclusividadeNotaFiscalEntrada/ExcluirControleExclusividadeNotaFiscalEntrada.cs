/*
 * Releases the exclusivity lock held on an inbound invoice, identified by its order number.
 * Executar first runs two checks: the invoice exists, and a control row exists for table
 * NFENTRACAD keyed by the order number as text. Only when both pass does it hand removal to
 * RemoverControleExclusividade, with the same table name, key and user. A failed check becomes an
 * E000A error carrying the validation message, and any exception is converted into an operation
 * result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Linq;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public class ExcluirControleExclusividadeNotaFiscalEntrada
    {
        /// <summary>
        /// No transaction is opened here; the caller's context and transaction are passed straight
        /// through to the removal.
        /// </summary>
        public ResultadoOperacao<bool> Executar(int numeroOrdem, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(numeroOrdem, dbContext);

                if (validacoes.DadosValidos)
                    return new RemoverControleExclusividade().Executar(new ControleExclusividadeInput { NomeTabela = "NFENTRACAD", Chave = $"{numeroOrdem}", OidUsuario = oidUsuario }, dbContext, transactionContext);

                return new ResultadoOperacao<bool> { Resultado = false, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } }) } };
            }
            catch (System.Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        public ResultadoValidacao<bool> _ExecutarValidacoes(int numeroOrdem, EnterpriseDBContext dbContext) =>
            new PipelineValidacoes<bool>(false)
            .Adicionar(
                (_) => {
                    // SingleOrDefault throws when two invoices share the order number; the catch
                    // in Executar turns that into an error result.
                    var notaFiscalEntrada = dbContext.NotasFiscaisEntradas.Where(i => i.NumeroOrdem == numeroOrdem).SingleOrDefault();
                    return notaFiscalEntrada != null;
                },
                (_) => $"Nota fiscal de entrada não encontrada para número ordem [{numeroOrdem}]."
            )
            .Adicionar(
                (_) => {
                    // Only existence is tested, so FirstOrDefault accepts several control rows for
                    // the same document.
                    var notaFiscalEntrada =  dbContext.ControleExclusividades.Where(i => i.Documento == $"{numeroOrdem}" && i.NomeTabela == "NFENTRACAD").FirstOrDefault();
                    return notaFiscalEntrada != null;
                },
                (_) => $"Controle de exclusividade para número ordem:[{numeroOrdem}] não encontrado."
            )
            .Executar();
    }
}
