/*
 * Lists the fixed-asset items registered under an order number that also has an inbound invoice,
 * returning each item's asset code and description with trailing spaces trimmed. Executar
 * validates the input first and then queries through the supplied database context, wrapping the
 * outcome in a ResultadoOperacao. Validation failures become error E000A with the pipeline's
 * message inserted. Exceptions are turned into failure results instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo
{
    public class ObterPatrimoniosCadastradosNotaFiscal : IObterPatrimoniosCadastradosNotaFiscal
    {
        /// <summary>
        /// Executar
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation runs before any database access, so a null input or a non-positive
                // order number never reaches the query.
                if (!_ExecutarValidacoes(input, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception e)
            {
                // Exceptions from validation or from the query are converted into a failure result
                // by ObterResultadoOperacaoParaExcecao, so callers only ever receive a
                // ResultadoOperacao.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        /// <summary>
        /// Executar validações
        /// </summary>
        /// <param name="input"></param>
        /// <param name="erroSistema"></param>
        /// <returns></returns>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            // The input must be non-null and NumeroOrdem must be positive; for example,
            // NumeroOrdem 0 or -5 fails with the order-number message.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NumeroOrdem > 0, "Número de ordem inválido.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is passed as the %mensagem parameter when building the
                // E000A message text.
                var parmsEvent = new Dictionary<string, string>
                {
                    {"%mensagem", resultadoValidacao.Mensagem!}
                };
                
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", parmsEvent)
                };
                
                return false;
            }

            // The out parameter has to be assigned on every path, and null here marks success.
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Continuar após validações
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var cadastrosAtivoFixo = dbContext.CadastroItensAtivoFixo;
            var notasEntradas = dbContext.NotasFiscaisEntradas;

            // This is an inner join on NumeroOrdem, so an item appears only if some inbound
            // invoice has the same order number, and once per matching invoice. Two such invoices
            // yield every item twice.
            var inner = cadastrosAtivoFixo.Join(notasEntradas, a => a.NumeroOrdem, b => b.NumeroOrdem,
                (a, b) => new { CadastroItemAtivoFixo = a, NotaFiscalEntrada = b });

            // ToList runs the query immediately. TrimEnd strips trailing padding, for example
            // turning "PAT01   " into "PAT01".
            var resultado = inner
                .Where(p => p.CadastroItemAtivoFixo.NumeroOrdem == input.NumeroOrdem)
                .Select(p => new OutputItem
                {
                    CodigoPatrimonio = p.CadastroItemAtivoFixo.CodigoPatrimonio.TrimEnd(),
                    Descricao = p.CadastroItemAtivoFixo.Descricao.TrimEnd()
                }).ToList();

            // When nothing matches, Patrimonios is an empty list rather than null.
            return new Output
            {
                Patrimonios = resultado
            };
        }

        /// Input
        public record Input
        {
            /// <summary>
            /// NumeroOrdem
            /// </summary>
            public int NumeroOrdem { get; set; }
        }

        /// Output
        public record Output
        {
            /// <summary>
            /// Patrimonios
            /// </summary>
            public List<OutputItem>? Patrimonios { get; set; }
        }

        /// OutputItem
        public record OutputItem
        {
            /// <summary>
            /// CodigoPatrimonio
            /// </summary>
            public string? CodigoPatrimonio { get; set; }
            
            /// <summary>
            /// Descricao
            /// </summary>
            public string? Descricao { get; set; }
        }
    }
}
