using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.AtivoFixo;

/// <summary>
/// Caso de uso para validação de exclusão de nota fiscal de entrada.
/// Verifica se existem patrimônios cadastrados relacionados à nota fiscal.
/// Retorna informações sobre os patrimônios relacionados para exibição ao usuário.
/// </summary>
public class ValidarExclusaoNotaFiscalEntrada : IValidarExclusaoNotaFiscalEntrada {

    public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            IObterPatrimoniosCadastradosNotaFiscal obterPatrimoniosCadastradosNotaFiscal
    ) {
        try {
            if (! _ExecutarValidacoes(input, out ErroSistema? erroSistema) ) {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }
            return _ContinuarAposValidacoes(input, dbContext, obterPatrimoniosCadastradosNotaFiscal);
        } catch(Exception erro) {
            // Exceptions from validation, the query or message building come back as a failed
            // result rather than propagating.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(erro);
        }
    }

    // --------------------------------- PRIVATE --------------------------------- //

    /// <summary>
    /// Executa todas as validações e caso tenha erro, termina a execução do caso de uso.
    /// </summary>
    static bool _ExecutarValidacoes(
            Input input,
            out ErroSistema? erroSistema
    ) {
        // NumeroOrdem must be positive, so zero and negative values are rejected. The null rule
        // comes first because the next rule reads p.NumeroOrdem.
        ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p != null,
                mensagem: "Dados de entrada inválidos."
            )
            .Adicionar(
                p => p.NumeroOrdem > 0,
                mensagem: "Número de ordem inválido."
            )
            .Executar();

        // Every validation failure is reported under code E000A, with the failing rule's message
        // substituted for %mensagem.
        if ( ! resultadoValidacao.DadosValidos ) {
            erroSistema = new ErroSistema() {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>() {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    }
                )
            };
            return false;
        }

        // An out parameter must be assigned on every return path.
        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Após executar as validações, realiza os processamentos e retorna a resposta.
    /// Verifica se existem patrimônios cadastrados relacionados à nota fiscal.
    /// </summary>
    static ResultadoOperacao<Output> _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            IObterPatrimoniosCadastradosNotaFiscal obterPatrimoniosCadastradosNotaFiscal
    ) {
        // Consultar patrimônios cadastrados relacionados à nota fiscal
        var inputPatrimonios = new ObterPatrimoniosCadastradosNotaFiscal.Input {
            NumeroOrdem = input.NumeroOrdem
        };

        var resultadoPatrimonios = obterPatrimoniosCadastradosNotaFiscal.Executar(inputPatrimonios, dbContext);
        // A query error is passed through unchanged. Resultado is read only when the status is not
        // ERRO.
        if (resultadoPatrimonios.Status == StatusOperacao.ERRO) {
            return ResultadoOperacao<Output>.Falha(resultadoPatrimonios.Erro!);
        }

        var output = new Output();

        // Verificar se existem patrimônios cadastrados
        var patrimonios = resultadoPatrimonios.Resultado!.Patrimonios;

        // Se existir algum patrimônio cadastrado, não permite excluir
        if (patrimonios.Count > 0) {
            // With assets 10 "Mesa" and 11 "Cadeira", the message has two header lines, a blank
            // line, the list title, "10 - Mesa" and "11 - Cadeira".
            var mensagemPatrimonios = new[] {
                "Esta nota não pode ser excluída.",
                "Existe(m) patrimônio(s) cadastrado(s) relacionado(s) a nota fiscal.",
                "",
                "Patrimônio(s) cadastrado(s):",
                string.Join(Environment.NewLine,
                    patrimonios.Select(p => $"{p.CodigoPatrimonio} - {p.Descricao}")
                )
            };

            output.PermiteExclusao = false;
            output.Mensagem = string.Join(Environment.NewLine, mensagemPatrimonios);
        } else {
            // Mensagem is left null when deletion is allowed.
            output.PermiteExclusao = true;
        }

        return ResultadoOperacao<Output>.Sucesso(output);
    }

    public record Input {
        public int NumeroOrdem { get; set; }
    }

    public record Output {
        public bool PermiteExclusao { get; set; }
        public string? Mensagem { get; set; }
    }
}
