/*
 * Validates the connection input and only then calls the injected ICadastrosQualyvinil
 * implementation. When validation fails, it returns an ERRO result with code E000A, whose message
 * is built from the validation message. Any exception thrown inside the try, from validation or
 * from the lookup, is turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using System;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Tintometrico.Contratos;


namespace Enterprise.UseCases.Tintometrico.Qualyvinil
{
        public class ObterCadastrosQualyvinil
    {
        public ResultadoOperacao<ListaCadastroOutput> Executar(DadosConexaoPostgreInput dados, ICadastrosQualyvinil<DadosConexaoPostgreInput, ListaCadastroOutput> cadastro)
        {
            try
            {
                var validacao = _ExecutarValidacoes(dados);

                // Only valid input reaches the lookup; otherwise the validation message replaces
                // "%mensagem" in the E000A error text.
                return validacao.DadosValidos ? _ContinuarAposValidacoes(dados, cadastro) : new ResultadoOperacao<ListaCadastroOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",

                        Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string>{
                            {"%mensagem", validacao.Mensagem }
                        })
                    }
                };
            }
            catch (System.Exception e)
            {
                // Exceptions are returned as a result instead of being rethrown, so callers only
                // ever get a ResultadoOperacao back.
                return ObterResultadoOperacaoParaExcecao<ListaCadastroOutput>.Obter(e);
            }
        }


        public ResultadoValidacao<string>
_ExecutarValidacoes(DadosConexaoPostgreInput dados)
        {

            var pipeline =
                new PipelineValidacoes<string>(null);

            // These checks read .Length, so they assume the connection strings are not null; an
            // empty string fails the check with the message given.
            pipeline.Adicionar(_ => dados.Servidor.Length > 0, "Host para conexão deve ser informado");

            pipeline.Adicionar(_ => dados.Porta.Length >0 , "Porta para conexão deve ser informada");

            pipeline.Adicionar(_ => dados.NomeBancoDados.Length >0, "Nome do banco de dados para conexão deve ser informado");

            pipeline.Adicionar(_ => dados.NomeUsuario.Length > 0, "Usuário para conexão deve ser informado");

            pipeline.Adicionar(_ => dados.SenhaUsuario.Length > 0, "Senha do usuário para conexão deve ser informada");

            // The product list is required only when OpcaoImportacao is exactly "FORMULAS".
            if (dados.OpcaoImportacao == "FORMULAS" ) {
                pipeline.Adicionar(_ => dados.ListaProdutosFinais.Length > 0, "Produtos finais devem ser informados");
            }

            // Values of 7 or less are rejected, so only numbers above 7 pass.
            pipeline.Adicionar(_ => dados.SistemaTintometrico > 7, "Oid Sistema Tintométrico deve ser informado.");

            return pipeline.Executar();


        }

            public ResultadoOperacao<ListaCadastroOutput>
_ContinuarAposValidacoes(DadosConexaoPostgreInput dados, ICadastrosQualyvinil<DadosConexaoPostgreInput, ListaCadastroOutput> cadastro)
            {

            // Everything is delegated to the injected implementation, whose result is returned
            // unchanged.
            return cadastro.ObterCadastro(dados);

         }

    }
}
