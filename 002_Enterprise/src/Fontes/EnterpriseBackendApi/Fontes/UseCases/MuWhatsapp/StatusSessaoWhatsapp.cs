/*
 * Reports the state of the WhatsApp session derived from codigo and tipo, together with its QR
 * code when one is returned. Unlike the QR code and phone-number cases, validation here does not
 * require the session to exist. It checks only the user, availability, the type and the code, so a
 * missing or inactive session is reported as a state instead of an error. _ContinuarAposValidacao
 * gathers three signals (the status reported by MuWhatsapp, whether the session is listed, whether
 * a token is stored), and MapearStatusSessao turns them into one state.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class StatusSessaoWhatsapp
    {
        public ResultadoOperacao<StatusSessaoWhatsappOutput> Executar(int oidUsuario, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            try
            {
                string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);
                var resultadoValidacao = _ExecutarValidacoes(oidUsuario, sessao, codigo, tipo, dbContext);

                var resultado = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacao(sessao, codigo, tipo, dbContext)
                    : new ResultadoOperacao<StatusSessaoWhatsappOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };

                return resultado;
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<StatusSessaoWhatsappOutput>.Obter(excecao);
            }
        }

        public ResultadoValidacao<object> _ExecutarValidacoes(int OidUsuario, string sessao, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            var resultadoMuWhatsappDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
            // The early return spares the rest of validation when MuWhatsapp is unavailable, so
            // the availability check repeated in the pipeline always passes when reached.
            if (resultadoMuWhatsappDisponivel.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoValidacao<object>
                {
                    DadosValidos = false,
                    Mensagem = resultadoMuWhatsappDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."
                };
            }

                    // Session existence is deliberately absent from these checks, because it is an
                    // input to the reported state.
                    var validacoes = new PipelineValidacoes<object>();
                    var resultadoValidacao =
                      validacoes
                      .Adicionar(_ => OidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                      .Adicionar(_ => resultadoMuWhatsappDisponivel.Status == StatusOperacao.SUCESSO, _ => resultadoMuWhatsappDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
                      .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
                      .Adicionar(_ =>
                      {
                          // SESSAOPADRAO requires an empty code, VENDEDOR and FILIAL look the code
                          // up in the database, and any other type fails.
                          switch (tipo?.ToUpper())
                          {
                              case ConstantesMuWhatsapp.Tipos.SESSAOPADRAO:
                                  return string.IsNullOrEmpty(codigo);
                              case ConstantesMuWhatsapp.Tipos.VENDEDOR:
                                  return new ValidarCodigoVendedor().Executar(codigo, dbContext);
                              case ConstantesMuWhatsapp.Tipos.FILIAL:
                                  return new ValidarCodigoFilial().Executar(codigo, dbContext);
                              default:
                                  return false;
                          }
                      }, _ => $"{System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tipo)} não encontrado ou código [{codigo}] inválido.")
                      .Executar();

            return resultadoValidacao;
        }

        public ResultadoOperacao<StatusSessaoWhatsappOutput> _ContinuarAposValidacao(string sessao, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            var resultadoLista = new ListarSessoes().Executar("galraRoMuWhatsapp");
            // A null listing is treated as empty, so the session then counts as not listed instead
            // of throwing.
            var sessoesAtivas = resultadoLista.Resultado ?? new List<string>();

            var tokenExiste = TokenStorageWhatsapp.TokenExists(sessao);

            // The null-conditional reads below let a missing result or status reach the mapper as
            // null.
            var resultadoStatus = new ObterStatusDaSessao()._(sessao);

            // The mapper receives the raw status, listing membership and token presence, so a
            // session with a token but absent from the listing can still map to its own state.
            var estado = new MapearStatusSessao().Executar(resultadoStatus?.Resultado?.status, sessoesAtivas.Contains(sessao), tokenExiste);

            // Once validation passes, the result is always SUCESSO; a missing QR code is returned
            // as an empty string, not null.
            return new ResultadoOperacao<StatusSessaoWhatsappOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new StatusSessaoWhatsappOutput
                {
                    StatusSessao = estado,
                    QRCodeBase64 = resultadoStatus?.Resultado?.qrcode ?? string.Empty
                },
                Erro = null
            };
        }
    }
}
