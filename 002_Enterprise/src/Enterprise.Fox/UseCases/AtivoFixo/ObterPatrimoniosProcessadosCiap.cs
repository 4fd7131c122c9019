/*
 * Exposes a query for assets processed under CIAP to a Fox caller. It turns loosely typed
 * arguments, where DBNull means no value, into the use case Input and runs it on a context from
 * ObterDBContext. On success, each returned asset becomes a CursorPatrimonios row packed into a
 * CursorFox. Any exception is turned into a result through ObterResultadoExcecao instead of
 * propagating.
 */
using Enterprise.DB;
using Enterprise.Fox.Attributes;
using Enterprise.Fox.Base;
using Enterprise.UseCases.AtivoFixo;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    [FoxClass("obterpatrimoniosprocessadosciap")]
    public class ObterPatrimoniosProcessadosCiap
    {
        [FoxMethod()]
        public ResultadoOperacaoFox Executar(
            object codigoFilial,
            object mes,
            object ano,
            object codigoPatrimonio,
            object numeroNota,
            object serie,
            ref object tpo,
            ref object fornecedores,
            object controlePatrimonio,
            bool testeUnitario)
        {
            // Assigned in both the try and the catch, so the method returns a result on every
            // path.
            ResultadoOperacaoFox resultado;

            try
            {
                // The context is disposed when the try block ends, after the use case result has
                // been mapped.
                using var dbContext = new ObterDBContext().Obter(testeUnitario);

                var useCase = new Enterprise.UseCases.AtivoFixo.ObterPatrimoniosProcessadosCiap();

                // DBNull becomes null. Any other value is cast directly, so a value of another
                // type (such as a double for mes) or a null for a numeric argument throws, and the
                // catch below handles it. The tpo and fornecedores arrays are passed by ref but
                // are only read here.
                var input = new Enterprise.UseCases.AtivoFixo.ObterPatrimoniosProcessadosCiap.Input
                {
                    CodigoFilial = codigoFilial is DBNull ? null : (string)codigoFilial,
                    Mes = mes is DBNull ? null : (int)mes,
                    Ano = ano is DBNull ? null : (int)ano,
                    CodigoPatrimonio = codigoPatrimonio is DBNull ? null : (string)codigoPatrimonio,
                    NumeroNota = numeroNota is DBNull ? null : (string)numeroNota,
                    Serie = serie is DBNull ? null : (string)serie,
                    Tpo = CursorFox.ConverterArrayFoxParaLista<string>(tpo).ToList(),
                    Fornecedores = CursorFox.ConverterArrayFoxParaLista<int>(fornecedores).ToList(),
                    ControlePatrimonio = controlePatrimonio is DBNull ? null : (int)controlePatrimonio
                };

                // The use case runs synchronously on this context.
                var resultadoOperacao = useCase.Executar(input, dbContext);

                resultado = new ResultadoOperacaoFox
                {
                    Status = resultadoOperacao.Status,
                    Erro = resultadoOperacao.Erro
                };

                // Only a successful result fills Resultado. Otherwise it stays unset and the
                // caller reads Status and Erro.
                if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                {
                    // NumeroSerieNF appends "/" plus the series only when the series is not blank:
                    // nota "123" with serie "1" gives "123/1", and a blank serie gives "123".
                    // Baixado is 0 only when the source is false and 1 otherwise.
                    resultado.Resultado = CursorFox.ConverterListaParaCursorFox<CursorPatrimonios>(resultadoOperacao.Resultado.Patrimonios.Select(p => new CursorPatrimonios
                    {
                        Filial = p.CodigoFilial,
                        Patrimonio = p.CodigoPatrimonio,
                        Descricao = p.Descricao,
                        NumeroSerieNF = p.NumeroNota + (!string.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : string.Empty),
                        DataAquisicao = p.DataAquisicao,
                        Fornecedor = p.Fornecedor,
                        ValorAquisicao = p.ValorAquisicao,
                        ValorICMS = p.ValorIcms,
                        Parcela = p.NumeroParcela,
                        ValorApropriar = p.ValorIcmsApropriar,
                        Coeficiente = p.CoeficienteAproveitamentoIcms,
                        ValorApropriado = p.ValorIcmsApropriado,
                        Sped = p.PeriodoEnviado,
                        Baixado = (p.Baixado != false) ? 1 : 0,
                        ControlePatrimonio = p.ControlePatrimonio,
                        ItemOid = p.CiapItemOid,
                        MesAno = p.MesAno,
                        Mes = p.Mes,
                        Ano = p.Ano
                    }));
                }

            }
            catch (Exception e)
            {
                // Covers cast failures, context creation, the use case and cursor conversion
                // alike.
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }

            return resultado;
        }

        /// <summary>
        /// Row shape passed to ConverterListaParaCursorFox. DataAquisicao, ValorAquisicao and
        /// ControlePatrimonio are the only nullable value columns.
        /// </summary>
        private record CursorPatrimonios
        {
            public string Filial { get; set; }
            public string Patrimonio { get; set; }
            public string Descricao { get; set; }
            public string NumeroSerieNF { get; set; }
            public DateTime? DataAquisicao { get; set; }
            public string Fornecedor { get; set; }
            public decimal? ValorAquisicao { get; set; }
            public decimal ValorICMS { get; set; }
            public int Parcela { get; set; }
            public decimal ValorApropriar { get; set; }
            public decimal Coeficiente { get; set; }
            public decimal ValorApropriado { get; set; }
            public string Sped { get; set; }
            public int Baixado { get; set; }
            public int? ControlePatrimonio { get; set; }
            public int ItemOid { get; set; }
            public string MesAno { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
        }
    }
}
