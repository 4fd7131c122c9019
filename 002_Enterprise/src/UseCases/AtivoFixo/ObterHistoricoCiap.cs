/*
 * Returns the history rows of fixed-asset records, newest first, optionally filtered by a
 * month/year period and by an asset control number. Executar first runs the input through a
 * validation pipeline and returns a failure with error code E000A if a rule fails. Otherwise it
 * builds one query that left-joins each history row to its user, asset item, that item's supplier
 * and an entry invoice item. It then applies the filters, projects flat items and materializes the
 * list. Any exception along the way is converted into a failure result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo
{
    public class ObterHistoricoCiap : IObterHistoricoCiap
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext) 
        {
            try
            {
                // Validation must come first, so the query never runs on null input or on a period
                // given only in part.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                // This also catches exceptions thrown by the database query.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// Returns false with a filled error, or true with a null error.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The rules require that Ano and Mes are both given or both omitted, that Mes is
            // between 1 and 12, and that ControlePatrimonio is positive when present. The mismatch
            // message names the missing part: Mes = 3 without Ano yields "Informe o ano.".
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                                        .Adicionar(p => p != null, "Dados de entrada inválidos.")
                                        .Adicionar(p => !p.Ano.HasValue || p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
                                        .Adicionar(p => !p.Mes.HasValue || (p.Mes >= 1 && p.Mes <= 12), "Mês inválido.")
                                        .Adicionar(p => p.Mes.HasValue == p.Ano.HasValue, p => p.Mes.HasValue ? "Informe o ano." : "Informe o mês.")
                                        .Adicionar(p => p.ControlePatrimonio == null || p.ControlePatrimonio > 0, p => $"Controle de patrimônio [{p.ControlePatrimonio}] inválido.")
                                        .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is passed as %mensagem into the template fetched for code
                // E000A.
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro()
                                            .Executar("E000A", new Dictionary<string, string>()
                                            {
                                                ["%mensagem"] = resultadoValidacao.Mensagem
                                            })
                };

                return false;
            }

            // The out parameter must be assigned on the success path as well.
            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Every join is a left join via DefaultIfEmpty, so a history row is kept even when the
            // user, item, supplier or invoice item is missing. The supplier is reached through the
            // item's FornecedorOid, and invoice items match on the pair NumeroOrdem and Item. A
            // history row is repeated once for each matching invoice item.
            var query = from a in dbContext.ControleCreditoIcmsAtivoPermanenteHistorico
                        join b in dbContext.Usuarios
                            on a.UsuarioOid equals b.Oid into ab
                        from b in ab.DefaultIfEmpty()
                        join c in dbContext.CadastroItensAtivoFixo
                            on a.ControlePatrimonio equals c.ControlePatrimonio into ac
                        from c in ac.DefaultIfEmpty()
                        join d in dbContext.Pessoas
                            on c.FornecedorOid equals d.Oid into ad
                        from d in ad.DefaultIfEmpty()
                        join e in dbContext.ItensNotasFiscaisEntradas
                            on new { NumeroOrdem = a.NumeroOrdem, Item = a.Item } equals new { e.NumeroOrdem, Item = e.Item } into ae
                        from e in ae.DefaultIfEmpty()
                        select new
                        {
                            a,
                            b,
                            c,
                            d,
                            e
                        };

            // Periodo is compared as text in MM/yyyy form, so Mes = 3 and Ano = 2024 match
            // "03/2024". Validation guarantees that both are set or neither is.
            if (input.Mes.HasValue && input.Ano.HasValue)
                query = query.Where(p => p.a.Periodo == $"{input.Mes.Value:00}/{input.Ano.Value:0000}");

            if (input.ControlePatrimonio.HasValue)
                query = query.Where(p => p.a.ControlePatrimonio == input.ControlePatrimonio.Value);

            // TrimEnd removes trailing padding from the text columns. DataOperacao comes from
            // AtualizadoEm and drives the descending order. ToList executes the query.
            var historico = query.Select(p => new OutputItem()
                                              {
                                                  CodigoFilial = p.a.CodigoFilial,
                                                  Periodo = p.a.Periodo,
                                                  Historico = p.a.Historico.TrimEnd(),
                                                  CodigoPatrimonio = p.c.CodigoPatrimonio.TrimEnd(),
                                                  Descricao = p.c.Descricao.TrimEnd(),
                                                  NumeroNota = p.e.NumeroNota.TrimEnd(),
                                                  Serie = p.e.Serie.TrimEnd(),
                                                  Fornecedor = p.d.Nome.TrimEnd(),
                                                  DataAquisicao = p.c.DataAquisicao,
                                                  DataOperacao = p.a.AtualizadoEm,
                                                  Usuario = p.b.Nome.TrimEnd()
                                              })
                                 .OrderByDescending(p => p.DataOperacao)
                                 .ToList();

            return new Output()
            {
                Historico = historico
            };
        }

        /// <summary>
        /// Leaving every property null applies no filter, so the whole history is returned.
        /// </summary>
        public record Input
        {
            public int? Ano { get; set; }
            public int? Mes { get; set; }
            public int? ControlePatrimonio { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Historico { get; set; }
        }

        public record OutputItem
        {
            public string CodigoFilial { get; set; }
            public string Periodo { get; set; }
            public string Historico { get; set; }
            public string CodigoPatrimonio { get; set; }
            public string Descricao { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public string Fornecedor { get; set; }
            public DateTime? DataAquisicao { get; set; }
            public DateTime? DataOperacao { get; set; }
            public string Usuario { get; set; }
        }
    }
}
