/*
 * Decides whether an inbound or outbound invoice may be cancelled under online average cost. After
 * validating the input, it checks whether any item of the invoice already had its average cost
 * processed. If none has, it allows cancellation straight away. Otherwise it reads the user's
 * company and two parameters, then compares the invoice date with the retroactive limit date.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    /// <summary>
    /// Verifica se uma nota (entrada "E" ou saída "S") pode ser cancelada sem quebrar o custo médio online:
    /// permite quando nenhum item teve o custo médio processado; senão, só quando a empresa do usuário é a empresa
    /// padrão do custo médio online (e o utiliza) e a data da nota está dentro da janela de operação retroativa
    /// (a mesma data limite de VerificarPermiteExcluirNotaEntradaDataRetroativa).
    /// </summary>
    public class VerificarPermiteCancelarNota : IVerificarPermiteCancelarNota
    {
        /// <summary>
        /// The pipeline accepts a UsuarioOid of 1 or greater than 7. Failures become error E000A,
        /// with the pipeline message put in place of %mensagem. Any exception is turned into a
        /// failed result instead of being thrown.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            try
            {
                var resultadoValidacao = new PipelineValidacoes<Input>(input)
                    .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                    .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"Campo {nameof(p.UsuarioOid)} deve ser maior que {7}.")
                    .Adicionar(p => p.NumeroOrdem > 7, p => $"Campo {nameof(p.NumeroOrdem)} deve ser maior que {7}.")
                    .Adicionar(p => p.TipoNotaFiscal == "E" || p.TipoNotaFiscal == "S", "Campo \"TipoNotaFiscal\" deve ser \"E\" ou \"S\".")
                    .Executar();

                if (!resultadoValidacao.DadosValidos)
                {
                    return ResultadoOperacao<Output>.Falha(new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacao.Mensagem })
                    });
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDadosUsuario));
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        /// <summary>
        /// The steps run in order, and each one can return early. The user and the parameters are
        /// loaded only when some item has processed cost.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            var entrada = input.TipoNotaFiscal == "E";

            // A single item with CustoMedioAtualizado true is enough to need the remaining checks.
            var custoProcessado = entrada
                ? dbContext.ItensNotasFiscaisEntradas.Any(p => p.NumeroOrdem == input.NumeroOrdem && p.CustoMedioAtualizado == true)
                : dbContext.ItensNotasFiscaisSaidas.Any(p => p.NumeroOrdem == input.NumeroOrdem && p.CustoMedioAtualizado == true);

            if (!custoProcessado)
            {
                return new Output { Permite = true };
            }

            var dadosUsuario = obterDadosUsuario.Executar(input.UsuarioOid, dbContext).RBang();

            // The comparison ignores case, so "s" also enables the feature. A null parameter value
            // does not equal "S", so it means the feature is off.
            var utilizaCustoMedio = string.Compare(_ObterValorParametro(Parametros.SistemaVendas.Empresa.UTILIZA_CALCULO_CUSTO_MEDIO_ONLINE, dadosUsuario.OidEmpresa, dbContext), "S", true) == 0;
            // This parameter is read for item 1 rather than for the user's company. If the value
            // does not parse, TryParse leaves 0, so it matches no company unless OidEmpresa is 0.
            int.TryParse(_ObterValorParametro(Parametros.NucleoComum.Geral.EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE, 1, dbContext), out var empresaPadraoCustoMedio);

            if (!utilizaCustoMedio || empresaPadraoCustoMedio != dadosUsuario.OidEmpresa)
            {
                return new Output { Permite = false };
            }

            // Reuses the limit date from the retroactive deletion check, so both operations share
            // one window.
            var dataLimite = new VerificarPermiteExcluirNotaEntradaDataRetroativa()._ObterDataLimite(dadosUsuario.OidEmpresa, dbContext, new ObterDataHoraBD());

            // Inbound invoices are dated by arrival (DataChegada) and outbound ones by issue
            // (DataEmissao). When no invoice has this number, the result is null.
            DateTime? dataNota = entrada
                ? dbContext.NotasFiscaisEntradas.Where(p => p.NumeroOrdem == input.NumeroOrdem).Select(p => p.DataChegada).FirstOrDefault()
                : dbContext.NotasFiscaisSaidas.Where(p => p.NumeroOrdem == input.NumeroOrdem).Select(p => (DateTime?)p.DataEmissao).FirstOrDefault();

            // A null invoice date makes the lifted comparison false, which denies cancellation.
            return new Output { Permite = dataNota >= dataLimite };
        }

        /// <summary>
        /// The result's Valor is null when RBang gives null, and the callers treat that as unset.
        /// </summary>
        private static string _ObterValorParametro(string nomeInterno, int oidItem, EnterpriseDBContext dbContext)
        {
            return new ObterParametros()
                .Executar(new ObterParametroInput { NomeInterno = nomeInterno, OidItem = oidItem }, dbContext, true)
                .RBang()?.Valor;
        }

        public record Input
        {
            public int NumeroOrdem { get; set; }

            public string TipoNotaFiscal { get; set; }

            public int UsuarioOid { get; set; }
        }

        public record Output
        {
            public bool Permite { get; set; }
        }
    }
}
