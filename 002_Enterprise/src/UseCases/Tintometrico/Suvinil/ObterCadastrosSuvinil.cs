/*
 * Loads the Suvinil registration data for an import. Executar runs the input checks first, and
 * only when they all pass does it hand the input and database context to
 * CadastrosSuvinil.ObterCadastro, returning that result unchanged. A failed check becomes an E000A
 * error carrying the validator's message, and any exception is turned into an operation result
 * instead of escaping.
 */
namespace Enterprise.UseCases.Tintometrico.Suvinil;

using Enterprise.UseCases.Tintometrico.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

public class ObterCadastrosSuvinil
{
   public ResultadoOperacao<ListaCadastroOutput> Executar(DadosConexaoPostgreInput dados, DB.EnterpriseDBContext dbContext)
   {
      try
      {
         var validacoes = _ExecutarValidacoes(dados, dbContext);
         if (validacoes.DadosValidos)
         {
            return _ContinuarAposValidacoes(dados, dbContext);
         }
         else
         {
            // The validator's message is handed to the E000A message lookup under the %mensagem
            // key.
            var dadosErro = new Dictionary<string, string>
            {
               { "%mensagem", validacoes.Mensagem },
            };
            return new ResultadoOperacao<ListaCadastroOutput>()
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
         return ObterResultadoOperacaoParaExcecao<ListaCadastroOutput>.Obter(ex);
      }
   }

   public ResultadoValidacao<string> _ExecutarValidacoes(DadosConexaoPostgreInput dados, DB.EnterpriseDBContext dbContext)
   {
      var validador = new PipelineValidacoes<string>();

      // The product list is required only when OpcaoImportacao equals FORMULAS exactly; the
      // comparison is case-sensitive, so "formulas" skips this check.
      if (dados.OpcaoImportacao == "FORMULAS")
      {
         validador.Adicionar(_ => dados.ListaProdutosFinais.Length > 0, "Produtos finais devem ser informados");
      }
      // Only values above 7 pass: 8 passes, while 7 or 0 fails.
      validador.Adicionar(_ => dados.SistemaTintometrico > 7, "Oid Sistema Tintométrico deve ser informado.");

      var cadastroSuvinil = new CadastrosSuvinil();
      // The table check runs here, before the validator executes, so the database is queried even
      // when the other checks are going to fail.
      var podeImportar = cadastroSuvinil.ValidarTabelasPreenchidas(dbContext);
      validador.Adicionar(_ => podeImportar, "Deve ser feito o download dos arquivos de importação da Suvinil antes da importação dos cadastros e fórmulas.");

      var resultado = validador.Executar();
      return resultado;
   }

   public ResultadoOperacao<ListaCadastroOutput> _ContinuarAposValidacoes(DadosConexaoPostgreInput dados, DB.EnterpriseDBContext dbContext)
   {
      var cadastroSuvinil = new CadastrosSuvinil();
      var resultado = cadastroSuvinil.ObterCadastro(dados, dbContext);
      return resultado;
   }
}
