/*
 * Loads Suvinil formulas. Executar checks the input and, when every check passes, returns what
 * FormulasSuvinil.ObterFormulas gives for the same input and database context. Failed checks
 * become an E000A error carrying the validator's message, and exceptions are turned into an
 * operation result.
 */
namespace Enterprise.UseCases.Tintometrico.Suvinil;

using Enterprise.UseCases.Tintometrico.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

public class ObterFormulasSuvinil
{
   public ResultadoOperacao<ListaFormulaOutput> Executar(DadosConexaoPostgreInput dados, DB.EnterpriseDBContext dbContext)
   {
      try
      {
         // Validation here uses only the input; the database context is needed only once the
         // checks pass.
         var validacoes = _ExecutarValidacoes(dados);
         if (validacoes.DadosValidos)
         {
            return _ContinuarAposValidacoes(dados, dbContext);
         }
         else
         {
            var dadosErro = new Dictionary<string, string>
            {
               { "%mensagem", validacoes.Mensagem },
            };
            return new ResultadoOperacao<ListaFormulaOutput>()
            {
               Resultado = null,
               Status = StatusOperacao.ERRO,
               Erro = new ErroSistema()
               {
                  CodigoErro = "E000A",
                  Mensagem = new Erros.ObterMensagemErro().Executar("E000A", dadosErro)
               }
            };
         }
      }
      catch (Exception ex)
      {
         return ObterResultadoOperacaoParaExcecao<ListaFormulaOutput>.Obter(ex);
      }
   }

   public ResultadoValidacao<string> _ExecutarValidacoes(DadosConexaoPostgreInput dados)
   {
      var validador = new PipelineValidacoes<string>();

      // Unlike the registration flow, the product list is required on every call and no table
      // check is made.
      validador.Adicionar(_ => dados.ListaProdutosFinais.Length > 0, "Produtos finais devem ser informados");
      validador.Adicionar(_ => dados.SistemaTintometrico > 7, "Oid Sistema Tintométrico deve ser informado.");

      var resultado = validador.Executar();
      return resultado;
   }

   public ResultadoOperacao<ListaFormulaOutput> _ContinuarAposValidacoes(DadosConexaoPostgreInput dados, DB.EnterpriseDBContext dbContext)
   {
      var formulasSuvinil = new FormulasSuvinil();
      var resultado = formulasSuvinil.ObterFormulas(dados, dbContext);
      return resultado;
   }
}
