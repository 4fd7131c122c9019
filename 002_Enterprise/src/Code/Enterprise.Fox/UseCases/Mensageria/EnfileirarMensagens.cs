/*
 * Deserializes a JSON array of message items and passes it, with the acting user, an open database
 * context and a new transaction context, to the core queuing use case. It copies the status, error
 * and result into the Fox result, and any exception, a JSON parse failure included, becomes an
 * exception result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Seguranca;
using Enterprise.Web;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Mensageria
{
    public class EnfileirarMensagens
    {
        public ResultadoOperacaoFox Executar(int oidUsuario, string inputJson)
        {
            try{
                var input = JsonConvert.DeserializeObject<List<EnfileirarMensagemItemInput>>(inputJson);

                using (var db = new ObterDBContext().Obter())
                {
                    var executor = new Enterprise.UseCases.Mensageria.EnfileirarMensagens();
                    var usuarioLogado = new ControleDadosFox().ObterUsuarioLogado();

                    // A missing session user, or one with another id, is replaced by a user built
                    // from the database for oidUsuario.
                    if (usuarioLogado?.OidUsuario != oidUsuario)
                        usuarioLogado = new GerarUsuarioLogado().Executar(oidUsuario, db);

                    var resultado = executor.Executar(input, usuarioLogado, db, new TransactionContext());

                    return new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro,
                        Resultado = resultado.Resultado,
                    };
                }
            }
            catch (Exception ex){
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }
    }
}
