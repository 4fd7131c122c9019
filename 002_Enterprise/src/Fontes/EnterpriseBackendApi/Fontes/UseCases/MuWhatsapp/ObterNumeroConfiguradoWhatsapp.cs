/*
 * Returns the phone number configured on the WhatsApp session that ObterSessaoWhatsapp derives
 * from codigo and tipo. Executar resolves the session name, runs _ExecutarValidacoes and calls
 * _ContinuarAposValidacao only when validation passes. That method asks
 * ObterNumeroTelefoneDaSessao for the number. A validation failure becomes an E000A error whose
 * text is built from the validation message, and a caught exception is converted by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ObterNumeroConfiguradoWhatsapp
    {
        public ResultadoOperacao<string> Executar(int oidUsuario, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            try
            {
                // The session name is resolved before validating, so the checks and their messages
                // can refer to it.
                string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);
                var resultadoValidacao = _ExecutarValidacoes(oidUsuario, sessao, codigo, tipo, dbContext);

                var resultado = resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacao(oidUsuario, sessao)
                    : new ResultadoOperacao<string>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };

                return resultado;
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<string>.Obter(excecao);
            }
        }
        public ResultadoValidacao<object> _ExecutarValidacoes(int OidUsuario, string sessao, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            var resultadoMuWhatsappDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
            // Returning early keeps the session listing from being requested while MuWhatsapp is
            // unavailable, so the availability check repeated in the pipeline always passes when
            // reached.
            if (resultadoMuWhatsappDisponivel.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoValidacao<object>
                {
                    DadosValidos = false,
                    Mensagem = resultadoMuWhatsappDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."
                };
            }

            // The listing is fetched once and reused by the session check in the pipeline.
            var resultadoListaSessoes = new ListarSessoes().Executar("galraRoMuWhatsapp");
            var sessoesAtivas = resultadoListaSessoes.Resultado;

            var validacoes = new PipelineValidacoes<object>();
            // Checks a positive user id, availability, that the session exists, that tipo is a
            // known type after upper-casing, and that codigo fits tipo. The session counts as
            // existing when either the MuWhatsapp listing contains it or a token is stored for it;
            // either one is enough.
            var resultadoValidacao =
              validacoes
              .Adicionar(_ => OidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
              .Adicionar(_ => resultadoMuWhatsappDisponivel.Status == StatusOperacao.SUCESSO, _ => resultadoMuWhatsappDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
              .Adicionar(_ => sessoesAtivas.Contains(sessao) || TokenStorageWhatsapp.TokenExists(sessao), _ => $"Sessão [{sessao}] não encontrada.")
              .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
              .Adicionar(_ =>
              {
                  // SESSAOPADRAO requires an empty code, VENDEDOR and FILIAL check the code
                  // against the database, and any other type fails.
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

        public ResultadoOperacao<string> _ContinuarAposValidacao(int oidUsuario, string sessao)
        {
            var resultadoNumero = new ObterNumeroTelefoneDaSessao().Executar(sessao);
            // A successful status with a null number is also treated as failure. The callee's own
            // Erro is passed through when present; otherwise a generic E000C error is built.
            if (resultadoNumero.Status != StatusOperacao.SUCESSO || resultadoNumero.Resultado == null)
            {
                return new ResultadoOperacao<string> { Status = StatusOperacao.ERRO, Resultado = null, Erro = resultadoNumero.Erro ?? new ErroSistema { CodigoErro = "E000C", Mensagem = "Erro ao obter o numero de WhatsApp configurado na sessão." + resultadoNumero.Erro?.Mensagem } };
            }
            string resultado = resultadoNumero.Resultado;

            return new ResultadoOperacao<string> { Status = StatusOperacao.SUCESSO, Resultado = resultado, Erro = null };
        }
    }
}
