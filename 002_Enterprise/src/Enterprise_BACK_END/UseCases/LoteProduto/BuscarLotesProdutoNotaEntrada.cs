/*
 * Looks up the product lots tied to an entry invoice's order number and returns them as output
 * records, each built from one lot plus its matching movements. Executar first checks the number
 * and that the invoice exists, then queries lots and movements. Validation failures and thrown
 * exceptions both come back as an error result instead of escaping.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.LoteProduto.Conversores;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LoteProduto;

public class BuscarLotesProdutoNotaEntrada
{
    /// <summary>
    /// When validation fails, returns status ERRO with code E000A and passes the pipeline's message
    /// under the %mensagem key. Any exception, including ones from the queries or the converter, is
    /// mapped by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<List<LoteProdutoOutput>> Executar(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(numeroOrdem, dbContext);

            if (resultadoValidacao.DadosValidos)
            {
                return _ObterNoBanco(numeroOrdem, dbContext);
            }

            return new ResultadoOperacao<List<LoteProdutoOutput>>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A",
                        new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                }
            };
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<List<LoteProdutoOutput>>.Obter(e);
        }
    }

    
    /// <summary>
    /// The invoice check is the only use of _ObterNota. Its loaded invoice is not passed on, so
    /// _ObterNoBanco queries lots by numeroOrdem alone.
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<int>(0)
            .Adicionar(_ => numeroOrdem > 0,
                "O numeroOrdem deve ser maior que 0.")
            .Adicionar(_ => _ObterNota((numeroOrdem, dbContext)) != null,
                _ => $"Nota não encontrada para numeroOrdem {numeroOrdem}.")
            .Executar();
    }

    private Func<(int NumeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada?> _ObterNota = new Memoize<(int NumeroOrdem, EnterpriseDBContext dbContext), NotaFiscalEntrada?>(input =>
    {
        // SingleOrDefault yields null when no invoice has this NumeroOrdem and throws when more
        // than one does; Executar turns that exception into an error result.
        var notaFiscalEntrada = input.dbContext.NotasFiscaisEntradas
            .Include(x => x.ItensNota)!.ThenInclude(x => x.Produto)!.ThenInclude(y => y!.Complemento)
            .Include(x => x.ComplementoNotaFiscalEntrada)
            .Where(x => x.NumeroOrdem == input.NumeroOrdem)
            .SingleOrDefault();
        input.dbContext.DisposeEntity(notaFiscalEntrada);
        return notaFiscalEntrada;
    }).@_();

    public ResultadoOperacao<List<LoteProdutoOutput>> _ObterNoBanco(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        var listaLoteProdutoOutput = new List<LoteProdutoOutput>();
        // Each lot gets its own movement query matched on order number, internal lot, product and
        // branch, so N lots cost N+1 queries. An order with no lots returns SUCESSO with an empty
        // list.
        var loteProdutoOnDb = dbContext.LotesProdutos.Where(x => x.NumeroOrdem == numeroOrdem).ToList();
        loteProdutoOnDb?.ForEach(lote =>
        {
            var movimentacoesOnDb = dbContext.MovimentacoesLotesProdutos
                .Where(x => x.NumeroOrdem == numeroOrdem
                         && x.LoteInterno == lote.LoteInterno
                         && x.CodigoProduto == lote.CodigoProduto!
                         && x.CodigoFilial == lote.CodigoFilial!)
                .ToList();

            listaLoteProdutoOutput.Add(new ConversorLoteProdutoOutput().Converter(lote, movimentacoesOnDb, dbContext));
        });

        return new ResultadoOperacao<List<LoteProdutoOutput>>()
        {
            Resultado = listaLoteProdutoOutput,
            Status = StatusOperacao.SUCESSO
        };
    }
}
