/*
 * Validates the filters for a listing of inbound invoices by branch, supplier, arrival date range
 * and invoice number and series, then produces the rows. Executar sets a five-minute command
 * timeout on the shared context and runs validation. Only valid filters reach
 * _ContinuarAposValidacoes; invalid ones get an E000A error with a null result. Validation queries
 * the database before any rule is checked: it reads each listed branch's confirmation-of-check
 * parameter and checks each listed supplier against registered people.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.NotasFiscaisEntrada;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public record ListarConferidaENaoConfirmadaNotaFiscalEntradaInput
    {
        /// <summary>
        /// Comma-separated branch codes, required; each piece is matched against CodigoFilial
        /// exactly as split.
        /// </summary>
        public string Filiais { get; set; }
        /// <summary>
        /// Optional comma-separated person Oids as text, each compared with Oid.ToString().
        /// </summary>
        public string OidsFornecedor { get; set; }
        public DateTime? DataChegadaInicial { get; set; }
        public DateTime? DataChegadaFinal { get; set; }
        public string NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
    };

    public record ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput
    {
        public string CodigoFilial { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public DateTime? DataChegada { get; set; }
        public string Nome { get; set; }
        public decimal ValorContabilizacao { get; set; }
        public int NumeroOrdem { get; set; }
        public int OidFonecedor { get; set; }
        public string NomeFonecedor { get; set; }
    }

    public partial class ListarConferidaENaoConfirmadaNotaFiscalEntrada
    {
        public ResultadoOperacao<List<ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput>> Executar(ListarConferidaENaoConfirmadaNotaFiscalEntradaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // The timeout is set on the caller's context, so it stays in effect for later
                // commands run on that same context.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                var validacoes = _ExecutarValidacoes(filtros, dbContext);

                if (validacoes.DadosValidos)
                    return _ContinuarAposValidacoes(filtros, dbContext);

                return new ResultadoOperacao<List<ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput>> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } }) } };
            }
            catch (System.Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<List<ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput>>.Obter(e);
            }
        }

        public ResultadoValidacao<ListarConferidaENaoConfirmadaNotaFiscalEntradaInput> _ExecutarValidacoes(ListarConferidaENaoConfirmadaNotaFiscalEntradaInput filtros, EnterpriseDBContext dbContext)
        {
            // Both lookups run eagerly, even when required fields are missing. For example,
            // Filiais "01,02" where only branch 01 has the parameter set to S gives ["02"].
            var filiaisNaoConfiguradas = _ObterFiliaisNaoConfiguradas(filtros.Filiais, dbContext).Where(f => !f.Item2).Select(f => f.Item1).ToList();
            var vendedoresNaoCadastrados = _ObterFornecedoresNaoCadastrados(filtros.OidsFornecedor, dbContext).Where(f => !f.Item2).Select(f => f.Item1).ToList();

            // The messages are interpolated here, before any rule runs, which is why the two lists
            // must already exist.
            return new PipelineValidacoes<ListarConferidaENaoConfirmadaNotaFiscalEntradaInput>(null)
                    .Adicionar(_ => !string.IsNullOrEmpty(filtros.Filiais), "O campo Filial é obrigatório.")
                    .Adicionar(_ => filtros.DataChegadaInicial != null, "O campo DataChegadaInicial é obrigatório.")
                    .Adicionar(_ => filtros.DataChegadaFinal != null, "O campo DataChegadaFinal é obrigatório.")
                    .Adicionar(_ => !filiaisNaoConfiguradas.Any(), $"A(s) filial(is) [{string.Join(", ", filiaisNaoConfiguradas)}] não está(ão) configurada(s) para trabalhar com confirmação de conferência (Parâmetro “Trabalha com a confirmação da conferência de entrada (S/N)”). Operação não permitida.")
                    .Adicionar(_ => vendedoresNaoCadastrados.Count <= 0, $"O(s) fonecedor(es) [{string.Join(", ", vendedoresNaoCadastrados)}] não estão cadastrados.")
                    .Executar();
        }

        /// <summary>
        /// Returns each branch found, paired with whether its parameter is enabled. Codes with no
        /// matching branch row are dropped, so an unknown code never produces a validation failure.
        /// </summary>
        private List<Tuple<string, bool>> _ObterFiliaisNaoConfiguradas(string filiais, EnterpriseDBContext dbContext)
        {
            var retorno = new List<Tuple<string, bool>>();

            if (!string.IsNullOrEmpty(filiais))
            {
                List<string> listaFiliais = filiais.Split(",").ToList();
                foreach (var codigoFilial in listaFiliais)
                {
                    var filial = dbContext.Filiais.FirstOrDefault(f => f.CodigoFilial == codigoFilial);
                    if (filial != null)
                    {
                        var input = new Enterprise.UseCases.Parametro.ObterParametroInput { NomeInterno = Enterprise.Utils.Parametros.ControleDeEstoque.Filial.TRABALHA_CONFIRMACAO_CONFERENCIA_ENTRADA, OidItem = filial.Oid };
                        var output = new Enterprise.UseCases.Parametro.ObterParametros().Executar(input, dbContext, true).RBang();
                        // Only a value of S after trimming counts: " S " passes, while null,
                        // blank, "s" or "N" do not.
                        var configurado = !string.IsNullOrWhiteSpace(output?.Valor) && output.Valor.Trim() == "S";
                        retorno.Add(Tuple.Create(filial.CodigoFilial, configurado));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Pairs each supplier token with whether a matching person exists who is not excluded and
        /// has a qualifying classification. The caller keeps only the tokens paired with false.
        /// </summary>
        private List<Tuple<string, bool>> _ObterFornecedoresNaoCadastrados(string fornecedores, EnterpriseDBContext dbContext)
        {
            var retorno = new List<Tuple<string, bool>>();

            if (!string.IsNullOrEmpty(fornecedores))
            {
                var listaFornecedores = fornecedores.Split(",").ToList();
                if (listaFornecedores?.Count > 0)
                {
                    foreach (var codigoVendedor in listaFornecedores)
                    {
                        if (codigoVendedor != null)
                        {
                            // The token is compared with the Oid's text form, so a token with
                            // spaces such as " 15" never matches and is reported as not
                            // registered.
                            var vendedorExiste = dbContext.Pessoas.Include(x => x.Classificacoes).ThenInclude(x => x.Categoria).Any(x => x.Oid != 7 && x.Excluido != true && codigoVendedor == x.Oid.ToString() && x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oids.Oid.Classificacao.FORNECEDOR));
                            retorno.Add(Tuple.Create(codigoVendedor, vendedorExiste));
                        }
                    }

                }
            }

            return retorno;
        }
    }
}
