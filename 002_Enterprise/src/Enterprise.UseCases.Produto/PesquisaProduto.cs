/*
 * Resolves a signed, encrypted product link into full product details. The input's Dados is
 * checked against its signature and decrypted into a payload holding the product code, the filial
 * and an optional sales area. The filial's web-service user and password are then read from
 * parameters and exchanged for a token with SegurancaApi. That token goes into the legacy REST
 * calls for the filial list, product, offers and aggregated suggestions. The logo and similar
 * products come from other use cases, and everything is combined into one PesquisaProdutoOutput,
 * with exceptions at any step becoming an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.RestLegado;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Logotipo;
using Enterprise.UseCases.Logotipo.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto
{
    public class PesquisaProduto
    {
        /// <summary>
        /// Maps a filial code to its Oid, or to 0 when no filial matches (FirstOrDefault on an
        /// int). It is wrapped with MemoizeOneArgument, and both parameter lookups below call it
        /// with the same (code, context) tuple.
        /// </summary>
        private readonly Func<(string codigoFilial, EnterpriseDBContext dbContext), int> _ObterFilialOid =
            new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), int>(input =>
            {
                (string codigoFilial, EnterpriseDBContext dbContext) = input;

                return dbContext.Filiais
                        .Where(p => p.CodigoFilial == codigoFilial)
                        .Select(p => p.Oid)
                        .FirstOrDefault();
            })
            .Memoize();

        public ResultadoOperacao<PesquisaProdutoOutput> Executar(PesquisaProdutoInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input is replaced with an empty one, so the validations report the
                // missing fields instead of dereferencing null.
                input ??= new PesquisaProdutoInput();

                ResultadoValidacao<PesquisaProdutoInput> resultadoInput = _ExecutarValidacoes(input);

                ResultadoOperacao<PesquisaProdutoOutput> resultado = resultadoInput.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext)
                    : new ResultadoOperacao<PesquisaProdutoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoInput.Mensagem }
                            })
                        }
                    };

                return resultado;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PesquisaProdutoOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The checks are declared in this order: Dados present, Assinatura present, signature
        /// valid for Dados, and Dados decoding to a non-null payload. The messages refer to the
        /// fields only as 'D' and 'A'.
        /// </summary>
        public ResultadoValidacao<PesquisaProdutoInput> _ExecutarValidacoes(PesquisaProdutoInput input)
        {
            PipelineValidacoes<PesquisaProdutoInput> validacoes = new(input);
            return validacoes
                .Adicionar(_ => !string.IsNullOrWhiteSpace(input.Dados),
                            _ => $"O campo 'D' é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(input.Assinatura),
                            _ => $"O campo 'A' é obrigatório.")
                .Adicionar(_ => UrlSigner.ValidateSig(input.Dados, input.Assinatura),
                            _ => $"A inválida.")
                .Adicionar(_ => ProdutoLinkPayloadCodec.Decode(input.Dados) is not null,
                            _ => $"Dados Inválidos.")
                .Executar();
        }

        private ResultadoOperacao<PesquisaProdutoOutput> _ContinuarAposValidacoes(PesquisaProdutoInput input, EnterpriseDBContext dbContext)
        {
            // The payload is not passed on from the validation step, so Dados is decoded a second
            // time here.
            ProdutoLinkPayload payload = ProdutoLinkPayloadCodec.Decode(input.Dados);

            // The user and password for the legacy web service are parameters scoped to the
            // filial, looked up by the Oid that _ObterFilialOid returns.
            ResultadoOperacao<ObterParametroOutput> resultUsuario = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = "WEBSERVICE_USUARIO_PARA_ACESSO",
                OidItem = _ObterFilialOid((payload.Filial, dbContext))
            }, dbContext, true);

            ResultadoOperacao<ObterParametroOutput> resultSenha = new ObterParametros().Executar(new ObterParametroInput()
            {
                NomeInterno = "WEBSERVICE_SENHA_DO_USUARIO_PARA_ACESSO",
                OidItem = _ObterFilialOid((payload.Filial, dbContext))
            }, dbContext, true);

            SegurancaApi segurancaApi = new();
            var authorize = segurancaApi.Autenticar(new SegurancaApi.AutenticarInput
            {
                Usuario = resultUsuario.Resultado.Valor,
                Senha = resultSenha.Resultado.Valor
            });

            // This token is escaped and appended to every legacy REST URL below.
            string token = authorize.Resultado.Token;
            Uri uriFilial = new($"{RestLegadoUrl.Host()}/api/empresa/filial/listar?token={Uri.EscapeDataString(token)}");

            // Loads the filial list from the legacy API. The entry matching payload.Filial is
            // picked later, when the output is built.
            Filial[] filiais = new Enterprise.REST.Comum.JsonHttpClient().Get<Filial[]>(uriFilial).Data;

            BuscarLogotipoOutput logoFilial = new BuscarLogotipo().Executar(payload.Filial, dbContext).Resultado;

            // areaVenda is added only when the payload has a sales area. The offers call below
            // does the same under the name CodigoAreaVenda.
            var uri = new Uri($"{RestLegadoUrl.Host()}/api/produto/listar?token={Uri.EscapeDataString(token)}" +
                              $"&codigo={payload.CodigoProduto}&codigoFilial={payload.Filial}" +
                              (string.IsNullOrWhiteSpace(payload.AreaVenda) ? "" : $"&areaVenda={payload.AreaVenda}"));
            PagedMessageResponse<Produto> produto = new Enterprise.REST.Comum.JsonHttpClient().Get<PagedMessageResponse<Produto>>(uri).Data;

            var uriOfertas = new Uri($"{RestLegadoUrl.Host()}/api/produto/ofertas?token={Uri.EscapeDataString(token)}&CodigoProduto={payload.CodigoProduto}" +
                                     (string.IsNullOrWhiteSpace(payload.AreaVenda) ? "" : $"&CodigoAreaVenda={payload.AreaVenda}"));
            PagedMessageResponse<Oferta> ofertas = new Enterprise.REST.Comum.JsonHttpClient().Get<PagedMessageResponse<Oferta>>(uriOfertas).Data;

            // Similar products come from a local use case rather than the REST host, and they are
            // mapped to Similar below.
            var buscarSimilar = new BuscarProdutoSimilar().Executar(payload.CodigoProduto, dbContext);
            var similares = buscarSimilar.Resultado;

            var uriProdutoAgrupadoSimilar = new Uri($"{RestLegadoUrl.Host()}/api/SugerirProdutoAgregado?token={Uri.EscapeDataString(token)}&codigoProdutoAnalisado={payload.CodigoProduto}");
            // The suggestions arrive wrapped in Resposta, and only its Data array is copied to the
            // output.
            Resposta<ProdutoAgregado[]> produtoAgregado = new Enterprise.REST.Comum.JsonHttpClient().Get<Resposta<ProdutoAgregado[]>>(uriProdutoAgrupadoSimilar).Data;

            ResultadoOperacao<PesquisaProdutoOutput> resultado = new ResultadoOperacao<PesquisaProdutoOutput>()
            {
                Resultado = new PesquisaProdutoOutput
                {
                    CodigoProduto = payload.CodigoProduto,
                    AreaVenda = payload.AreaVenda,
                    Filial = filiais.FirstOrDefault(f => f.Codigo == payload.Filial),
                    LogoFilial = logoFilial,
                    Produto = produto is not null ? produto.Entities.FirstOrDefault() : null,
                    Oferta = ofertas is not null ? ofertas.Entities.FirstOrDefault() : null,
                    ProdutoAgregado = produtoAgregado.Data,
                    Similares = similares is not null ? similares.Select(s => new Similar(){
                        CodigoProdutoSimilar = s.CodigoProdutoSimilar,
                        Descricao = s.Descricao,
                        PrimeiraUnidade = s.PrimeiraUnidade,
                        Preco = s.Preco
                    }).ToArray()
                    : null
                },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
            return resultado;
        }
    }
}
