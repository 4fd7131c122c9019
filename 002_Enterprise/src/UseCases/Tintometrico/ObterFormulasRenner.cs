/*
 * Validates connection settings and the product list for a formula import, then delegates the read
 * to an IFormulasRenner implementation. Executar calls _ContinuarAposValidacoes only when every
 * check passes. Otherwise it returns an ERRO result with code E000A carrying the validation
 * message. Exceptions from validation or from the read are converted into a result by Utils.
 */
using Enterprise.UseCases.Tintometrico.Contratos;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Tintometrico.Renner
{
    public class ObterFormulasRenner
    {
        public ResultadoOperacao<ListaFormulaOutput> Executar(DadosConexaoPostgreInput dados, IFormulasRenner<DadosConexaoPostgreInput, ListaFormulaOutput> formula)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(dados);
                // A failed check yields a null Resultado, and its message fills the %mensagem
                // placeholder of the E000A text.
                return resultadoValidacao.DadosValidos
                    ? _ContinuarAposValidacoes(dados, formula)
                        : new ResultadoOperacao<ListaFormulaOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                            }
                        };
            }
            catch (Exception e)
            {
                // Because the formula reader does not catch anything itself, this is where
                // connection and query failures become a result object.
                return Utils.ObterResultadoOperacaoParaExcecao<ListaFormulaOutput>.Obter(e);
            }
        }
        /// <summary>
        /// Unlike the catalog use case, the product list is always required here, since the formula
        /// query filters only by those codes.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(DadosConexaoPostgreInput dados)
        {
            var pipe = new PipelineValidacoes<string>();

            pipe.Adicionar(_ => dados.Servidor.Length > 0, "Host para conexão deve ser informado");

            pipe.Adicionar(_ => dados.Porta.Length > 0, "Porta para conexão deve ser informada");

            pipe.Adicionar(_ => dados.NomeBancoDados.Length > 0, "Nome do banco de dados para conexão deve ser informado");

            pipe.Adicionar(_ => dados.NomeUsuario.Length > 0, "Usuário para conexão deve ser informado");

            pipe.Adicionar(_ => dados.SenhaUsuario.Length > 0, "Senha do usuário para conexão deve ser informada");


            // An empty list fails here, while a list holding only commas or quotes passes and is
            // later parsed into empty codes.
            pipe.Adicionar(_ => dados.ListaProdutosFinais.Length > 0, "Produtos finais devem ser informados");

            //SistemaTintometricoOid
            pipe.Adicionar(_ => dados.SistemaTintometrico > 7, "Oid Sistema Tintométrico deve ser informado.");

            // SistemaTintometrico must be greater than 7; 7 and below fail with the Oid message.
            return pipe.Executar();
        }
        public ResultadoOperacao<ListaFormulaOutput> _ContinuarAposValidacoes(DadosConexaoPostgreInput dados, IFormulasRenner<DadosConexaoPostgreInput, ListaFormulaOutput> formula)
        {
            // The caller supplies the formula reader, so validation is shared by any
            // IFormulasRenner.
            return formula.ObterFormulas(dados);
        }
    }
}
