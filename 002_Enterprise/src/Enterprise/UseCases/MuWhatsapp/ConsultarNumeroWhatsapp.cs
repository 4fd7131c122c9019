/*
 * Normalizes a phone number to digits and validates the user, the number, the session type and the
 * stored session token. It then asks the MuWhatsapp API whether the number exists and can receive
 * messages. The nullable flags in the API reply are flattened to booleans in
 * ConsultarNumeroWhatsappOutput.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.MuWhatsapp
{
    /// <summary>
    /// Consulta na API MuWhatsapp, pela sessão do tipo/código informados, se um telefone tem WhatsApp
    /// e pode receber mensagens (GET api/Whatsapp/{telefone}/consultar).
    /// </summary>
    public class ConsultarNumeroWhatsapp
    {
        public ResultadoOperacao<ConsultarNumeroWhatsappOutput> Executar(int oidUsuario, string telefone, string codigo, string tipo, EnterpriseDBContext dbContext)
        {
            try
            {
                string sessao = new ObterSessaoWhatsapp().Executar(codigo, tipo);
                // Every non-digit is stripped, so "(11) 1234-5678" becomes "1112345678"; a null
                // phone becomes empty and fails the next check.
                string numero = Regex.Replace(telefone ?? string.Empty, @"\D", "");

                // The token check means the session must have been configured beforehand;
                // otherwise the API is never called.
                var resultadoValidacao = new PipelineValidacoes<object>()
                    .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                    .Adicionar(_ => !string.IsNullOrWhiteSpace(numero), _ => "O telefone não pode ser vazio.")
                    .Adicionar(_ => ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()), _ => $"Tipo inválido. Tipos válidos: [{string.Join(", ", ConstantesMuWhatsapp.Tipos.Listar())}]")
                    .Adicionar(_ => TokenStorageWhatsapp.TokenExists(sessao), _ => $"Token não encontrado. A sessão [{sessao}] não esta ativa na Api Enterprise.")
                    .Executar();

                // The pipeline message is inserted into the E000A template through its %mensagem
                // placeholder.
                if (!resultadoValidacao.DadosValidos)
                    return new ResultadoOperacao<ConsultarNumeroWhatsappOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };

                var resposta = new ConsultarNumeroTelefone().Execute(sessao, numero);
                // A success without a result is treated as failure too, passing along whatever
                // Erro the reply carries.
                if (resposta.Status != StatusOperacao.SUCESSO || resposta.Resultado == null)
                    return ResultadoOperacao<ConsultarNumeroWhatsappOutput>.Falha(resposta.Erro);

                // The digits-only number is echoed back, not the phone as received. Missing flags
                // in the reply read as false, so an unanswered numberExists reports the number as
                // absent.
                return ResultadoOperacao<ConsultarNumeroWhatsappOutput>.Sucesso(new ConsultarNumeroWhatsappOutput
                {
                    telefone = numero,
                    existe = resposta.Resultado.numberExists ?? false,
                    podeReceberMensagem = resposta.Resultado.canReceiveMessage ?? false,
                    contaComercial = resposta.Resultado.isBusiness ?? false,
                    status = resposta.Resultado.status
                });
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ConsultarNumeroWhatsappOutput>.Obter(excecao);
            }
        }
    }

    public class ConsultarNumeroWhatsappOutput
    {
        public string telefone { get; set; }
        public bool existe { get; set; }
        public bool podeReceberMensagem { get; set; }
        public bool contaComercial { get; set; }
        public string status { get; set; }
    }
}
