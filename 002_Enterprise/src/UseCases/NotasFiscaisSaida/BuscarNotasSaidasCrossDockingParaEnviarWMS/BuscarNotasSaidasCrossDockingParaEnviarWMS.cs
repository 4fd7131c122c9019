/*
 * Searches outbound cross-docking invoices to send to the WMS, returning one page of results
 * wrapped in a ResultadoOperacao. Executar normalizes the filters first, then runs the validation
 * pipeline, which checks OidIntegracao against the database. It calls _ObterNoBanco only when
 * validation passes. Otherwise, or when any exception is thrown, it returns an error result
 * instead of throwing. _ObterPessoaSalvaSemEndereco loads a person with additives, communications
 * and classifications, but no address, and converts it to PessoaOutput.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Pessoa.Conversores;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.NotasFiscaisSaida;

public partial class BuscarNotasSaidasCrossDockingParaEnviarWMS
{
    public ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>> Executar(BuscarNotasSaidasCrossDockingParaEnviarWMSInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            // A null input is replaced by an empty one, so the defaults below still apply.
            filtros = filtros ?? new BuscarNotasSaidasCrossDockingParaEnviarWMSInput();
            // Page size and page number fall back to 10 and 1 when not positive; for example,
            // TamanhoPagina 0 becomes 10. These writes change the caller's object.
            filtros.TamanhoPagina = filtros.TamanhoPagina > 0 ? filtros.TamanhoPagina : 10;
            filtros.NumeroPagina = filtros.NumeroPagina > 0 ? filtros.NumeroPagina : 1;

            ResultadoValidacao<BuscarNotasSaidasCrossDockingParaEnviarWMSInput> validacao = _ExecutarValidacoes(filtros, dbContext);
            ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>> resultado;
            if (validacao.DadosValidos)
            {
                resultado = _ObterNoBanco(filtros, dbContext);
            }
            else
            {
                // On validation failure, Resultado stays null and the pipeline's message is passed
                // to the E000A template under the %mensagem key.
                resultado = new ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>>();
                resultado.Resultado = null;
                resultado.Status = StatusOperacao.ERRO;
                resultado.Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacao.Mensagem } })
                };
            }
            return resultado;
        }
        catch (Exception ex)
        {
            // Exceptions from validation or the query end up here and become an error result.
            return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>>.Obter(ex);
        }
    }

    public ResultadoValidacao<BuscarNotasSaidasCrossDockingParaEnviarWMSInput> _ExecutarValidacoes(BuscarNotasSaidasCrossDockingParaEnviarWMSInput filtros, EnterpriseDBContext dbContext)
    {
        // Wraps the check in a lambda that captures dbContext, so the pipeline rule only has to
        // supply the id.
        Func<int, bool> _validarOidIntegracao = oidIntegracao => _ValidarOidIntegracao(oidIntegracao, dbContext);

        PipelineValidacoes<BuscarNotasSaidasCrossDockingParaEnviarWMSInput> pipeline = new PipelineValidacoes<BuscarNotasSaidasCrossDockingParaEnviarWMSInput>(filtros)
            .Adicionar(x => _validarOidIntegracao(filtros.OidIntegracao), "OidIntegracao não existe.", null);

        return pipeline.Executar();
    }

    private PessoaOutput _ObterPessoaSalvaSemEndereco(int oidPessoa, EnterpriseDBContext dbContext)
    {
        var consulta = dbContext.Pessoas
            .Select(c => c)
            .Include(x => x.Aditivos)
                .ThenInclude(x => x.DadoAdicional)
            .Include(x => x.Comunicacoes)
            .Include(x => x.Classificacoes)
                .ThenInclude(x => x.Categoria);

        // SingleOrDefault returns null when no person has this Oid and throws when more than one
        // does.
        var pessoa = consulta.Where(c => c.Oid == oidPessoa).SingleOrDefault();

        return ConversorPessoaOutput.ConverterObjetoPessoaEmPessoaOutput(pessoa);
    }
}
