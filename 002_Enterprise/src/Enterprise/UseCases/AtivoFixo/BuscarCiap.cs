/*
 * Validates a month and year, then reads the ControleCreditoIcmsAtivoPermanente rows whose
 * MesAnoCalculo falls in that month, optionally limited to one branch code, and returns them as a
 * sorted list of output items. Executar runs the validation first and queries only when it passes.
 * A validation failure or any exception comes back as a failed ResultadoOperacao rather than being
 * thrown to the caller.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Swashbuckle.AspNetCore.Annotations;

namespace Enterprise.UseCases.AtivoFixo
{
    public interface IBuscarCiap
    {
        ResultadoOperacao<BuscarCiap.Output> Executar(BuscarCiap.Input input, EnterpriseDBContext dbContext);
    }

    public class BuscarCiap : IBuscarCiap
    {
        public record Input
        {
            /// <summary>
            /// Optional: a null, empty or whitespace value applies no branch filter.
            /// </summary>
            public string CodigoFilial { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Ciap { get; set; }
        }

        public record OutputItem
        {
            public int Oid { get; set; }
            public string CodigoFilial { get; set; }
            public int Mes { get; set; }
            public int Ano { get; set; }
            public string MesAno { get; set; }
            public decimal ValorTotalSaidasTributadas { get; set; }
            public decimal ValorTotalSaidas { get; set; }
            public DateTime? DataHoraProcessamento { get; set; }
        }

        /// <summary>
        /// The try block covers both validation and the query, so a database error is turned into a
        /// failure result by ObterResultadoOperacaoParaExcecao instead of propagating.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                ErroSistema? erroSistema;

                // Validar os dados de entrada
                if (!_ExecutarValidacoes(input, out erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            // The year must be positive and have exactly four digits, so 2024 passes and 999
            // fails. The month must be between 1 and 12.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => p.Ano > 0, "Informe o ano.")
            .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
            .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
            .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is put into the E000A error text through the %mensagem
                // placeholder.
                erroSistema = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }),
                };

                return false;
            }

            erroSistema = null;

            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Month and year are compared as separate parts of MesAnoCalculo, so Mes 3 and Ano
            // 2024 match any date in March 2024.
            var consultaCiap = dbContext
                .ControleCreditoIcmsAtivoPermanente
                .Where(p => p.MesAnoCalculo.Value.Month == input.Mes)
                .Where(p => p.MesAnoCalculo.Value.Year == input.Ano);

            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                consultaCiap = consultaCiap
                .Where(p => p.CodigoFilial == input.CodigoFilial);
            }

            // MesAno is MesAnoCalculo in MM/yyyy form, so March 2024 becomes "03/2024". Results
            // are ordered by branch code, then by processing time. No matching rows gives an empty
            // list, not null.
            var ciap = consultaCiap
            .Select(p => new OutputItem()
            {
                Oid = p.Oid,
                CodigoFilial = p.CodigoFilial,
                Mes = p.MesAnoCalculo.Value.Month,
                Ano = p.MesAnoCalculo.Value.Year,
                MesAno = $"{p.MesAnoCalculo:MM/yyyy}",
                ValorTotalSaidasTributadas = p.ValorTotalSaidasTributadas,
                ValorTotalSaidas = p.ValorTotalSaidas,
                DataHoraProcessamento = p.DataHoraProcessamento,
            })
            .OrderBy(p => p.CodigoFilial)
            .ThenBy(p => p.DataHoraProcessamento)
            .ToList();

            return new Output { Ciap = ciap };
        }
    }
}
