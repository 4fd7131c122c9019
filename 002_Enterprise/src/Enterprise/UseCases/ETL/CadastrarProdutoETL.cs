/*
 * Registers one product from an ETL input inside a single transaction. Executar opens the
 * transaction and runs a long validation pipeline against the database. Only when validation
 * passes and dryRun is false does it write the Produto, ProdutoComplemento, ProdutoGesCad and
 * LogOperacao rows, in that order, and then commit. A dry run still runs all database-backed
 * validation, but it then clears tracked entities and rolls back. Any exception thrown along the
 * way is caught in Executar, rolled back and returned as an error ResultadoOperacao; this covers
 * parameter errors, running out of OIDs and hitting the code limit. The product code is taken from
 * the input or generated from the current maximum code, and the log row's OID is drawn from the
 * caller-supplied ListaOids.
 */
using Enterprise.Validacoes;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ETL.Conversores;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Oids;
using Enterprise.UseCases.Usuario;
using Microsoft.Extensions.Primitives;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Microsoft.VisualBasic;
using System.Collections.Immutable;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// Keeps no per-call data in fields; its only fields are the lookup delegates at the bottom,
    /// which each instance creates for itself.
    /// </summary>
    public class CadastrarProdutoETL
    {
        /// <summary>
        /// Minimum length of ListaOids. _IncluirLog draws exactly one OID per product, and that is
        /// the only draw an insert makes.
        /// </summary>
        private const int QuantidadeOidsFixosProduto = 1;

        /// <summary>
        /// Hands out the caller-supplied OIDs in their given order and throws instead of creating
        /// one when the list runs out.
        /// </summary>
        private sealed class ConsumidorOids
        {
            private readonly Queue<int> _oids;

            public ConsumidorOids(IEnumerable<int>? oids)
            {
                // A null list becomes an empty queue, so the first request throws the exhaustion
                // error rather than failing here.
                _oids = new Queue<int>(oids ?? Enumerable.Empty<int>());
            }

            public int ObterProximoOid()
            {
                // Running out throws InvalidOperationException; Executar catches it and rolls back
                // everything already saved in the transaction.
                if (_oids.Count == 0)
                {
                    throw new InvalidOperationException("A lista de OIDs informada foi consumida antes do término do cadastro de produto.");
                }

                return _oids.Dequeue();
            }
        }
        /// <summary>
        /// Brackets the whole use case in one transaction. Invalid input yields error E000A, whose
        /// text embeds the pipeline message. A valid dry run returns SUCESSO with a null Resultado
        /// and never reaches the write path. A real run commits whether validation passed or
        /// failed, and every dry run rolls back.
        /// </summary>
        public ResultadoOperacao<CadastrarProdutoETLOutput> Executar(CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, bool dryRun = false)
        {
            try
            {
                // Opened before validation so that the validation reads and the later writes share
                // one transaction on this context.
                transactionContext.BeginTransaction(dbContext);

                // A null input gets the generic invalid-data result. Because that result is
                // invalid, the following ternary never reads dados.UsuarioOid on that path.
                ResultadoValidacao<CadastrarProdutoETLInput> resultadoValidacao = dados == null
                    ? new DadosInvalidosValidacao<CadastrarProdutoETLInput>().ObterResutadoInvalidoInputDados()
                    : _ExecutarValidacoes(dados.UsuarioOid.Value, dados, dbContext);

                ResultadoOperacao<CadastrarProdutoETLOutput> resultadoOperacao = resultadoValidacao.DadosValidos ?
                    dryRun ? new ResultadoOperacao<CadastrarProdutoETLOutput> { Resultado = null, Status = StatusOperacao.SUCESSO, Erro = null } : _ContinuarAposValidacoes(dados.UsuarioOid.Value, dados, dbContext, transactionContext) :
                    new ResultadoOperacao<CadastrarProdutoETLOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) } };

                if (dryRun)
                {
                    // Clearing the change tracker before rolling back drops every entity instance
                    // loaded during validation, so the context keeps none of them after a dry run.
                    dbContext.ChangeTracker.Clear();
                    transactionContext.Rollback();
                }
                else
                {
                    // Also reached when validation failed; no method here added anything in that
                    // case, so the commit only ends the transaction.
                    transactionContext.Commit();
                }

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                if (dryRun)
                {
                    dbContext.ChangeTracker.Clear();
                }
                // The rollback undoes every row saved by the SaveChanges calls in _IncluirProduto,
                // _InserirRegistroProdGesCad and _IncluirLog.
                transactionContext.Rollback();
                // Turns the exception into the shared error result instead of rethrowing it.
                return ObterResultadoOperacaoParaExcecao<CadastrarProdutoETLOutput>.Obter(e);
            }
        }
        /// <summary>
        /// Builds the rule list for PipelineValidacoes; each rule is a predicate plus a fixed
        /// message or a lambda that formats one from the captured dados. Most database lookups
        /// first skip blank values, so a missing field is reported by its mandatory rule rather
        /// than by a failed lookup. Supplier and availability OIDs must be greater than 7. The
        /// decimal ceiling rules accept null, zero and negative values.
        /// </summary>
        public ResultadoValidacao<CadastrarProdutoETLInput> _ExecutarValidacoes(int oidUsuario, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext)
        {
            // Example: UnidadePreferencialCompra "CX" passes only if one of Unidade1 to Unidade3
            // is "CX". A filled Unidade2 with FatorConversao 0 fails the factor rule. An empty
            // Unidade2 requires FatorConversao to be null or 0.
            return new PipelineValidacoes<CadastrarProdutoETLInput>(dados)
                .Adicionar(dados => _ValidarListaOidsUnicos(dados),
                    "A ListaOids deve conter apenas OIDs únicos.")
                .Adicionar(dados => _ValidarQuantidadeListaOids(dados),
                    _ => $"Foram informados [{dados.ListaOids?.Count ?? 0}] OIDs em ListaOids, mas são necessários no mínimo [{_ObterQuantidadeOidsNecessarios(dados)}] para este payload.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.ClasseProduto),
                    "Classe do Produto é obrigatória.")
                .Adicionar(dados => dados.OidFornecedor.GetValueOrDefault() > 7,
                    "Oid do Fornecedor é obrigatório.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.DescricaoCurta),
                    "Descrição Curta é obrigatória.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.DescricaoLonga),
                    "Descrição Longa é obrigatória.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.CodigoProdutoNoFabricante),
                    "Código do Produto no Fabricante é obrigatório.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.Modelo),
                    "Modelo é obrigatório.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.Unidade1),
                    "Unidade1 é obrigatória.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.CodigoMensagem),
                    "Código da Mensagem é obrigatório.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.CodigoClassificacaoFiscal),
                    "Código da Classificação Fiscal é obrigatória.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.Origem),
                    "Origem é obrigatória.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.CodigoComprador),
                    "Código Comprador é obrigatório.")
                .Adicionar(dados => !String.IsNullOrEmpty(dados.TipoEntrega),
                    "Tipo de Entrega é obrigatória.")
                .Adicionar(dados => dados.OidDisponibilidade.GetValueOrDefault() > 7,
                    "Oid Disponibilidade é obrigatório.")
                .Adicionar(dados => dados.PrecoVenda.GetValueOrDefault() > 0,
                    "Preço de Venda deve ser maior que 0.")
                .Adicionar(dados => dados.PesoUnitario.GetValueOrDefault() > 0,
                    "Peso Unitário deve ser maior que 0.")
                .Adicionar(dados => dados.PesoBruto.GetValueOrDefault() > 0,
                    "Peso Bruto deve ser maior que 0.")
                .Adicionar(dados => dados.TipoEtiqueta.GetValueOrDefault() > 0,
                    "Tipo de Etiqueta deve ser maior que 0.")
                .Adicionar(dados => dados.MargemLucro is null or <= 0 or <= 99.999M,
                    "Margem de Lucro deve ser menor que 99.999.")
                .Adicionar(dados => dados.AliquotaPis is null or <= 0 or <= 999.99M,
                    "Aliquota do PIS deve ser menor que 999.99.")
                .Adicionar(dados => dados.AliquotaCofins is null or <= 0 or <= 999.99M,
                    "Aliquota do COFINS deve ser menor que 999.99.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.UnidadePreferencialCompra) || dados.UnidadePreferencialCompra == dados.Unidade1 || dados.UnidadePreferencialCompra == dados.Unidade2 || dados.UnidadePreferencialCompra == dados.Unidade3,
                    _ => $"A Unidade Preferêncial de Compra ({dados.UnidadePreferencialCompra}) deve ser igual a Unidade1 ou Unidade2 ou Unidade3.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.Unidade2) || dados.FatorConversao.GetValueOrDefault() > 0,
                    "Fator de Conversão deve ser maior que 0 quando a Unidade2 é informada.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.Unidade3) || dados.FatorConversao3.GetValueOrDefault() > 0,
                    "Fator de Conversão3 deve ser maior que 0 quando a Unidade3 é informada.")
                .Adicionar(dados => dados.OidFornecedor.GetValueOrDefault() <= 7 || _ValidarFornecedor(dados.OidFornecedor!.Value, dbContext),
                    _ => $"Fornecedor [{dados.OidFornecedor}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoMensagem) || _ValidarCodigoMensagem(dados.CodigoMensagem, dbContext),
                    _ => $"Código da Mensagem [{dados.CodigoMensagem}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoClassificacaoFiscal) || _ObterClassificacaoFiscal((dados.CodigoClassificacaoFiscal, dbContext)) != null,
                    _ => $"Código da Classificação Fiscal [{dados.CodigoClassificacaoFiscal}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Origem) || _ValidarCodigoOrigemProduto(dados.Origem, dbContext),
                    _ => $"Origem [{dados.Origem}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoCEST) || _ValidarCodigoCEST(dados.CodigoCEST, dbContext),
                    _ => $"Código CEST [{dados.CodigoCEST}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoComprador) || _ValidarCodigoComprador(dados.CodigoComprador, dbContext),
                    _ => $"Código do Comprador [{dados.CodigoComprador}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoFilialRetiradaPreferencial) || _ObterFilial((dados.CodigoFilialRetiradaPreferencial, dbContext)) != null,
                    _ => $"Código Filial Retirada Preferência [{dados.CodigoFilialRetiradaPreferencial}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.CodigoFilialRetiraDefault) || _ObterFilial((dados.CodigoFilialRetiraDefault, dbContext)) != null,
                    _ => $"Código Filial Retirada Default [{dados.CodigoFilialRetiraDefault}] não encontrado.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.TipoEntrega) || _ValidarTipoEntrega(dados.TipoEntrega),
                    _ => "O Tipo de Entrega deve possuir um ou mais valores desta lista: CA, EL, EO, FL, FO (caixa, expedição local, expedição outro local, futura local, futura outro local respectivamente), separados por vírgula.")
                .Adicionar(dados => !dados.DigitarQuantidadeItensNoCaixa.HasValue || _ValidarDigitarQuantidadeItensNoCaixa(dados.DigitarQuantidadeItensNoCaixa.Value),
                    "Valor do campo 'DigitarQuantidadeItensNoCaixa' inválido. Valores aceitos (0, 1 ou 2).")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Status) || _ValidarStatus(dados.Status, dbContext),
                    _ => $"Status [{dados.Status}] Inválido.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Status2) || _ValidarStatus(dados.Status2, dbContext),
                    _ => $"Status2 [{dados.Status2}] Inválido.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Status3) || _ValidarStatus(dados.Status3, dbContext),
                    _ => $"Status3 [{dados.Status3}] Inválido.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Status4) || _ValidarStatus(dados.Status4, dbContext),
                    _ => $"Status4 [{dados.Status4}] Inválido.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Status5) || _ValidarStatus(dados.Status5, dbContext),
                    _ => $"Status5 [{dados.Status5}] Inválido.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.ClasseProduto) || _ValidarClasseProduto(dados.ClasseProduto, dbContext),
                    _ => $"Classe do Produto [{dados.ClasseProduto}] Inválida.")
                .Adicionar(dados => _ValidarObrigatoriedadeReferencia(oidUsuario, dbContext) ? !String.IsNullOrWhiteSpace(dados.Referencia) : true,
                    "O campo 'Referência' é obrigatório.")
                .Adicionar(dados => String.IsNullOrWhiteSpace(dados.Referencia) || _ValidarReferenciaValida(dados, dbContext),
                    _ => $"Referência [{dados.Referencia}] já existe para outro produto.")
                .Adicionar(dados => dados.OidDisponibilidade == null || _ValidarOidDisponibilidade(dados.OidDisponibilidade.Value, dbContext),
                    _ => $"Oid Disponibilidade [{dados.OidDisponibilidade}] Inválido.")
                .Adicionar(dados => dados.BloqueiaCadastroECommerce.HasValue,
                    "Bloqueia Cadastro Ecommerce é obrigatório para inclusão de produtos.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.Unidade1) || _ValidarUnidade(dados.Unidade1, dbContext),
                    _ => $"Unidade1 [{dados.Unidade1}] não encontrada.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.Unidade2) || _ValidarUnidade(dados.Unidade2, dbContext),
                    _ => $"Unidade2 [{dados.Unidade2}] não encontrada.")
                .Adicionar(dados => String.IsNullOrEmpty(dados.Unidade3) || _ValidarUnidade(dados.Unidade3, dbContext),
                    _ => $"Unidade3 [{dados.Unidade3}] não encontrada.")
                .Adicionar(dados => _ValidarUnidadesIguais(dados.Unidade1, dados.Unidade2, dados.Unidade3),
                    "As unidades informadas devem ser diferentes.")
                .Adicionar(dados => string.IsNullOrEmpty(dados.Unidade2) ? dados.FatorConversao.GetValueOrDefault() == 0 : dados.FatorConversao!.Value > 0,
                    "O FatorConversao deve ser maior que zero, se houver Unidade2 informada ou zero caso a a Unidade2 não seja informada.")
                .Adicionar(dados => string.IsNullOrEmpty(dados.Unidade3) ? dados.FatorConversao3.GetValueOrDefault() == 0 : dados.FatorConversao3!.Value > 0,
                    "O FatorConversao3 deve ser maior que zero, se houver Unidade3 informada ou zero caso a a Unidade3 não seja informada.")
                .Adicionar(dados => _ValidarMetodoCalculoFrete(dados.MetodoCalculoFrete, oidUsuario, dbContext),
                    _ => "Valores do campo MetodoCalculoFrete inválidos.")
                .Executar();
        }
        /// <summary>
        /// Finds duplicates by comparing the count with the distinct count: [10, 11, 10] gives 3
        /// against 2 and fails. A null list counts as empty and passes here, leaving the size rule
        /// to reject it.
        /// </summary>
        private bool _ValidarListaOidsUnicos(CadastrarProdutoETLInput dados)
        {
            var oidsInformados = dados.ListaOids?.ToList() ?? new List<int>();
            return oidsInformados.Count == oidsInformados.Distinct().Count();
        }

        /// <summary>
        /// A null ListaOids counts as zero, so with the required minimum of 1 a missing or empty
        /// list fails this rule.
        /// </summary>
        private bool _ValidarQuantidadeListaOids(CadastrarProdutoETLInput dados)
        {
            return (dados.ListaOids?.Count ?? 0) >= _ObterQuantidadeOidsNecessarios(dados);
        }

        /// <summary>
        /// Ignores dados and returns QuantidadeOidsFixosProduto. Both the size rule and its error
        /// message call it, so the two cannot disagree.
        /// </summary>
        private int _ObterQuantidadeOidsNecessarios(CadastrarProdutoETLInput dados)
        {
            return QuantidadeOidsFixosProduto;
        }

        /// <summary>
        /// True only if a Pessoa with this OID has at least one classification whose Oid is 7 or
        /// whose category is Oid.Classificacao.FORNECEDOR. SingleOrDefault throws if more than one
        /// Pessoa matches, which ends in Executar's catch. The loaded entity goes to DisposeEntity
        /// before the existence result is returned.
        /// </summary>
        private bool _ValidarFornecedor(int oidFornecedor, EnterpriseDBContext dbContext) {
            Pessoa? fornecedor = dbContext.Pessoas
                                            .Select(x => x)
                                            .Include(x => x.Classificacoes)
                                            .ThenInclude(x => x.Categoria)
                                            .Where(x => x.Oid == oidFornecedor &&
                                                        x.Classificacoes != null &&
                                                        x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oid.Classificacao.FORNECEDOR))
                                            .SingleOrDefault();
            dbContext.DisposeEntity(fornecedor);
            return fornecedor != null;
        }
        /// <summary>
        /// Each comma-separated piece must exactly equal one of the five codes, with no trimming or
        /// case folding. "CA,EL" passes. "CA, EL" fails on " EL", "ca" fails, and "CA," fails on
        /// the empty last piece. Aggregate starts from true and ANDs each membership test.
        /// </summary>
        private bool _ValidarTipoEntrega(string tipoEntrega)
        {
            List<string> tiposValidos = new List<string>() { "CA","EL","EO","FL","FO" };
            string[] tiposEntregaInformados = tipoEntrega.Split(",");
            List<string> tiposEntregaMapeados = tiposEntregaInformados.ToList();
            return tiposEntregaMapeados.Aggregate(true, (acc, cur) => { return acc && tiposValidos!.Contains(cur); });
            
        }
        /// <summary>
        /// Existence check by exact code; SingleOrDefault throws if several Mensagem rows share the
        /// code, and Executar turns that into an error result.
        /// </summary>
        private bool _ValidarCodigoMensagem(string codigoMensagem, EnterpriseDBContext dbContext)
        {
            Mensagem? mensagem = dbContext.Mensagens
                                        .Where(x => x.CodigoMensagem == codigoMensagem)
                                        .SingleOrDefault();

            return mensagem != null;
        }
        /// <summary>
        /// The general parameter UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ picks the source.
        /// "S" checks the OrigensProdutos table, and any other value checks the fixed letter list.
        /// _IncluirProduto reads the same parameter to decide whether the complement also stores
        /// the origin.
        /// </summary>
        private bool _ValidarCodigoOrigemProduto(string codigoOrigem, EnterpriseDBContext dbContext)
        {
            List<string> origensProduto = new List<string>() { "G", "H", "I", "L", "M", "N" };
            string UtilizaCampoOrigemAtualizadoConformeSefaz = _ObterValorParametro((Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ, Oid.Categoria.GERAL, dbContext));
            if ((UtilizaCampoOrigemAtualizadoConformeSefaz == "S"))
            {
                return dbContext.OrigensProdutos.Where(x => x.CodigoOrigem == codigoOrigem).SingleOrDefault() != null;
            }
            else
            {
                return origensProduto.SingleOrDefault(x => x == codigoOrigem) != null;
            }
        }
        /// <summary>
        /// Existence check on CodigosCEST by exact code; reached only for a non-blank CodigoCEST.
        /// </summary>
        private bool _ValidarCodigoCEST(string codigoCEST, EnterpriseDBContext dbContext)
        {

            CodigoCEST? codigoCest = dbContext.CodigosCEST
                                              .Where(x => x.Codigo == codigoCEST)
                                              .SingleOrDefault();
            
            return codigoCest != null;
        }
        /// <summary>
        /// Existence check on Compradores by exact code; a duplicated code makes SingleOrDefault
        /// throw.
        /// </summary>
        private bool _ValidarCodigoComprador(string codigoComprador, EnterpriseDBContext dbContext)
        {
            Comprador? comprador = dbContext.Compradores
                                            .Where(x => x.Codigo == codigoComprador)
                                            .SingleOrDefault();

            return comprador != null;
        }
        /// <summary>
        /// Shared by the five status fields; each non-blank one is checked on its own against
        /// StatusProdutos.
        /// </summary>
        private bool _ValidarStatus(string codigoStatus, EnterpriseDBContext dbContext)
        {
            StatusProduto? status = dbContext.StatusProdutos
                                            .Where(x => x.CodigoStatus == codigoStatus)
                                            .SingleOrDefault();

            return status != null;
        }
        /// <summary>
        /// Only analytic classes qualify. A row whose Analitico is null or false counts as missing,
        /// so a matching but non-analytic class is rejected.
        /// </summary>
        private bool _ValidarClasseProduto(string classe, EnterpriseDBContext dbContext)
        {
            ClassificacaoProduto? classeProduto = dbContext.ClassificacoesProdutos
                                            .Where(x => x.Classificacao == classe && (x.Analitico ?? false))
                                            .SingleOrDefault();

            return classeProduto != null;
        }
        /// <summary>
        /// Accepts exactly 0, 1 or 2, the values _IncluirProduto later casts to
        /// DigitacaoQuantidadeItensCaixa.
        /// </summary>
        private bool _ValidarDigitarQuantidadeItensNoCaixa(int valor)
        {
            return valor == 0 || valor == 1 || valor == 2;
        }
        /// <summary>
        /// Makes Referencia mandatory when any of four movement-key parameters, after trimming,
        /// equals "R". Three are read for the user's company and one, by the literal name
        /// CHAVEMOVIMFL_FILIAL, for the user's filial. A null value compares unequal and does not
        /// force the requirement. Resultado is read without checking the user lookup's status.
        /// </summary>
        private bool _ValidarObrigatoriedadeReferencia(int oidUsuario, EnterpriseDBContext dbContext)
        {
            ObterDadosUsuarioOutput dadosUsuario = _ObterDadosUsuario((oidUsuario, dbContext))!.Resultado;
            string? ChaveReferenciaEstoqueOrigem = _ObterValorParametro((Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ESTOQUE, dadosUsuario.OidEmpresa, dbContext));
            string? ChaveReferenciaFrenteLojaOrigem = _ObterValorParametro((Parametros.SistemaVendas.Empresa.CHAVE_MOVIMENTACAO_FRENTE_LOJA, dadosUsuario.OidEmpresa, dbContext));
            string? ChaveReferenciaEstoqueOrcamento = _ObterValorParametro((Parametros.ControleDeEstoque.Empresa.CHAVE_MOVIMENTACAO_ORCAMENTO, dadosUsuario.OidEmpresa, dbContext));
            string? ChaveReferenciaEstoque = _ObterValorParametro(("CHAVEMOVIMFL_FILIAL", dadosUsuario.OidFilial, dbContext));
            return ChaveReferenciaEstoqueOrigem?.Trim() == "R" || ChaveReferenciaFrenteLojaOrigem?.Trim() == "R" || ChaveReferenciaEstoqueOrcamento?.Trim() == "R" || ChaveReferenciaEstoque?.Trim() == "R";
        }

        /// <summary>
        /// Passes only when no ReferenciaDeProduto row already has this exact reference.
        /// FirstOrDefault is used, so several existing rows just mean failure instead of an
        /// exception.
        /// </summary>
        private bool _ValidarReferenciaValida(CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext)
        {
            ReferenciaDeProduto? referenciaDeProduto = dbContext.ReferenciasDeProdutos.Where(x => x.Referencia == dados.Referencia).FirstOrDefault();
            return referenciaDeProduto == null;
        }
        /// <summary>
        /// The OID must name a category whose parent is DISPONIBILIDADE_DE_COMPRA; any other
        /// existing category is rejected.
        /// </summary>
        private bool _ValidarOidDisponibilidade(int oidDisponibilidade, EnterpriseDBContext dbContext)
        {
            Categoria? categoria = dbContext.Categorias.Where(x => x.Oid == oidDisponibilidade && x.CategoriaPaiOid == Oid.Categoria.DISPONIBILIDADE_DE_COMPRA).SingleOrDefault();
            return categoria != null;
        } 
        /// <summary>
        /// Units are matched by Simbolo; used for each of the three unit fields that is not empty.
        /// </summary>
        private bool _ValidarUnidade(string unidade, EnterpriseDBContext dbContext)
        {
            Enterprise.Models.Unidade? uni = dbContext.Unidades.Where(x => x.Simbolo == unidade).SingleOrDefault();
            return uni != null;
        }
        /// <summary>
        /// True means every filled unit differs; it returns false when any two non-blank units are
        /// equal. Example: ("UN", "CX", "UN") gives false. ("UN", null, "") gives true, because
        /// blanks never count as a match.
        /// </summary>
        private bool _ValidarUnidadesIguais(string unidade1, string unidade2, string unidade3)
        {
            return ((unidade1 == unidade2 && !string.IsNullOrWhiteSpace(unidade1) && !string.IsNullOrWhiteSpace(unidade2)) ||
                    (unidade1 == unidade3 && !string.IsNullOrWhiteSpace(unidade1) && !string.IsNullOrWhiteSpace(unidade3)) ||
                    (unidade2 == unidade3 && !string.IsNullOrWhiteSpace(unidade2) && !string.IsNullOrWhiteSpace(unidade3)))? false:true;
        }
        /// <summary>
        /// The filial parameter TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM decides the valid methods:
        /// with "S" only 1 or 2 pass, otherwise only 0. For instance, MetodoCalculoFrete 0 fails
        /// for a filial set to "S" and passes for any other value.
        /// </summary>
        private bool _ValidarMetodoCalculoFrete(int metodoCalculoFrete, int oidUsuario, EnterpriseDBContext dbContext)
        {
            List<int> validosQuandoFreteExclusivoPrFaixasPeso = new List<int>() { 1, 2 };
            List<int> validosQuandoFreteExclusivoPrFaixasPesoNao = new List<int>() { 0 };
            string TrabalhaFretePorPesoCubagem = _ObterValorParametro(("TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM", _ObterDadosUsuario((oidUsuario, dbContext))!.Resultado.OidFilial, dbContext));
            return TrabalhaFretePorPesoCubagem == "S" ? validosQuandoFreteExclusivoPrFaixasPeso.Contains(metodoCalculoFrete) : validosQuandoFreteExclusivoPrFaixasPesoNao.Contains(metodoCalculoFrete); 
        }

        /// <summary>
        /// Runs only after validation passed outside dry-run mode. The queue's ObterProximoOid is
        /// passed as a Func&lt;int&gt;, so _IncluirLog is the only place that draws from ListaOids.
        /// The saved Produto is then converted into the output DTO using the input and the context.
        /// </summary>
        public ResultadoOperacao<CadastrarProdutoETLOutput> _ContinuarAposValidacoes(int oidUsuario, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ConsumidorOids consumidorOids = new ConsumidorOids(dados.ListaOids);
            Produto produto = _IncluirProduto(oidUsuario, dados, dbContext, transactionContext, consumidorOids.ObterProximoOid);

            return new ResultadoOperacao<CadastrarProdutoETLOutput>
            {
                Resultado = new CadastrarProdutoETLOutput()
                {
                    Produto = new ConversorProdutoETLOutput().ConverterObjetoProdutoEmProdutoETLOutput(produto, dados, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Writes the four rows in order, calling SaveChanges after each, all inside the
        /// transaction Executar opened, so Executar undoes a failure at any step. The input's code
        /// is used unless it is blank, longer than five characters or starts with T or t; in those
        /// cases one is generated from the current maximum Codigo.
        /// </summary>
        public Produto _IncluirProduto(int oidUsuario, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, Func<int> obterProximoOid)
        {
            // The maximum is read before any insert and is used only when a code must be
            // generated.
            string ultimoCodigo = dbContext.Produtos.Max(x => x.Codigo);
            string codigoNormalizado = dados.CodigoProduto?.Trim();
            // Example: " 1234 " trims to "1234" and is used as is, while "T0050" and "123456" are
            // replaced by a generated code.
            bool deveGerarCodigo = string.IsNullOrWhiteSpace(codigoNormalizado) ||
                                   codigoNormalizado.Length > 5 ||
                                   codigoNormalizado.StartsWith("T", StringComparison.OrdinalIgnoreCase);
            string novoCodigoProduto = deveGerarCodigo
                ? _RetornarCodigoProduto(ultimoCodigo, dbContext)
                : codigoNormalizado!;


            // The same parameter as in origin validation; below it decides whether the complement
            // keeps the origin.
            var UtilizaCampoOrigemAtualizadoConformeSefaz = _ObterValorParametro((Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ, Oid.Categoria.GERAL, dbContext));

            // Required numeric fields use .Value because validation proved them positive. Optional
            // strings become string.Empty and optional numbers become 0. A null ConfereProduto
            // turns into an empty string via ToString, so false is stored. CodigoNCM comes from
            // the fiscal classification that validation already found.
            Produto incluirProduto = new Produto()
            {
                Codigo = novoCodigoProduto,
                DescricaoCurta = dados.DescricaoCurta,
                ClasseProduto = dados.ClasseProduto,
                CodigoClassificacaoFiscal = dados.CodigoClassificacaoFiscal,
                CodigoComprador = dados.CodigoComprador,
                CodigoMensagem = dados.CodigoMensagem,
                Modelo = dados.Modelo,                
                Origem = dados.Origem,
                Referencia = dados.Referencia,
                Unidade1 = dados.Unidade1,
                PrecoVenda = dados.PrecoVenda!.Value,
                PesoUnitario = dados.PesoUnitario!.Value,
                TipoEtiqueta = dados.TipoEtiqueta!.Value,
                DataCadastro = new ObterDataHoraBD().Executar(dbContext!),
                FatorConversao = dados.FatorConversao ?? 0,
                FatorConversao3 = dados.FatorConversao3 ?? 0,
                ConfereProduto = !String.IsNullOrEmpty(dados.ConfereProduto.ToString()) ? dados.ConfereProduto : false,
                CodigoNCM = _ObterClassificacaoFiscal((dados.CodigoClassificacaoFiscal, dbContext)).ClassificacaoFiscalCompleta,
                DigitoVerificador = string.Empty,
                Serie = !String.IsNullOrEmpty(dados.Serie) ? dados.Serie : string.Empty,
                Status = !String.IsNullOrEmpty(dados.Status) ? dados.Status : string.Empty,
                Status2 = !String.IsNullOrEmpty(dados.Status2) ? dados.Status2 : string.Empty,
                Status3 = !String.IsNullOrEmpty(dados.Status3) ? dados.Status3 : string.Empty,
                Status4 = !String.IsNullOrEmpty(dados.Status4) ? dados.Status4 : string.Empty,
                Status5 = !String.IsNullOrEmpty(dados.Status5) ? dados.Status5 : string.Empty,
                Tipo = !String.IsNullOrEmpty(dados.Tipo) ? dados.Tipo : string.Empty,
                Unidade2 = !String.IsNullOrEmpty(dados.Unidade2) ? dados.Unidade2 : string.Empty,
                Unidade3 = !String.IsNullOrEmpty(dados.Unidade3) ? dados.Unidade3 : string.Empty,
                MargemLucro = dados.MargemLucro != null ? dados.MargemLucro : 0,
                PercentualBaseICMS = dados.PercentualBaseICMS ?? 0,
                AliquotaPis = dados.AliquotaPis ?? 0,
                AliquotaCofins = dados.AliquotaCofins ?? 0,
                VendaSemQuantidadeDisponivel = dados.VendaSemQuantidadeDisponivel ?? false,
                OidFornecedor = dados.OidFornecedor,
                OidDisponibilidade = dados.OidDisponibilidade
            };

            // Keyed by the same product code. Origem is copied only when the SEFAZ origin
            // parameter is "S". OidFilialRetiraDefault turns the filial code into its Oid, or 0
            // when no code is given. A null VendidoNoSite becomes false.
            ProdutoComplemento incluirProdutoComplemento = new ProdutoComplemento()
            {
                CodigoProduto = novoCodigoProduto,
                DescricaoLonga = dados.DescricaoLonga,
                CodigoProdutoNoFabricante = dados.CodigoProdutoNoFabricante,
                BloqueiaCadastroECommerce = dados.BloqueiaCadastroECommerce,
                PesoBruto = dados.PesoBruto,
                TipoEntrega = dados.TipoEntrega,
                DigitarQuantidadeItensNoCaixa = (DigitacaoQuantidadeItensCaixa)(dados.DigitarQuantidadeItensNoCaixa ?? 0),
                VendaMinima = dados.VendaMinima == null ? null : dados.VendaMinima,
                CodigoCEST = !String.IsNullOrEmpty(dados.CodigoCEST) ? dados.CodigoCEST : string.Empty,
                CodigoBeneficioFiscal = !String.IsNullOrEmpty(dados.CodigoBeneficioFiscal) ? dados.CodigoBeneficioFiscal : string.Empty,
                Origem = (UtilizaCampoOrigemAtualizadoConformeSefaz == "S" && !String.IsNullOrWhiteSpace(dados.Origem)) ? dados.Origem : string.Empty,
                CodigoFilialRetiradaPreferencial = !String.IsNullOrEmpty(dados.CodigoFilialRetiradaPreferencial) ? dados.CodigoFilialRetiradaPreferencial : string.Empty,
                OidFilialRetiraDefault = !String.IsNullOrEmpty(dados.CodigoFilialRetiraDefault) ? _ObterFilial((dados.CodigoFilialRetiraDefault, dbContext)).Oid : 0,
                ExportaSite = dados.VendidoNoSite == null ? false : dados.VendidoNoSite,
                UnidadePreferencialCompra = !String.IsNullOrEmpty(dados.UnidadePreferencialCompra) ? dados.UnidadePreferencialCompra : string.Empty
                ,
                MetodoCalculoFrete = dados.MetodoCalculoFrete
            };

            // The product row is saved first; the complement, GesCad and log rows that follow all
            // carry its code.
            dbContext!.Add(incluirProduto!);
            dbContext.SaveChanges();

            dbContext.Add(incluirProdutoComplemento!);
            dbContext.SaveChanges();

            ProdutoGesCad produtoGesCad = _InserirRegistroProdGesCad(novoCodigoProduto, dados, dbContext);

            // The log is written last and consumes the OID from ListaOids. An empty queue throws
            // here, and the rollback undoes the three rows already saved.
            _IncluirLog("PRODUTOCAD", dados.Referencia, novoCodigoProduto, oidUsuario, dados, dbContext, "I", obterProximoOid);

            return incluirProduto;
        }
        /// <summary>
        /// Adds the GesCad row with the input's TextoTecnico in the first slot and empty strings in
        /// the other nine text slots and the check digit, then saves at once.
        /// </summary>
        public ProdutoGesCad _InserirRegistroProdGesCad(string codigoProduto, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext)
        {
            ProdutoGesCad produtoGesCad = new ProdutoGesCad()
            {
                CodigoProduto = codigoProduto,
                TextoTecnico = dados.TextoTecnico,
                DigitoVerificador = string.Empty,
                TextoTecnico2 = string.Empty,
                TextoTecnico3 = string.Empty,
                TextoTecnico4 = string.Empty,
                TextoTecnico5 = string.Empty,
                TextoTecnico6 = string.Empty,
                TextoTecnico7 = string.Empty,
                TextoTecnico8 = string.Empty,
                TextoTecnico9 = string.Empty,
                TextoTecnico10 = string.Empty
            };

            dbContext!.Add(produtoGesCad!);
            dbContext.SaveChanges();

            return produtoGesCad;
        }
        /// <summary>
        /// Generates the next product code from the current maximum. If the maximum is 99999, 99998
        /// or Z9999, it looks for a gap instead. A left self-join pairs each code with the code one
        /// higher, and the smallest code without a successor becomes the base. Otherwise it
        /// increments a letter-prefixed code such as A0042 or a numeric one such as 00041.
        /// </summary>
        public string _RetornarCodigoProduto(string ultimoCodigo, EnterpriseDBContext dbContext)
        {
            string result = null;

            if (ultimoCodigo == "99999" || ultimoCodigo == "99998" || ultimoCodigo == "Z9999")
            {
                // Left-joins each product to the product whose numeric code is one higher; rows
                // without such a neighbour mark the end of a run of consecutive codes.
                var lerCodigoExcludente =
                    from pr in dbContext.Produtos
                    join cl in dbContext.Produtos
                    on Convert.ToInt32(pr.Codigo) + 1 equals Convert.ToInt32(cl.Codigo)
                    into group1
                    from pp in group1.DefaultIfEmpty()
                    select new { Produto1 = pr, Produto2 = pp };

                // Example: with codes 00001 to 00010, 00012 and 99999, the runs end at 00010,
                // 00012 and 99999, so codigoTela is "00010".
                string codigoTela = lerCodigoExcludente.Where(x => x.Produto2.Codigo == null).Min(x => x.Produto1.Codigo);
                // Continuing the example, 10 + 1 gives "00011" once padded to five digits.
                string ultimoCodigoMaisUm = (Convert.ToDouble(codigoTela) + 1).ToString().PadLeft(5, '0');

                // If the first gap is only at the top, the numeric codes are used up and
                // letter-prefixed codes start at A0001.
                if (codigoTela == "99999" | codigoTela == "99998")
                {
                    result = "A0001";
                }
                else if (codigoTela == "Z9999")
                {
                    // A gap search that reaches Z9999 ends generation with an exception, which
                    // Executar turns into an error result.
                    throw new Exception("O limite de códigos disponível para o produto foi atingido.");
                }
                else
                {
                    result = ultimoCodigoMaisUm;
                    return result;
                }
            }
            else
            {
                // Splits a code such as "A0042" into its first character "A" and the four
                // characters after it, "0042".
                var letra = Strings.Left(ultimoCodigo.Trim(), 1);
                var nroCodigo = ultimoCodigo.Substring(1, 4);

                // A letter-prefixed code needs a letter first and no letters in the other four
                // characters; anything else falls through to the numeric branch.
                bool exisSomenteLetra = letra.Where(c => char.IsLetter(c)).Count() > 0;
                bool exisSomenteNumero = nroCodigo.Where(c => char.IsLetter(c)).Count() <= 0;

                if (exisSomenteLetra & exisSomenteNumero)
                {
                    // Example: "A0042" becomes "A0043", and "B9999" rolls over to "C0001" in the
                    // else branch.
                    if (Conversion.Val(nroCodigo) < 9999)
                    {
                        result = letra + (Conversion.Val(nroCodigo) + 1).ToString().PadLeft(4, '0');
                    }
                    else
                    {
                        if (letra != "Z")
                        {
                            letra = ((char)(Strings.Asc(letra) + 1)).ToString();
                            // T is skipped, so S9999 is followed by U0001. Generated codes
                            // therefore never start with T, the prefix that _IncluirProduto always
                            // replaces with a generated code.
                            letra = Interaction.IIf(letra == "T", "U", letra).ToString();

                            result = letra + "0001";
                        }
                        else
                        {
                            // Z9999 has no following letter, so generation stops with an
                            // exception.
                            throw new Exception("O limite de códigos disponível para o produto foi atingido.");
                        }
                    }
                }
                else
                {
                    // Numeric codes are incremented and left-padded: "00041" becomes "00042".
                    result = (Convert.ToDouble(letra + nroCodigo) + 1).ToString().PadLeft(5, '0');
                }
            }
            return result;
        }
        /// <summary>
        /// Writes one LogOperacao row for the product, taking its OID from obterProximoOid when
        /// given and from GerarOid for LogOperacao otherwise. An empty operation defaults to "I".
        /// "I" and "A" produce inclusion or alteration texts with the long description,
        /// manufacturer code and reference. Any other code produces an exclusion text without them.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, string codigoProduto, int oidUsuario, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext, string operacao = "", Func<int> obterProximoOid = null)
        {
            int oidLog = obterProximoOid != null ? obterProximoOid() : new GerarOid().Executar<LogOperacao>(dbContext);
            string codigoOperacao = String.Empty;
            if (operacao != String.Empty)
                codigoOperacao = operacao;
            else
                codigoOperacao = "I";

            var textoReferencia = (codigoOperacao == "I") ? "Inclusão do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">, Fabricante -<" + dados.CodigoProdutoNoFabricante + ">, Referencia - <" + Referencia + ">" :
                (codigoOperacao == "A") ? "Alteração do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">, Fabricante -<" + dados.CodigoProdutoNoFabricante + ">, Referencia - <" + Referencia + ">" :
                "Exclusão do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">";

            // The filial code comes from the same user data lookup that validation uses, and Data
            // comes from the database clock through ObterDataHoraBD.
            LogOperacao Log = new LogOperacao()
            {
                Oid = oidLog,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext!),
                UsuarioOid = oidUsuario,
                CodigoOperacao = codigoOperacao,
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = textoReferencia,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = "API",
                HistoricoAlteracao = string.Empty
            };

            dbContext!.Add(Log!);
            dbContext.SaveChanges();

            return true;
        }

        /// <summary>
        /// Finds a filial by its code through MemoizeOneArgument, keyed on the code and context
        /// pair, and returns null when none exists. Validation checks for that null before
        /// _IncluirProduto reads the Oid.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Filial> _ObterFilial = new MemoizeOneArgument<(string, EnterpriseDBContext), Filial>(input => input.Item2.Filiais
                                                                                                .Where(i => i.CodigoFilial == input.Item1).SingleOrDefault()).Memoize();

        /// <summary>
        /// Finds a fiscal classification by code, or null when absent. Validation requires a match,
        /// and _IncluirProduto then reads ClassificacaoFiscalCompleta from the same lookup.
        /// </summary>
        private Func<(string, EnterpriseDBContext), ClassificacaoFiscal?> _ObterClassificacaoFiscal = new MemoizeOneArgument<(string, EnterpriseDBContext), ClassificacaoFiscal?>(input => input.Item2.ClassificacoesFiscais
                                                                                                .Where(x => x.CodigoClassificacaoFiscal == input.Item1)
                                                                                                .SingleOrDefault()).Memoize();

        /// <summary>
        /// Reads a parameter value through ObterParametros by internal name and item OID; the OID
        /// is a category, company or filial OID depending on the caller. An error status throws
        /// with the parameter name and message, which Executar converts into an error result.
        /// Otherwise the raw Valor goes back to callers, which compare it with "S" or "R".
        /// </summary>
        private Func<(string, int, EnterpriseDBContext), string> _ObterValorParametro = new MemoizeOneArgument<(string, int, EnterpriseDBContext), string>(input =>
        {
            var obterParametrosInput = new Parametro.ObterParametroInput
            {
                NomeInterno = input.Item1,
                OidItem = input.Item2
            };

            var resultadoUtilizaCampoOrigemAtualizadoConformeSefaz =
                new Parametro.ObterParametros().Executar(obterParametrosInput, input.Item3, true);

            if (resultadoUtilizaCampoOrigemAtualizadoConformeSefaz.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao obter parâmetro ({input.Item1}): {resultadoUtilizaCampoOrigemAtualizadoConformeSefaz.Erro.Mensagem}");
            }

            return resultadoUtilizaCampoOrigemAtualizadoConformeSefaz.Resultado.Valor;

        }).Memoize();

        /// <summary>
        /// Loads user data by OID through MemoizeOneArgument. Callers read Resultado for
        /// OidEmpresa, OidFilial and CodigoFilial without checking the status.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input => new ObterDadosUsuario().Executar(input.Item1, input.Item2)).Memoize();

    }
}
