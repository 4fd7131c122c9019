/*
 * Deletes a WhatsApp session. The session name is built from a type and a code, and several checks
 * run first: the user id, the availability of the service, the type, the code against the
 * database, and whether the session exists. The session is then logged out and closed, the close
 * is retried if needed, its data is cleared on the API and its stored token is removed.
 * ExcluirInterno skips the user and code checks and only requires a token file, either valid or
 * marked as an error. Both entry points turn exceptions into a failure result.
 */
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.OpenApi.Writers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ApagarSessaoWhatsapp
    {
        Log log = new Log("apagarSessaoWhatsapp");
        public ResultadoOperacao<bool> Executar(int oidUsuario, string codigo, string tipo, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                // An unsupported type/code pair yields a name starting with "ERRO", which then
                // fails the session-existence rule.
                string sessao = new ObterSessaoWhatsapp().
                    _(codigo, tipo);

                var resultadoValidacao = _ExecutarValidacoes(oidUsuario, sessao, codigo, tipo, dbContext);

                // When validation fails, its message fills the %mensagem placeholder of the E000A
                // error template.
                ResultadoOperacao<bool> resultadoSucesso = resultadoValidacao.DadosValidos
                                                        ? _ContinuarAposValidacao(oidUsuario, sessao)
                                                        : new ResultadoOperacao<bool>
                                                        {
                                                            Resultado = false,
                                                            Status = StatusOperacao.ERRO,
                                                            Erro = new ErroSistema
                                                            {
                                                                CodigoErro = "E000A",
                                                                Mensagem = new UseCases.Erros.
                                                                    ObterMensagemErro().
                                                                    Executar("E000A", new Dictionary<string, string>
                                                                {
                                                                    { "%mensagem", resultadoValidacao.Mensagem }
                                                                })
                                                            }
                                                        };
                return resultadoSucesso;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
        public ResultadoOperacao<bool> ExcluirInterno(string sessao)
        {
            try
            {
                // Unlike _ExecutarValidacoes, a session that only appears in the API's session
                // list is not accepted here. The caller's user id is passed on as 0.
                if (string.IsNullOrWhiteSpace(sessao) ||
                    (!TokenStorageWhatsapp.TokenExists(sessao) && !TokenStorageWhatsapp.TokenComErro(sessao)))
                {
                    return ResultadoOperacao<bool>.ErroValidacao(
                        "Token nao encontrado para a sessao [" + sessao + "].");
                }

                return _ContinuarAposValidacao(0, sessao);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
        /// <summary>
        /// If the service is unavailable, this returns before any session listing or token lookup
        /// takes place.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(int oidUsuario, string sessao, string codigo, string tipo, DB.EnterpriseDBContext dbContext)
        {
            //Validar disponibilidade do serviço
            ResultadoOperacao<bool> muWhatsappEstaDisponivel = new ValidarDisponibilidadeMuWhatsapp().Executar();
            if(muWhatsappEstaDisponivel.Status != StatusOperacao.SUCESSO)
            {
                return new ResultadoValidacao<string>
                {
                    DadosValidos = false,
                    Mensagem = muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível."
                };
            }
            // Validar se a sessão existe
            List<string> sessoesAtivas = new UseCases.MuWhatsapp.EndPoints.ListarSessoes()._("galraRoMuWhatsapp").Resultado;

            // Ou verificar por token
            string token = TokenStorageWhatsapp.LoadToken(sessao);
            // The pipeline carries no data; each rule closes over the parameters. SESSAOPADRAO
            // needs an empty code, VENDEDOR needs a five-character code found in Vendedores, and
            // FILIAL needs a two-character code found in Filiais. A session exists if it is listed
            // by the API, has a token or has a token marked as an error.
            var resultadoValidacao = new PipelineValidacoes<string>(null)
            .Adicionar(dados => oidUsuario > 0, (dados) => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(dados => muWhatsappEstaDisponivel.Status == StatusOperacao.SUCESSO, (dados) => muWhatsappEstaDisponivel.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.")
            .Adicionar(dados => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), (dados) => "Tipo inválido. Tipos válidos: [" + string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar()) + "]")
            .Adicionar(a => ((tipo?.ToUpper() == "SESSAOPADRAO" && string.IsNullOrEmpty(codigo)) ||
                            (tipo?.ToUpper() == "VENDEDOR" && new ValidarCodigoVendedor()._(codigo, dbContext)) ||
                            (tipo?.ToUpper() == "FILIAL" && new ValidarCodigoFilial()._(codigo, dbContext))), (dados) => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tipo) + " não encontrado ou código [" + codigo + "] inválido.")
            .Adicionar(dados => sessoesAtivas.Contains(sessao) || TokenStorageWhatsapp.TokenExists(sessao) || TokenStorageWhatsapp.TokenComErro(sessao), (dados) => "Sessão [" + sessao + "] não encontrada.")
            .Executar();

            return resultadoValidacao;

        }
        public ResultadoOperacao<bool> _ContinuarAposValidacao(int oidUsuario, string sessao)
        {


            //Caso a sessão estiver com erro(TknErro) Ele irá excluir o Arquivo de Token e depois irá gerar um novo token
            if (TokenStorageWhatsapp.TokenComErro(sessao))
            {
                // The old token file is deleted before a new token is generated and saved under
                // the same session name.
                TokenStorageWhatsapp.DeleteToken(sessao);
                string Token = new Enterprise.UseCases.MuWhatsapp.EndPoints.GerarToken()._(sessao, "galraRoMuWhatsapp").Resultado;
                TokenStorageWhatsapp.SaveToken(Token, sessao);
            }

            //Fazendo logout da Sessão
            var resultadoLogout = new Enterprise.UseCases.MuWhatsapp.EndPoints.SairSessao()._(sessao);
            // The logout result is only printed; a failed logout does not stop the deletion.
            Console.WriteLine($"Logout da sessão: {sessao} - Resultado: {resultadoLogout.Resultado}");
            var resultadoFecharSessao = new FecharSessao()._(sessao);
            Console.WriteLine($"Fechando sessão: {sessao} - Resultado: {resultadoFecharSessao.Resultado}");

            //Verificar se a sessão fechou. Caso não, ele irá tentar novamente até 4 vezes. Caso não consiga, ele irá retornar o erro.
            //Caso seja erro por que a sessão já está fechada, ele irá continuar.
            if (new ListarSessoes()._("galraRoMuWhatsapp").Resultado.Contains(sessao))
            {
                // The retries and the data clearing run only while the API still lists the session
                // after the first close. Otherwise control goes straight to deleting the token.
                int tentativa = 0;
                // There are at most four further close calls, each followed by a one-second pause,
                // so the close is tried up to five times in all. The loop ends early on the first
                // success.
                while (tentativa < 4 && (resultadoFecharSessao == null || resultadoFecharSessao.Status != StatusOperacao.SUCESSO))
                {
                    Console.WriteLine($"Fechando sessão: {sessao} - Resultado: {resultadoFecharSessao.Resultado}");
                    resultadoFecharSessao = new FecharSessao()._(sessao);
                    System.Threading.Thread.Sleep(1000);
                    tentativa++;
                }
                // A close that still fails is tolerated only when its message starts with "Error
                // closing session". Any other failure returns the close's error, and the token is
                // kept.
                if (resultadoFecharSessao.Status != StatusOperacao.SUCESSO)
                {
                    if (resultadoFecharSessao.Resultado?.status != true)
                    {
                        Console.WriteLine($"Fechando sessão: {sessao} - Resultado: {resultadoFecharSessao.Resultado}");
                    }                   
                    if (resultadoFecharSessao.Resultado?.message?.StartsWith("Error closing session") != true)
                    {
                        return new ResultadoOperacao<bool>() { Status = StatusOperacao.ERRO, Resultado = false, Erro = resultadoFecharSessao.Erro };
                    }

                }
                //Após fazer o Logout e fechar a Sessão, ele irá limpar os dados da sessão dentro da API MuWhatsapp
                var resultadoLimparDadosSessao = new Enterprise.UseCases.MuWhatsapp.EndPoints.LimparDadosSessao()._(sessao, "galraRoMuWhatsapp");

                // A failure while clearing the data returns before the token is deleted, so the
                // token file remains and ExcluirInterno can still find it.
                if (resultadoLimparDadosSessao?.Status == StatusOperacao.ERRO)
                {
                    return new ResultadoOperacao<bool>() { Status = StatusOperacao.ERRO, Resultado = false, Erro = resultadoLimparDadosSessao.Erro };
                }
            }

            // This point is reached either when the session was no longer listed, or when it was
            // closed and its data cleared.
            TokenStorageWhatsapp.DeleteToken(sessao);

            return new ResultadoOperacao<bool>() { Status = StatusOperacao.SUCESSO, Resultado = true, Erro = null };

        }
    }
}
