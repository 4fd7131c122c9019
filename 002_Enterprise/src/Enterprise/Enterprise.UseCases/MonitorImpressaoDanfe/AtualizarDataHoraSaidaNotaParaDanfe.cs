using System;
using Enterprise.Datasets.Danfe;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe {
    /// <summary>
    /// Atualiza a data e hora de saída da nota logo após o processamento da DANFE. Grava, além da
    /// data, a hora em que a DANFE foi processada e registra a alteração no histórico do pedido.
    /// </summary>
    public partial class AtualizarDataHoraSaidaNotaParaDanfe
    {
        public record Input
        {
            public int NumOrd { get; set; }
            public string? Origem { get; set; }

            public int UsuarioOid { get; set; }

            public string? VersaoDoAplicativo { get; set; }
        }

        public record Output
        {
            public bool Alterou { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transacao)
        {
            try
            {
                // Validation runs before the origin check, so NumOrd must be positive even for
                // origins that are ignored.
                var resultado = _ExecutarValidacoes(input);
                if (!resultado.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(resultado);
                }

                // Só a origem "M" é tratada aqui; as demais retornam sem alterar a nota.
                if ((input.Origem ?? string.Empty).Trim() != "M")
                {
                    return ResultadoOperacao<Output>.Sucesso(new Output { Alterou = false });
                }

                transacao.BeginTransaction(dbContext);
                var output = _ContinuarAposValidacoes(input, dbContext);
                transacao.Commit();
                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception ex)
            {
                transacao.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        public ResultadoValidacao<Input> _ExecutarValidacoes(Input input) =>
            new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null,
                    ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
                .Adicionar(p => p.NumOrd > 0,
                    ErrosMonitorImpressaoDanfe.NumOrdInvalido)
                .Executar();

        // Vale quando a data de saída não tem hora: nula ou com 00:00.
        private static bool _HoraDeSaidaEstaZerada(DateTime? dataSaida) =>
            dataSaida is null || (dataSaida.Value.Hour == 0 && dataSaida.Value.Minute == 0);

        // A hora de saída é a do processamento da DANFE. Nunca antecipa a saída para o passado: se a
        // data informada estiver à frente da hora atual, grava a data informada. Os segundos são zerados.
        private static DateTime _ObterDataHoraDeSaida(DateTime? dataSaida, EnterpriseDBContext dbContext)
        {
            // Example: if the database says 14:37:52 and the reported date is earlier, the result
            // is 14:37:00. A reported date later than now is kept, with its seconds and
            // milliseconds dropped.
            DateTime agora = new ObterDataHoraBD().Executar(dbContext);
            if (dataSaida is not null && agora < dataSaida.Value)
            {
                agora = dataSaida.Value;
            }
            return new DateTime(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, 0);
        }

        private static void _GravarHistoricoDoPedido(Input input, DateTime dataHora, EnterpriseDBContext dbContext)
        {
            int numeroDoPedido = ConsultasDanfe.ObterNumeroDoPedidoParaHistorico(dbContext, input.NumOrd);
            // Without a positive order number no history is written, and the caller is not told.
            if (numeroDoPedido <= 0)
            {
                return;
            }

            var historico = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroDoPedido,
                Historico = _MontarTextoDoHistorico(dataHora, input.VersaoDoAplicativo),
                OidUsuario = input.UsuarioOid,
                DbContext = dbContext,
            });
            historico.RBang();
        }

        private static string _MontarTextoDoHistorico(DateTime dataHora, string? versaoDoAplicativo)
        {
            // Only the date is written, as day/month/two-digit year. The '/' becomes the current
            // culture's date separator.
            string textoDaAtualizacao = $"Ficha 473452: Gravou ComplNFFat (6) DtSai = {dataHora:dd/MM/yy}";
            string versao = (versaoDoAplicativo ?? string.Empty).Trim();

            // A blank or whitespace version leaves the text without the version suffix.
            return versao == string.Empty
                ? textoDaAtualizacao
                : textoDaAtualizacao + " - Versão: " + versao;
        }
    }
}
