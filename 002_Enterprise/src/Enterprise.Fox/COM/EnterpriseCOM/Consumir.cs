/*
 * Dispatches a text request to one of three use cases by a method name carried in the input. It
 * passes each use case the parameters it reads from that same input and an open database context,
 * and returns the result serialized as JSON. The entry method creates the context, parses the
 * input with InputConsumirCOM and picks the handler. Each handler builds its use case input and
 * serializes inside that call, before the context is disposed. Any exception raised along the way
 * is turned into a JSON error result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Newtonsoft.Json;
using System.Runtime;

namespace Enterprise.Fox.COM.EnterpriseCOM
{
    public class Consumir
    {
        public string _(string input)
        {
            try
            {
                // Disposed when the try block exits, so each handler must finish using the
                // context, serialization included, before it returns.
                using var dbContext = new ObterDBContext().Obter();

                var inputObject = new InputConsumirCOM(input);

                // Identificar o método a ser executado
                var metodo = inputObject.ExtrairNomeMetodo();

                if (string.IsNullOrEmpty(metodo))
                {
                    throw new ArgumentException("Método não especificado no input.");
                }

                // The cases use nameof, so the accepted method name is the handler's own
                // identifier; renaming a handler changes the string callers must send.
                switch (metodo)
                {
                    case nameof(ListarCaixaBancarias):
                        return ListarCaixaBancarias(inputObject, dbContext);
                    case nameof(ListarTiposDocumentos):
                        return ListarTiposDocumentos(inputObject, dbContext);
                    case nameof(ObterTributacaoCBSIBSPorOperacao):
                        return ObterTributacaoCBSIBSPorOperacao(inputObject, dbContext);

                    default:
                        throw new NotSupportedException($"Método '{metodo}' não suportado.");
                }

            }
            catch (Exception excpt)
            {
                // Handles the missing-name and unsupported-name exceptions as well as failures
                // inside the handlers, and returns them all in the same JSON shape.
                return ObterResultadoOperacaoParaExcecao<string>.Obter(excpt)
                    .Pipe(JsonConvert.SerializeObject);
            }

        }

        private string ListarCaixaBancarias(InputConsumirCOM inputObject, EnterpriseDBContext dbContext)
        {
            var oidUsuario = inputObject.ObterParametro("oidUsuario");
            var tipo = inputObject.ObterParametro("tipo");

            // Autorizados is fixed to true here; only the user and the type come from the input.
            var input = new Enterprise.UseCases.CaixaBancaria.ListarCaixasBancariasInput
            {
                oidUsuario = oidUsuario,
                Tipo = tipo,
                Autorizados = true,
            };

            return new Enterprise.UseCases.CaixaBancaria.ListarCaixasBancarias()
                .Executar(input, dbContext).Pipe(resultado =>
                {
                    return JsonConvert.SerializeObject(resultado);
                });
        }
        private string ListarTiposDocumentos(InputConsumirCOM inputObject, EnterpriseDBContext dbContext)
        {
            // The parameter is cast to int, so a value of another type makes the cast throw, which
            // ends in the JSON error result.
            int oidUsuario = (int)inputObject.ObterParametro("oidUsuario");

            return new Enterprise.UseCases.TipoDocumento.ListarTiposDocumentos()
                .Executar(oidUsuario, dbContext).Pipe(JsonConvert.SerializeObject);
        }
        private string ObterTributacaoCBSIBSPorOperacao(InputConsumirCOM inputObject, EnterpriseDBContext dbContext)
        {
            var input = new Enterprise.UseCases.Tributacao.ObterTributacaoCBSIBSPorOperacaoInput
            {
                TpO = inputObject.ObterParametro("TpO"),
                CodigoProduto = inputObject.ObterParametro("CodigoProduto"),
                CodigoClassificacaoTributaria = inputObject.ObterParametro("CodigoClassificacaoTributaria"),
                SiglaUF = inputObject.ObterParametro("SiglaUF"),
                OidCidade = inputObject.ObterParametro("OidCidade"),
            };

            return new Enterprise.UseCases.Tributacao.ObterTributacaoCBSIBSPorOperacao()
                .Executar(input, dbContext).Pipe(resultado =>
                {
                    return JsonConvert.SerializeObject(resultado);
                });
        }
    }
}
