/*
 * Computes purchase cost and selling prices for one product at one branch by turning the cost
 * request into a price-engine input, running CalcularPrecos against the caller's database context,
 * and mapping its result back. _MapearInput reads the branch's company, per-composition flags and
 * the product's ST surcharge from the context. _MapearOutput picks the IPI and ST values out of
 * the calculated compositions and rounds the prices. Engine errors come back inside an error
 * result, and any thrown exception is converted into a result instead of propagating.
 */
using System.Collections.Immutable;
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.UseCases.CalcularPreco;
using Enterprise.Utils;

namespace Enterprise.UseCases.SrvCusto;

public class CalcularCustos : ICalcularCustos
{
    /// <summary>
    /// dbContext is required even though it defaults to null; without it the method returns error
    /// E0000 before any query runs.
    /// </summary>
    public ResultadoOperacao<CalcularCustosOutput> Executar(CalcularCustosInput dados, EnterpriseDBContext dbContext = null)
    {
        try
        {
            if (dbContext == null)
            {
                return new ResultadoOperacao<CalcularCustosOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E0000",
                        Mensagem = "dbContext é obrigatório."
                    }
                };
            }
            
            var inputEngine = _MapearInput(dados, dbContext);
            var resultado = new CalcularPrecos().Executar(inputEngine, dbContext);

            // Any non-success status becomes ERRO, and the engine's Erro object is passed through
            // unchanged.
            if (resultado.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoOperacao<CalcularCustosOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = resultado.Erro
                };
            }

            var output = _MapearOutput(dados, resultado.Resultado);
            
            return new ResultadoOperacao<CalcularCustosOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = output
            };
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<CalcularCustosOutput>.Obter(ex);
        }
    }

    private static CalcularPrecosInput _MapearInput(CalcularCustosInput dados, EnterpriseDBContext dbContext)
    {
        // Casting to int? makes FirstOrDefault yield null when no branch matches, so the fallback
        // of 7 applies only when the branch is missing, not to a real EmpresaOid.
        var oidEmpresa = dbContext.Filiais
            .Where(f => f.CodigoFilial == dados.CodigoFilial)
            .Select(f => (int?)f.EmpresaOid)
            .FirstOrDefault() ?? 7;

        // A null Composicoes list is treated as empty, which gives an engine input with no
        // compositions and no aditivo matches.
        var composicoes = (dados.Composicoes ?? new List<ComposicaoInput>())
            .Select(c => new ItemComposicao
            {
                OidTipoPesquisa = c.OidTipoPesquisa,
                Valor = c.Valor,
                OidCalculo = c.TipoCalculo // Passar o tipo de cálculo
            })
            .ToList();

        int[] rdefinicoes = [38245, 38844, 41408, 38843]; // RDEFINICAO.OID aceitos
        // Distinct keeps the IN list short when several compositions share a research type.
        var oidsTp = composicoes.Select(c => c.OidTipoPesquisa).Distinct().ToArray();

        // One query loads every matching aditivo for all compositions, and the loop below filters
        // this in-memory list per item instead of querying once per composition.
        var aditivos = dbContext.Aditivos
            .Where(a => oidsTp.Contains(a.ItemOid) && rdefinicoes.Contains(a.DadoAdicionalOid))
            .Select(a => new {
                a.ItemOid,
                a.DadoAdicionalOid,
                a.ValorTexto
            })
            .ToList();

        foreach (var item in composicoes)
        {
            int oid = item.OidTipoPesquisa;
            // A flag is S only when the stored text, trimmed and upper-cased, equals S. So " s "
            // gives S, while a missing row, null text or "Sim" gives N.
            string _GetAditivo(int rdefinicao) =>
                aditivos.FirstOrDefault(a => a.ItemOid == oid && a.DadoAdicionalOid == rdefinicao)?.ValorTexto?.Trim().ToUpper() == "S"
                    ? "S"
                    : "N";

            item.FreteNaoInclusoImportacao = _GetAditivo(38245);
            item.FreteNaoIncluso = _GetAditivo(38844);
            item.SomarStSobreFreteNaoIncluso = _GetAditivo(41408);
            item.RecuperaPisCofins = _GetAditivo(38843);
        }

        // Buscar PercentualAcrescimoSubstituicaoTributariaCompra do produto
        var percAcrescimal = dbContext.Produtos
            .Where(p => p.Codigo == dados.CodigoProduto)
            .Select(p => p.PercentualAcrescimoSubstituicaoTributariaCompra)
            .FirstOrDefault() ?? 0;

        // ComSubstituicao is 1 only when the surcharge is above 0; a missing product yields 0 and
        // so 0. EstadoFornecedor falls back to EstadoFilial and then to an empty string, and
        // TipoSubstituicao defaults to A.
        return new CalcularPrecosInput
        {
            PrecoInicial = dados.PrecoUnitario,
            OidPesquisa = 7, // Geral por Filial
            CodigoProduto = dados.CodigoProduto,
            CodigoFilial = dados.CodigoFilial,
            OidEmpresa = oidEmpresa,
            ComSubstituicao = (percAcrescimal > 0) ? 1 : 0,
            EstadoFornecedor = string.IsNullOrEmpty(dados.EstadoFornecedor) ? (dados.EstadoFilial ?? "") : dados.EstadoFornecedor,
            FornecedorSimplesNacional = dados.FornecedorSimplesNacional,
            TransportadorSimplesNacional = dados.TransportadorSimplesNacional,
            ValorSubstEntrada = -1,
            TipoSubstituicao = string.IsNullOrEmpty(dados.TipoSubstituicao) ? "A" : dados.TipoSubstituicao,
            Composicoes = composicoes,
            ObterParametros = new ObterParametrosParaCalcularPreco(),
            ObterUfPorEntidade = new ObterUfPorEntidade(),
            CarregarComposicaoPorPesquisa = null
        };
    }

    private static CalcularCustosOutput _MapearOutput(CalcularCustosInput dados, CalcularPrecosOutput resultado)
    {
        // IPI takes the calculated value of the ALIQUOTA_IPI composition, while ST takes the Valor
        // of its composition rather than ValorCalculado; each is 0 when its composition is absent.
        var aliquotaIpi = resultado.ComposicoesCalculadas.FirstOrDefault(c => c.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI)?.ValorCalculado ?? 0;
        var valorST = resultado.ComposicoesCalculadas.FirstOrDefault(c => c.OidTipoPesquisa == Oid.CalcularPreco.TipoPesquisa.VALORSUBSTITUICAO)?.Valor ?? 0;
        
        // Prices are rounded to 10 decimal places. PrecoTotal repeats PrecoVenda, and the
        // antecipada ST, the substitution type and the percentage are fixed values.
        return new CalcularCustosOutput
        {
            PrecoInicial = dados.PrecoUnitario,
            PrecoNFCompra = resultado.PrecoNFCompra,
            PrecoCusto = Math.Round(resultado.PrecoCusto, 10),
            PrecoMargemZero = Math.Round(resultado.PrecoMargemZero, 10),
            PrecoVenda = Math.Round(resultado.PrecoVenda, 10),
            PrecoTotal = Math.Round(resultado.PrecoVenda, 10),
            ValorST = Math.Round(valorST, 10),
            ValorSTAntecipada = 0,
            ValorIPI = aliquotaIpi,
            TipoSubstituicaoTributaria = "A",
            PercentualSubstituicao = 0,
            ComposicoesComValorAbsoluto = resultado.ComposicoesCalculadas.Select(c => new CalcularCustosOutput.ComposicaoComValorAbsoluto
            {
                OidTipoPesquisa = c.OidTipoPesquisa,
                ValorAbsoluto = c.ValorCalculado
            }).ToImmutableList()
        };
    }
}
