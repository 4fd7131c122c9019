/*
 * Lists a client's usable discount coupons from the client's CPF/CNPJ document number. Executar
 * validates the document and requires exactly one matching person record; only then does
 * _ContinuarAposValidacao load coupons and map them to output objects. _ObterCupons narrows
 * coupons by date, active flag, the client's ClienteMais value and optional branch and
 * product-reference filters. It then drops any coupon whose recorded uses have reached
 * MaximoUtilizacao. The person lookup and person-type lookup are held as MemoizeOneArgument
 * functions on the instance, called with the same arguments from validation and from loading.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.CupomDesconto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CupomDesconto
{
    using Pessoa = Enterprise.Models.Pessoa;
    public class ListarCuponsDescontoPorCpfCnpj
    {
        /// <summary>
        /// Returns an ERRO result with code E000A when validation fails, with the pipeline's
        /// message substituted for %mensagem, and a SUCESSO result with the coupon list otherwise.
        /// </summary>
        public ResultadoOperacao<ListarCuponsDescontoPorCpfCnpjOutput> Executar(string cpfCnpj,
            ListarCuponsDescontoPorCpfCnpjInput dados, EnterpriseDBContext dbContext)
        {
            try {
                // Validar input
                ResultadoValidacao<ListarCuponsDescontoPorCpfCnpjInput> resultadoValidacao = _ExecutarValidacoes(cpfCnpj, dados, dbContext);
                
                // Executar caso de uso
                return resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacao(cpfCnpj, dados, dbContext) :
                    new ResultadoOperacao<ListarCuponsDescontoPorCpfCnpjOutput>() {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                            {
                                {"%mensagem", resultadoValidacao.Mensagem }
                            }),
                        }
                    };
            }
            catch (System.Exception e) {
                // Any exception from validation, queries or mapping is turned into an operation
                // result here instead of reaching the caller.
                return ObterResultadoOperacaoParaExcecao<ListarCuponsDescontoPorCpfCnpjOutput>.Obter(e);
            }
        }
        
        
        public ResultadoValidacao<ListarCuponsDescontoPorCpfCnpjInput> _ExecutarValidacoes(string cpfCnpj, ListarCuponsDescontoPorCpfCnpjInput dados,
            EnterpriseDBContext dbContext)
        {
            // Checks run in order: the document is present, carries no '.', '-' or '/' mask
            // characters, has a determinable person type, and passes the CNPJ or CPF check for
            // that type. The last check requires exactly one person whose trimmed Identificador
            // equals the formatted document. Its message separates zero matches from more than
            // one.
            var resultado = new PipelineValidacoes<ListarCuponsDescontoPorCpfCnpjInput>(dados)
                .Adicionar(_ => !string.IsNullOrWhiteSpace(cpfCnpj), _ => "É obrigatório informar o CPF/CNPJ.")
                .Adicionar(_ => !cpfCnpj.Contains(".") && !cpfCnpj.Contains("-") && !cpfCnpj.Contains("/"), _ =>
                    "CPF/CNPJ deve ser informado sem 'máscara'.")
                .Adicionar(_ => _ObterTipoPessoa(cpfCnpj) != TipoPessoa.INDETERMINADO, _ =>
                    $"CPF/CNPJ [{cpfCnpj}] inválido (número de caracteres inconsistente).")
                .Adicionar(_ => _ObterTipoPessoa(cpfCnpj) != TipoPessoa.JURIDICA || Validadores.ValidarCnpj(cpfCnpj), _ =>
                    $"CNPJ [{cpfCnpj}] inválido.")
                .Adicionar(_ => _ObterTipoPessoa(cpfCnpj) != TipoPessoa.FISICA || Validadores.ValidarCpf(cpfCnpj),
                    _ => $"CPF [{cpfCnpj}] inválido.")
                .Adicionar(_ => _ObterCliente((FormatarCpfCnpj(cpfCnpj), dbContext))?.Count == 1, _ =>
                    (_ObterCliente((FormatarCpfCnpj(cpfCnpj), dbContext))?.Count ?? 0) == 0
                        ? $"Cliente não encontrado para o CPF/CNPJ [{cpfCnpj}] informado."
                        : _ObterCliente((FormatarCpfCnpj(cpfCnpj), dbContext))?.Count > 1
                            ? $"Foi encontrado mais de um cliente para o [{cpfCnpj}] informado. Verifique o cadastro antes de prosseguir."
                            : "Falha ao validar CPF/CNPJ do cliente")
                .Executar();

            return resultado;
        }

        /// <summary>
        /// Any type other than FISICA, INDETERMINADO included, is formatted as a CNPJ. The person
        /// lookup compares against this formatted form, not the raw digits.
        /// </summary>
        private string FormatarCpfCnpj(string cpfCnpj)
        {
            return _ObterTipoPessoa(cpfCnpj) != TipoPessoa.FISICA ?
                new FormatarCpfCnpj().FormatarCNPJ(cpfCnpj) :
                new FormatarCpfCnpj().FormatarCPF(cpfCnpj);
        }


        /// <summary>
        /// Runs only after validation has passed. It relies on the client lookup finding one
        /// person.
        /// </summary>
        public ResultadoOperacao<ListarCuponsDescontoPorCpfCnpjOutput> _ContinuarAposValidacao(string cpfCnpj, ListarCuponsDescontoPorCpfCnpjInput dados, EnterpriseDBContext dbContext)
        {
            List<Models.CupomDesconto> listaCupons = _ObterCupons(cpfCnpj, dados, dbContext);

            var resultado = new ResultadoOperacao<ListarCuponsDescontoPorCpfCnpjOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ListarCuponsDescontoPorCpfCnpjOutput()
                {
                    Cupons = _GerarOutput(listaCupons)
                },
                Erro = null,
            };
        
            return resultado;
        }

        
        /// <summary>
        /// A null coupon list yields an empty output list rather than null.
        /// </summary>
        private List<CupomDescontoListarOutput> _GerarOutput(List<Models.CupomDesconto> listaCupons)
        {
            List<CupomDescontoListarOutput> listaOutput = new();
        
            listaCupons?.ForEach(cupom =>
            {
                // TipoDesconto 1 maps to "DescontoPercentual" and 2 maps to "DescontoValor". Every
                // other value, for example 0 or 3, falls through to "FreteGratis". FilaisCupom and
                // ProdutosCupom come from the collections loaded by the Include calls in
                // _ObterCupons.
                CupomDescontoListarOutput output = new()
                {
                    Id = cupom.Id,
                    Descricao = cupom.Descricao?.Trim(),
                    TipoDesconto = cupom.TipoDesconto == 1 ? "DescontoPercentual" :
                        cupom.TipoDesconto == 2 ? "DescontoValor" : "FreteGratis",
                    ValidadeInicial = cupom.ValidadeInicial,
                    ValidadeFinal = cupom.ValidadeFinal,
                    MaximoUtilizacao = cupom.MaximoUtilizacao,
                    ValorMinimoVenda = cupom.ValorMinimoVenda,
                    ClienteMais = cupom.ClienteMais,
                    ValorDesconto = cupom.ValorDesconto,
                    Inativo = cupom.Inativo,
                    Acumulativo = cupom.Acumulativo,
                    AplicavelSobreProdutoEmOferta = cupom.AplicavelSobreProdutoEmOferta,
                    AtualizadoEm = cupom.AtualizadoEm,
                    OidUsuario = cupom.OidUsuario,
                    FilaisCupom = cupom.FilaisCupom.Select(x => x.CodigoFilial).ToList(),
                    ProdutosCupom = cupom.ProdutosCupom.Select(x => new CupomDescontoListarProdutoOutput()
                    {
                        CodigoProduto = x.CodigoProduto.Trim(),
                        Descricao = x.Produto.DescricaoCurta?.Trim(),
                        Referencia = x.Produto.Referencia?.Trim(),
                    }).ToList(),
                };
                
                listaOutput.Add(output);
            });

            return listaOutput;
        }

        private List<Models.CupomDesconto> _ObterCupons(string cpfCnpj, ListarCuponsDescontoPorCpfCnpjInput dados, EnterpriseDBContext dbContext)
        {
            Log log = new("ObterCupom");
            // Validation already required exactly one matching person, so First takes that
            // client's Oid.
            int oidCliente = _ObterCliente((FormatarCpfCnpj(cpfCnpj), dbContext))!.First().Oid;
            string valorDadoClienteMais = _ObterDadosClienteMais(oidCliente, dbContext);
            System.DateTime horaServidor = new ObterDataHoraBD().Executar(dbContext);
            
            // Keeps coupons valid today, not inactive, with at least one product, and whose
            // trimmed ClienteMais is "A" or equals the client's own ClienteMais value. Branches,
            // products and each product's Produto are eager-loaded for mapping.
            var queryCupons = dbContext.CuponsDesconto
                .Include(x => x.FilaisCupom)
                .Include(x => x.ProdutosCupom)
                .ThenInclude(x => x.Produto)
                .Where(x => x.ValidadeInicial <= System.DateTime.Today &&
                            x.ValidadeFinal >= System.DateTime.Today &&
                            !x.Inativo &&
                            (x.ClienteMais.Trim() == "A" || x.ClienteMais.Trim() == valorDadoClienteMais) &&
                            x.ProdutosCupom.Count > 0);
            
            // A null input or a null or empty Filiais list leaves the query unfiltered. Otherwise
            // a coupon needs at least one branch code in the list.
            queryCupons = dados?.Filiais is { Count: > 0 } ? queryCupons
                .Where(x => x.FilaisCupom
                    .Where(y => dados.Filiais.Contains(y.CodigoFilial)).FirstOrDefault() != null) : queryCupons;
            
            // The same rule applies to Referencias. A coupon qualifies when any of its products
            // has a trimmed Referencia in the list.
            queryCupons = dados?.Referencias is { Count: > 0 } ? queryCupons
                .Where(x => x.ProdutosCupom
                    .Where(y => dados.Referencias.Contains(y.Produto.Referencia.Trim())).FirstOrDefault() != null) : queryCupons;
            
            var listaCupons = queryCupons?.ToList();
            List<Models.CupomDesconto> listaCuponsFinal = new();
            
            // Two control queries run for each coupon, both scoped to this coupon and this client.
            // The first counts controls with a non-blank e-commerce order number and NumeroPedido
            // 0. It also counts controls whose order has SituacaoVenda other than "3" and no item
            // with SituacaoFaturamento 2.0.
            listaCupons?.ForEach(cupom =>
            {
                // Cálculo de utilização de cupom
                var queryControles = dbContext.ControlesCuponsDesconto
                    .Include(x => x.Pedido)
                    .ThenInclude(x => x.ItensPedido)
                    .Where(x => x.IdCupomDesconto == cupom.Id && x.OidCliente == oidCliente &&
                        (!string.IsNullOrWhiteSpace(x.NumeroPedidoECommerce) && x.NumeroPedido == 0 ||
                         x.Pedido != null && x.Pedido.SituacaoVenda.Trim() != "3" &&
                         x.Pedido.ItensPedido.Where(i => i.SituacaoFaturamento == 2.0m).ToList().Count == 0));
                var controlesCupons = queryControles.ToList();
                
                // The second count covers controls whose linked NotaFiscalSaida is marked
                // Atualizado and has no cancellation date.
                var queryControlesComNFs = dbContext.ControlesCuponsDesconto
                    .Include(x => x.NotaFiscalSaida)
                    .Where(x => x.IdCupomDesconto == cupom.Id &&
                                x.OidCliente == oidCliente &&
                                (x.NotaFiscalSaida != null && x.NotaFiscalSaida.Atualizado == true && x.NotaFiscalSaida.DataCancelamento == null));
                
                var controlesCuponsComNFs = queryControlesComNFs.ToList();

                // The coupon is kept only while MaximoUtilizacao exceeds the combined count. For
                // example, with a maximum of 3, one order control plus one invoice control gives 2
                // and the coupon stays; 2 plus 1 gives 3 and it is dropped.
                listaCuponsFinal.Add(cupom.MaximoUtilizacao > controlesCupons.Count + controlesCuponsComNFs.Count ? cupom : null);
            });
            
            // Dropped coupons were added as null placeholders, and they are filtered out here.
            var output = listaCuponsFinal.Where(x => x != null).ToList();
            return output;
        }

        /// <summary>
        /// Reads the client's ClienteMais value from the first additional-data entry in the
        /// CLIENTE_MAIS category whose Oid is not 7. Without such an entry it returns "N", and
        /// otherwise the trimmed text value.
        /// </summary>
        public string _ObterDadosClienteMais(int oidCliente, EnterpriseDBContext dbContext)
        {
            Aditivo dadoAdicional = dbContext.Aditivos
                .Include(x => x.DadoAdicional)
                .Where(x =>
                    x.Oid != 7 &&
                    x.DadoAdicional.CategoriaOid == Oid.DadoAdicional.CLIENTE_MAIS &&
                    x.ItemOid == oidCliente
                )
                .FirstOrDefault();

            return dadoAdicional == null ? "N" : dadoAdicional.ValorTexto.Trim();
        }
            

        /// <summary>
        /// The key is the (formatted document, context) pair. Validation and _ObterCupons both call
        /// it with the same pair. It returns every person whose trimmed Identificador equals the
        /// document and passes each one to DisposeEntity before returning the list.
        /// </summary>
        private readonly System.Func<(string cpfCnpj, EnterpriseDBContext dbContext), List<Pessoa>?> _ObterCliente = new MemoizeOneArgument<(string cpfCnpj, EnterpriseDBContext dbContext), List<Pessoa>?>(
            input =>
            {
                var listaPessoa = input.dbContext.Pessoas
                    .Where(x => x.Identificador.Trim() == input.cpfCnpj)
                    .ToList();

                listaPessoa?.ForEach(cliente =>
                {
                    input.dbContext.DisposeEntity(cliente);
                });

                return listaPessoa;
            }).Memoize();


        
        /// <summary>
        /// The person type (FISICA, JURIDICA or INDETERMINADO) comes from ValidarTipoPessoa. It
        /// drives both the validation branches and the choice of CPF or CNPJ formatting.
        /// </summary>
        private readonly System.Func<string, TipoPessoa> _ObterTipoPessoa = new MemoizeOneArgument<string, TipoPessoa>(
            cpfCnpj =>
            {
                return
                    new ValidarTipoPessoa().ObterTipoPessoa(cpfCnpj);
            }).Memoize();
    }
}
