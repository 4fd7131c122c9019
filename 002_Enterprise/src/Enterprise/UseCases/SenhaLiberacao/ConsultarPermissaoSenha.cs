/*
 * Checks a release password against the SenhaLiberacoes table and returns that row's identity
 * fields and its permission flags in normalized form. Executar first runs the rules in
 * _ExecutarValidacoes, then _ContinuarAposValidacoes builds the success result. Both steps call
 * the same _ConsultarPermissaoSenha function, which takes the input and the database context
 * together as one tuple and is wrapped by MemoizeOneArgument. A validation failure becomes error
 * E000A, and any thrown exception is turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using System;
using System.Linq;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using System.Collections.Generic;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.SenhaLiberacao
{
    /// <summary>
    /// The only per-instance state is the wrapped lookup held in _ConsultarPermissaoSenha, so each
    /// new instance starts with its own wrapper.
    /// </summary>
    public class ConsultarPermissaoSenha
    {
        /// <summary>
        /// Normalizes one permission column. A null value becomes "N", and anything else is trimmed
        /// and upper-cased, so " s " becomes "S" and " n" becomes "N".
        /// </summary>
        private static string _TratarValorColuna(string valor)
        {
            return valor is not null ? valor.Trim().ToUpper() : "N";
        }

        /// <summary>
        /// Status tells success or error. On success, Resultado holds the normalized password
        /// record. On failed validation, Resultado is null and Erro carries code E000A.
        /// </summary>
        public ResultadoOperacao<ConsultarPermissaoSenhaOutput> Executar(ConsultarPermissaoSenhaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            { 
                // Validation already queries the password table, so empty, unknown or codeless
                // passwords are rejected here before any success result is built.
                ResultadoValidacao<ConsultarPermissaoSenhaInput> resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
                ResultadoOperacao<ConsultarPermissaoSenhaOutput> saida;
                if (resultadoValidacao.DadosValidos)
                {
                    saida = _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    // This is the failure path. The failing rule's message, such as "Senha
                    // Inválida.", is passed to ObterMensagemErro under the "%mensagem" key for the
                    // E000A message.
                    saida = new ResultadoOperacao<ConsultarPermissaoSenhaOutput>();
                    saida.Resultado = null;
                    saida.Status = StatusOperacao.ERRO;
                    saida.Erro = (new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = (new ObterMensagemErro()).Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    });
                }

                return saida;
            }
            catch(Exception ex)
            {
                // An exception thrown by validation, by the query or by the mapping is returned as
                // an operation result instead of propagating to the caller.
                return ObterResultadoOperacaoParaExcecao<ConsultarPermissaoSenhaOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Runs three rules in the order added. The password must be non-empty, a row with that
        /// password must exist, and that row's trimmed CodigoSenha must be non-empty. The last two
        /// rules call _ConsultarPermissaoSenha with the same (filtros, dbContext) tuple and share
        /// the message "Senha Inválida.", so the caller cannot tell those two cases apart.
        /// </summary>
        public ResultadoValidacao<ConsultarPermissaoSenhaInput> _ExecutarValidacoes(ConsultarPermissaoSenhaInput filtros, EnterpriseDBContext dbContext)
        {
            return (new PipelineValidacoes<ConsultarPermissaoSenhaInput>(filtros))
                .Adicionar(_ => filtros.Senha.Length > 0, "Informe a senha de liberação.")
                .Adicionar(_ => (_ConsultarPermissaoSenha((filtros, dbContext))) != null, "Senha Inválida.")
                .Adicionar(_ => (_ConsultarPermissaoSenha((filtros, dbContext))).CodigoSenha.Length > 0, "Senha Inválida.")
                .Executar();
        }

        /// <summary>
        /// Relies on validation having required a non-null lookup result. It asks
        /// _ConsultarPermissaoSenha again with the same tuple and wraps the returned record as
        /// SUCCESS.
        /// </summary>
        public ResultadoOperacao<ConsultarPermissaoSenhaOutput> _ContinuarAposValidacoes(ConsultarPermissaoSenhaInput filtros, EnterpriseDBContext dbContext)
        {
            ConsultarPermissaoSenhaOutput resultadoSenha = _ConsultarPermissaoSenha((filtros, dbContext));
            return new ResultadoOperacao<ConsultarPermissaoSenhaOutput>
            {
                Erro = null,
                Status = StatusOperacao.SUCESSO,
                Resultado = resultadoSenha
            };
        }

        /// <summary>
        /// This lookup is shared by validation and by the success path. The input and the context
        /// are packed into one tuple so that both travel as the single argument that the
        /// MemoizeOneArgument wrapper accepts.
        /// </summary>
        private System.Func<(ConsultarPermissaoSenhaInput, EnterpriseDBContext), ConsultarPermissaoSenhaOutput> _ConsultarPermissaoSenha =
            new MemoizeOneArgument<(ConsultarPermissaoSenhaInput, EnterpriseDBContext), ConsultarPermissaoSenhaOutput>(
                (input) => {
                    // Takes the first row whose Senha equals the given password. No ordering is
                    // applied, so if several rows share a password, the query does not fix which
                    // one is returned.
                    var dbSenha = input.Item2.SenhaLiberacoes.Where(x => x.Senha == input.Item1.Senha).FirstOrDefault();
                    // For an unknown password, returning null makes the second validation rule
                    // fail with "Senha Inválida.".
                    if (dbSenha == null)
                    {
                        return null;
                    }

                    // CodigoSenha, Nome, Cargo and Senha are only trimmed. Every permission column
                    // goes through _TratarValorColuna, so a flag stored as null or "s " arrives as
                    // "N" or "S". A new permission column needs a line here and a matching
                    // property on ConsultarPermissaoSenhaOutput.
                    return new ConsultarPermissaoSenhaOutput()
                        {
                            CodigoSenha = dbSenha.CodigoSenha.Trim(),
                            Nome = dbSenha.Nome.Trim(),
                            Cargo = dbSenha.Cargo.Trim(),
                            Senha = dbSenha.Senha.Trim(),
                            AlterarLimiteCredito = _TratarValorColuna(dbSenha.AlterarLimiteCredito),
                            CreditoClienteBloqueado = _TratarValorColuna(dbSenha.CreditoClienteBloqueado),
                            CreditoAcimaLimite = _TratarValorColuna(dbSenha.CreditoAcimaLimite),
                            VendaClienteEmAtraso = _TratarValorColuna(dbSenha.VendaClienteEmAtraso),
                            VendaCheckOutClienteBloqueado = _TratarValorColuna(dbSenha.VendaCheckOutClienteBloqueado),
                            QuantidadeMaiorQueDisponivel = _TratarValorColuna(dbSenha.QuantidadeMaiorQueDisponivel),
                            ChequeAcimaDoLimite = _TratarValorColuna(dbSenha.ChequeAcimaDoLimite),
                            DescontoAcimaDoLimite = _TratarValorColuna(dbSenha.DescontoAcimaDoLimite),
                            FormaDePagamento = _TratarValorColuna(dbSenha.FormaDePagamento),
                            CancelamentoECF = _TratarValorColuna(dbSenha.CancelamentoECF),
                            NegociacaoDeCompra = _TratarValorColuna(dbSenha.NegociacaoDeCompra),
                            TipoCredito = _TratarValorColuna(dbSenha.TipoCredito),
                            NotaManualCheckout = _TratarValorColuna(dbSenha.NotaManualCheckout),
                            ManutencaoNotasRetroativas = _TratarValorColuna(dbSenha.ManutencaoNotasRetroativas),
                            ClienteComOrcamentoAberto = _TratarValorColuna(dbSenha.ClienteComOrcamentoAberto),
                            ClienteOutroVendedor = _TratarValorColuna(dbSenha.ClienteOutroVendedor),
                            TaxaDeRevenda = _TratarValorColuna(dbSenha.TaxaDeRevenda),
                            ConsultaMarkupOrcamento = _TratarValorColuna(dbSenha.ConsultaMarkupOrcamento),
                            ConsultaIndividualAreaVenda = _TratarValorColuna(dbSenha.ConsultaIndividualAreaVenda),
                            AlterarPreco = _TratarValorColuna(dbSenha.AlterarPreco),
                            RemarcacaoCusto = _TratarValorColuna(dbSenha.RemarcacaoCusto),
                            TrocarItemConjuntoMontagem = _TratarValorColuna(dbSenha.TrocarItemConjuntoMontagem),
                            OrcamentoSemEstoque = _TratarValorColuna(dbSenha.OrcamentoSemEstoque),
                            CancelarOrcamentoInterno = _TratarValorColuna(dbSenha.CancelarOrcamentoInterno),
                            TipoDocumentoCliente = _TratarValorColuna(dbSenha.TipoDocumentoCliente),
                            SalvarOrcamentoOutroVendedor = _TratarValorColuna(dbSenha.SalvarOrcamentoOutroVendedor),
                            OperacoesGeraisECF = _TratarValorColuna(dbSenha.OperacoesGeraisECF),
                            MontagemSemRecebimento = _TratarValorColuna(dbSenha.MontagemSemRecebimento),
                            DocumentoAcimaPrazoMedio = _TratarValorColuna(dbSenha.DocumentoAcimaPrazoMedio),
                            AlterarImpressaoRelatorio = _TratarValorColuna(dbSenha.AlterarImpressaoRelatorio),
                            AlterarPrazoGarantiaProduto = _TratarValorColuna(dbSenha.AlterarPrazoGarantiaProduto),
                            OperacaoDeInventario = _TratarValorColuna(dbSenha.OperacaoDeInventario),
                            EntregaSemPrevisao = _TratarValorColuna(dbSenha.EntregaSemPrevisao),
                            JurosDeRecebimentoEmAtraso = _TratarValorColuna(dbSenha.JurosDeRecebimentoEmAtraso),
                            SolicitacaoManutencaoReserva = _TratarValorColuna(dbSenha.SolicitacaoManutencaoReserva),
                            CancelamentoNF = _TratarValorColuna(dbSenha.CancelamentoNF),
                            DevolucaoClientesContribuintes = _TratarValorColuna(dbSenha.DevolucaoClientesContribuintes),
                            AlteracaoDadosDevolucaoVenda = _TratarValorColuna(dbSenha.AlteracaoDadosDevolucaoVenda),
                            ValorFreteInferior = _TratarValorColuna(dbSenha.ValorFreteInferior),
                            RecebimentoEntrega = _TratarValorColuna(dbSenha.RecebimentoEntrega),
                            ReexportarPedidoCompra = _TratarValorColuna(dbSenha.ReexportarPedidoCompra),
                            SimplesRemessa = _TratarValorColuna(dbSenha.SimplesRemessa),
                            NumeroDeSerieNaoCadastrado = _TratarValorColuna(dbSenha.NumeroDeSerieNaoCadastrado),
                            ConcederCreditoRMA = _TratarValorColuna(dbSenha.ConcederCreditoRMA),
                            AlterarCreditoRMA = _TratarValorColuna(dbSenha.AlterarCreditoRMA),
                            ProdutoSemReserva = _TratarValorColuna(dbSenha.ProdutoSemReserva),
                            AlterarLoteReservado = _TratarValorColuna(dbSenha.AlterarLoteReservado),
                            VendaFuturaComPagamentoDevolucao = _TratarValorColuna(dbSenha.VendaFuturaComPagamentoDevolucao),
                            RetiradaFilialNaoPreferencial = _TratarValorColuna(dbSenha.RetiradaFilialNaoPreferencial),
                            EntradaNotaComDivergencia = _TratarValorColuna(dbSenha.EntradaNotaComDivergencia),
                            OrcamentoComDescontoAcima = _TratarValorColuna(dbSenha.OrcamentoComDescontoAcima),
                            DevolucaoTinta = _TratarValorColuna(dbSenha.DevolucaoTinta),
                            ConsumidorFinal = _TratarValorColuna(dbSenha.ConsumidorFinal),
                            ConferenciaParcialColetor = _TratarValorColuna(dbSenha.ConferenciaParcialColetor),
                            PersonalizarFormulaTinta = _TratarValorColuna(dbSenha.PersonalizarFormulaTinta),
                            OrcamentoSemEnderecoCobranca = _TratarValorColuna(dbSenha.OrcamentoSemEnderecoCobranca),
                            VendaSemLote = _TratarValorColuna(dbSenha.VendaSemLote),
                            AlterarPrecoOferta = _TratarValorColuna(dbSenha.AlterarPrecoOferta),
                            OutroLocalOrcamento = _TratarValorColuna(dbSenha.OutroLocalOrcamento),
                            ClienteAutorizado = _TratarValorColuna(dbSenha.ClienteAutorizado),
                            DescontoContaAReceberVencido = _TratarValorColuna(dbSenha.DescontoContaAReceberVencido),
                            FormaPagtoContaCorrente = _TratarValorColuna(dbSenha.FormaPagtoContaCorrente),
                            RefazerRecebimentoTEF = _TratarValorColuna(dbSenha.RefazerRecebimentoTEF),
                            AlterarFreteOrcamento = _TratarValorColuna(dbSenha.AlterarFreteOrcamento),
                            AlterarValorAcrescimo = _TratarValorColuna(dbSenha.AlterarValorAcrescimo),
                            SimularPesquisaOrcamento = _TratarValorColuna(dbSenha.SimularPesquisaOrcamento),
                            AcessoRentabilidade = _TratarValorColuna(dbSenha.AcessoRentabilidade),
                            LimitetoleranciaCredito = _TratarValorColuna(dbSenha.LimitetoleranciaCredito),
                            AlterarTipoEntregaNoCaixa = _TratarValorColuna(dbSenha.AlterarTipoEntregaNoCaixa),
                            ValorParcelaMinimaMenor = _TratarValorColuna(dbSenha.ValorParcelaMinimaMenor),
                            FaturamentoDiretoCliente = _TratarValorColuna(dbSenha.FaturamentoDiretoCliente),
                            FaturamentoTrasnferencia = _TratarValorColuna(dbSenha.FaturamentoTrasnferencia),
                            ReimprimirMapaDeCarga = _TratarValorColuna(dbSenha.ReimprimirMapaDeCarga),
                            RemontarCarga = _TratarValorColuna(dbSenha.RemontarCarga),
                            OperacaoCaixa = _TratarValorColuna(dbSenha.OperacaoCaixa),
                            AlterarAvaliacaoQualidadeFornecedor = _TratarValorColuna(dbSenha.AlterarAvaliacaoQualidadeFornecedor),
                        };
                }
            ).Memoize();
    }
}
