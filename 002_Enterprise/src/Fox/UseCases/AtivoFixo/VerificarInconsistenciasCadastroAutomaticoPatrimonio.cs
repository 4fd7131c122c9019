/*
 * Runs the core check for inconsistencies in automatic fixed-asset registration for one control
 * number, user and month/year, and reshapes the outcome for the Fox caller. Executar builds the
 * input, creates a fresh TransactionContext plus the ObterDataHoraBD, account-plan, CIAP account
 * and BuscarInconsistenciasCiap helpers the use case takes as arguments, then copies status and
 * error into a ResultadoOperacaoFox. On success the resolved and new inconsistency lists are each
 * flattened into a CursorFox through ConverterListaParaCursorFox; exceptions become
 * ResultadoOperacaoFox.ObterResultadoExcecao results.
 */
using Enterprise.UseCases.AtivoFixo;
using Enterprise.UseCases;
using System.Text.Json.Serialization;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    public class VerificarInconsistenciasCadastroAutomaticoPatrimonio
    {
        public ResultadoOperacaoFox Executar(int controlePatrimonio, int usuarioOid, int mes, int ano, bool testeUnitario)
        {
            var resultado = new ResultadoOperacaoFox();

            try
            {
                using (var context = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.AtivoFixo.VerificarInconsistenciasCadastroAutomaticoPatrimonio();

                    var input = new Enterprise.UseCases.AtivoFixo.VerificarInconsistenciasCadastroAutomaticoPatrimonio.Input
                    {
                        ControlePatrimonio = controlePatrimonio,
                        UsuarioOid = usuarioOid,
                        Mes = mes,
                        Ano = ano
                    };

                    // Every helper is created new on each call and handed to the use case in the
                    // order its Executar parameters expect; none is shared between calls.
                    var transactionContext = new TransactionContext();
                    var dataHoraBD = new ObterDataHoraBD();
                    var definirPlanoContaContabil = new DefinirPlanoContaContabil();
                    var definirContaPlanoContaContabil = new DefinirContaPlanoContaContabil();
                    var definirPlanoContaGerencial = new DefinirPlanoContaGerencial();
                    var definirContaPlanoContaGerencial = new DefinirContaPlanoContaGerencial();
                    var definirContaCreditoCiap = new DefinirContaCreditoCiap();
                    var definirContaDebitoCiap = new DefinirContaDebitoCiap();
                    var buscarInconsistenciasCiap = new Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap();

                    var resultadoOperacao = caso.Executar(input, context, transactionContext, dataHoraBD, definirPlanoContaContabil, definirContaPlanoContaContabil, definirPlanoContaGerencial, definirContaPlanoContaGerencial, definirContaCreditoCiap, definirContaDebitoCiap, buscarInconsistenciasCiap);

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro,
                    };

                    // Resultado is set only on success; otherwise the caller gets status and error
                    // with Resultado left at its default.
                    if (resultadoOperacao.Status == ResultadoOperacaoStatus.Sucesso)
                    {
                        resultado.Resultado = new Output
                        {
                            Processou = resultadoOperacao.Resultado.Processou,
                            Resolvidas = ConverterListaParaCursorFox(resultadoOperacao.Resultado.Resolvidas),
                            Novas = ConverterListaParaCursorFox(resultadoOperacao.Resultado.Novas)
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return resultado;
        }

        /// <summary>
        /// A null list gives null, so the Output property stays null rather than holding an empty
        /// cursor; otherwise each item becomes a CursorInconsistencias row, and the rows go to the
        /// extension method of the same name on the projected sequence, not back into this private
        /// method.
        /// </summary>
        private static CursorFox? ConverterListaParaCursorFox(List<Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap.OutputItem>? lista)
        {
            // Row mapping: Tpo joins code and description with a spaced dash, so 12 and Compra
            // give 12 - Compra. NumeroSerieNF appends a slash and the series only when the series
            // has non-whitespace text, so note 1500 with series 1 gives 1500/1, and with a blank
            // series just 1500. Resolvida compares with true, so true becomes 1 and anything else
            // becomes 0.
            return (lista == null ? null : lista.Select(p => new CursorInconsistencias
            {
                Filial = p.CodigoFilial,
                Tpo = p.TpoCodigo + " - " + p.TpoDescricao,
                NumeroSerieNF = p.NumeroNota + (!string.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : string.Empty),
                Data = p.DataChegada,
                Fornecedor = p.NomeFornecedor,
                Produto = p.CodigoProduto,
                Descricao = p.Descricao,
                Inconsistencia = p.Inconsistencia,
                Resolvida = p.Resolvida == true ? 1 : 0,
                ControlePatrimonio = p.ControlePatrimonio,
                Id = p.Id
            })).ConverterListaParaCursorFox();
        }

        private record Output
        {
            [JsonPropertyName("processou")]
            public bool Processou { get; set; }

            [JsonPropertyName("resolvidas")]
            public CursorFox? Resolvidas { get; set; }

            [JsonPropertyName("novas")]
            public CursorFox? Novas { get; set; }
        }

        /// <summary>
        /// One row of the inconsistency cursor; Resolvida is an int rather than a bool, and each
        /// JsonPropertyName sets the lower camelCase column key.
        /// </summary>
        private record CursorInconsistencias
        {
            [JsonPropertyName("filial")]
            public string? Filial { get; set; }

            [JsonPropertyName("tpo")]
            public string? Tpo { get; set; }

            [JsonPropertyName("numeroSerieNF")]
            public string? NumeroSerieNF { get; set; }

            [JsonPropertyName("data")]
            public DateTime? Data { get; set; }

            [JsonPropertyName("fornecedor")]
            public string? Fornecedor { get; set; }

            [JsonPropertyName("produto")]
            public string? Produto { get; set; }

            [JsonPropertyName("descricao")]
            public string? Descricao { get; set; }

            [JsonPropertyName("inconsistencia")]
            public string? Inconsistencia { get; set; }

            [JsonPropertyName("resolvida")]
            public int Resolvida { get; set; }

            [JsonPropertyName("controlePatrimonio")]
            public int ControlePatrimonio { get; set; }

            [JsonPropertyName("id")]
            public int Id { get; set; }
        }
    }
}
