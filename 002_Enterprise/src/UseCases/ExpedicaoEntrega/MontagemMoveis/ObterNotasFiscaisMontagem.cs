/*
 * Lists outgoing invoices at a branch whose most recent expedition history entry names the given
 * assembler and has a planned or confirmed assembly status. Executar first runs the input rules
 * and only then queries the EF Core context, wrapping the list in a success result. A rule failure
 * becomes an E000A error, and any exception is turned into a failure result by
 * ObterResultadoOperacaoParaExcecao. The query joins invoices to expeditions, the newest history
 * row and, when present, the billing complement.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;

namespace Enterprise.UseCases.MontagemMoveis
{
    public class ObterNotasFiscaisMontagem : IObterNotasFiscaisMontagem
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // The database is not touched when validation fails, and erroSistema is set
                // whenever this returns false.
                if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema!);

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            // Enum.IsDefined accepts only the named values 1, 2 and 3 (Todas), so 0 or 4 is
            // rejected even though Situacao is a flags enum.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), p => $"Campo \"CodigoFilial\" é obrigatório.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoMontadora), p => $"Campo \"CodigoMontadora\" é obrigatório.")
                .Adicionar(p => Enum.IsDefined<Situacao>(p.Situacao), p => $"Campo \"Situacao\" com valor inválido.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is inserted into the E000A template through the %mensagem
                // placeholder.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        { "%mensagem", resultadoValidacao.Mensagem! }
                    })
                };

                return false;
            }

            erroSistema = default;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // The subquery keeps only the newest history row per order, and on equal dates the
            // higher TipoHistorico wins, so "6" outranks "5". DefaultIfEmpty makes this a left
            // join, but the where clause compares p's fields, so orders without history are
            // filtered out. The complement join is also a left join, so c can be absent.
            var query = from a in dbContext.NotasFiscaisSaidas
                        join b in dbContext.Expedicoes on a.NumeroOrdem equals b.NumeroOrdemNota
                        from p in (from q in dbContext.HistoricosAtendimentosExpedicao where q.NumeroOrdem == a.NumeroOrdem select q).OrderByDescending(q => q.DataHistorico).ThenByDescending(q => q.TipoHistorico).Take(1).DefaultIfEmpty()
                        join complementoNotaFiscalFaturamento in dbContext.ComplementoNotaFiscalFaturamento on a.NumeroOrdem equals complementoNotaFiscalFaturamento.NumeroDeOrdem into complementosNotaFiscalFaturamento
                        from c in complementosNotaFiscalFaturamento.DefaultIfEmpty()
                        where p.CodigoTransportadora == input.CodigoMontadora 
                            && a.CodigoFilial == input.CodigoFilial
                            && _ObterSituacoesPesquisar(input.Situacao).Contains(p.TipoHistorico)

                        orderby a.NumeroNota, a.Serie, p.DataHistorico, b.DataEntrega
                        select new OutputItem()
                        {
                            // Customer codes 0 and 7 do not use the linked customer's name. For
                            // example, code 7 without a complement RazaoSocial yields "CONSUMIDOR
                            // FINAL". Only types "5" and "6" get a description; any other type
                            // gets an empty string.
                            NumeroOrdem = a.NumeroOrdem,
                            NumeroNotaFiscal = a.NumeroNota.TrimEnd(),
                            SerieNotaFiscal = a.Serie.TrimEnd(),
                            NomeCliente = (!new int[] { 0, 7 }.Contains(a.CodigoCliente) ? a.Cliente.Nome : (!string.IsNullOrWhiteSpace(c.RazaoSocial) ? c.RazaoSocial : "CONSUMIDOR FINAL")).TrimEnd(),
                            TipoHistorico = p.TipoHistorico,
                            TipoHistoricoDescricao = p.TipoHistorico == "5" ? "Montagem prevista" : p.TipoHistorico == "6" ? "Montagem confirmada" : String.Empty,
                            DataEntrega = b.DataEntrega,
                            Historico = p.TextoLivre.TrimEnd(),
                        };

            // The query runs once here, and when no rows match it returns an empty list rather
            // than null.
            var notasFiscaisSaidas = query.ToList();

            return new()
            {
                NotasFiscais = notasFiscaisSaidas
            };
        }

        /// <summary>
        /// Maps the chosen flags to history type codes. For example, Todas (3) has both bits set,
        /// so it yields "5" and then "6".
        /// </summary>
        private static IEnumerable<string> _ObterSituacoesPesquisar(Situacao situacao)
        {
            if (situacao.HasFlag(Situacao.Prevista))
                yield return "5";

            if (situacao.HasFlag(Situacao.Confirmada))
                yield return "6";
        }

        public record Input
        {
            public string CodigoFilial { get; set; } = default!;
            public string CodigoMontadora { get; set; } = default!;
            public Situacao Situacao { get; set; } = default!;
        }

        public record Output
        {
            public List<OutputItem> NotasFiscais { get; set; } = default!;
        }

        public record OutputItem
        {
            public int NumeroOrdem { get; set; }
            public string NumeroNotaFiscal { get; set; } = default!;
            public string SerieNotaFiscal { get; set; } = default!;
            public string NomeCliente { get; set; } = default!;
            public string TipoHistorico { get; set; } = default!;
            public string TipoHistoricoDescricao { get; set; } = default!;
            public DateTime DataEntrega { get; set; } = default!;
            public string Historico { get; set; } = null!;
        }

        /// <summary>
        /// Bit values let the caller combine statuses, and Todas is 1 | 2 = 3.
        /// </summary>
        [Flags]
        public enum Situacao
        {
            Prevista = 1,
            Confirmada = 2,
            Todas = Prevista | Confirmada
        }
    }
}
