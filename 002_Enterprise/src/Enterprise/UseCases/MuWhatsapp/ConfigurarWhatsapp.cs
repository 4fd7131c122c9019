/*
 * Validates a WhatsApp session setup request and, when it is valid, makes sure the session has a
 * usable token in TokenStorageWhatsapp before starting it on the MuWhatsapp API. Validation
 * failures become an E000A error carrying the pipeline message. Any exception is turned into a
 * result by ObterResultadoOperacaoParaExcecao. A history event is recorded only after the session
 * starts.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp
{
    /// <summary>
    /// Configura a sessão WhatsApp do tipo/código informados (POST api/Whatsapp/Configurar):
    /// gera e guarda o token da sessão na API MuWhatsapp (quando ainda não há, ou quando está com erro)
    /// e inicia a sessão aguardando o QR Code.
    /// </summary>
    public class ConfigurarWhatsapp
    {
        public ResultadoOperacao<InicioSessaoOutput> Executar(int oidUsuario, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            try
            {
                // The session name is derived before validation runs, from the code and type
                // exactly as received.
                string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);
                var resultadoValidacao = _ExecutarValidacoes(oidUsuario, codigo, tipo, dbContext);

                if (!resultadoValidacao.DadosValidos)
                    return new ResultadoOperacao<InicioSessaoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };

                return _ContinuarAposValidacao(oidUsuario, sessao, tipo);
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<InicioSessaoOutput>.Obter(excecao);
            }
        }

        public ResultadoValidacao<object> _ExecutarValidacoes(int oidUsuario, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            // Runs eagerly, before the pipeline is built, so API availability is checked even when
            // the user oid is invalid.
            var resultadoMuWhatsappDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();

            return new PipelineValidacoes<object>()
                .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => resultadoMuWhatsappDisponivel.Status == StatusOperacao.SUCESSO, _ => resultadoMuWhatsappDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
                .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
                .Adicionar(_ =>
                {
                    switch (tipo?.ToUpper())
                    {
                        case ConstantesMuWhatsapp.Tipos.SESSAOPADRAO:
                            // The default session accepts only an empty code; supplying any code
                            // with this type fails validation.
                            return string.IsNullOrEmpty(codigo);
                        case ConstantesMuWhatsapp.Tipos.VENDEDOR:
                            return new ValidarCodigoVendedor().Executar(codigo, dbContext);
                        case ConstantesMuWhatsapp.Tipos.FILIAL:
                            return new ValidarCodigoFilial().Executar(codigo, dbContext);
                        default:
                            // Any other type fails here too. The message below title-cases the
                            // type, which leaves an all-uppercase value such as VENDEDOR
                            // unchanged.
                            return false;
                    }
                }, _ => $"{System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tipo ?? string.Empty)} não encontrado ou código [{codigo}] inválido.")
                .Executar();
        }

        public ResultadoOperacao<InicioSessaoOutput> _ContinuarAposValidacao(int oidUsuario, string sessao, string tipo)
        {
            // Token com erro (TknErro) é descartado e gerado de novo, como em ApagarSessaoWhatsapp.
            if (TokenStorageWhatsapp.TokenComErro(sessao))
            {
                // Deleting makes TokenExists false, so the next block generates a fresh token for
                // this session.
                TokenStorageWhatsapp.DeleteToken(sessao);
            }

            if (!TokenStorageWhatsapp.TokenExists(sessao))
            {
                var token = new GerarToken()._(sessao, "galraRoMuWhatsapp");
                if (token.Status != StatusOperacao.SUCESSO)
                {
                    // On a token failure nothing is stored and the session is not started.
                    return ResultadoOperacao<InicioSessaoOutput>.Falha(token.Erro);
                }
                // Saved before the session starts, so if IniciarSessao fails the token stays, and
                // a later call reuses it unless it is marked with an error.
                TokenStorageWhatsapp.SaveToken(token.Resultado, sessao);
            }

            var inicio = new IniciarSessao().Executar(sessao);
            if (inicio.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<InicioSessaoOutput>.Falha(inicio.Erro);
            }

            // Invariant uppercase is used here, whereas validation compared the type using
            // culture-sensitive ToUpper.
            new HistoricoEventoSessaoWhatsapp().Salvar(sessao, tipo?.ToUpperInvariant(), "CONFIGURADA", "SOLICITACAO", oidUsuario);
            return ResultadoOperacao<InicioSessaoOutput>.Sucesso(inicio.Resultado);
        }
    }
}
