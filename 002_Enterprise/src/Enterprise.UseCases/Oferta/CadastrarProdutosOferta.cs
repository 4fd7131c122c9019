/*
 * Validates a batch of products and adds them to an existing promotion (oferta). Executar opens a
 * transaction, runs _ExecutarValidacoes and, only when every check passes, calls
 * _ContinuarAposValidacoes; it then commits or rolls back according to the returned status.
 * Validation first loads the promotion, branch parameters and product lookups, and runs raw SQL to
 * find other promotions that overlap in period, branch, payment plan and clients. All of these
 * results feed one PipelineValidacoes. Insertion holds a "##OFERTA##" unique-key row while each
 * ProdutoPromocao is built and saved, writes an operation log, and deletes the key in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.DTOs;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Classe para adicionar os produtos à oferta.
    /// </summary>
    public class CadastrarProdutosOferta : ICadastrarProdutosOferta
    {
        private Log log = new Log(nameof(CadastrarProdutosOferta));
        /// <summary>
        /// Yields true only when the branch parameter
        /// OFERTA_VALOR_DIFERENCIADO_QUANTIDADE_VENDIDA_ATACADO, after trimming, is exactly "S".
        /// The lookup is wrapped in MemoizeOneArgument, with the branch oid and the context
        /// together as its single tuple input, and it is held in an instance field.
        /// </summary>
        private Func<(int OidFilialUsuario, EnterpriseDBContext dbContext), bool>
            _ObterParametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado =
                new MemoizeOneArgument<(int OidFilialUsuario, EnterpriseDBContext dbContext), bool>(input =>
                {
                    const string nomeInternoParametro = "OFERTA_VALOR_DIFERENCIADO_QUANTIDADE_VENDIDA_ATACADO";

                    const string valorPadraoTrue = "S";

                    // Every link in the chain is null-propagated, so a missing result, output or
                    // ValorTexto gives null, and null never equals "S". The parameter is then read
                    // as off.
                    var parametroOfertaValorDiferenciadoQuantidadeVendidaAtacado = new ObterParametros()
                        .Executar(new ObterParametroInput
                        {
                            NomeInterno = nomeInternoParametro,
                            OidItem = input.OidFilialUsuario,
                        }, input.dbContext, true)?.Resultado?.ValorTexto?.Trim();

                    return parametroOfertaValorDiferenciadoQuantidadeVendidaAtacado == valorPadraoTrue;
                }).Memoize();


        public ResultadoValidacao<List<CadastrarProdutosOfertaInput>> _ExecutarValidacoes(List<CadastrarProdutosOfertaInput> dados, EnterpriseDBContext dbContext)
        {
            // Takes the branch from the first item, or 0 when the list is empty. All items are
            // assumed to share that branch; the later checks also read dados[0].
            var parametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado =
                _ObterParametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado.Invoke((dados.FirstOrDefault()?.OidFilialUsuario ?? 0, dbContext));

            // Applies only when the promotion has a PromocaoCliente row and is flagged
            // PermitidoEcommerce == 1. In that case, every discount percentage already stored for
            // the promotion and every one sent in the input together must collapse to a single
            // value. The lambda parameter hides the outer dados but receives the same list at its
            // call site.
            var _validaProdutosOfertaClienteAssociadoEcommercePercentualIgual = new Func<List<CadastrarProdutosOfertaInput>, bool>(dados =>
            {
                var promocaoCliente = dbContext.PromocoesCliente
                    .FirstOrDefault(pc =>
                        pc.Promocao.PermitidoEcommerce == 1 && pc.Promocao.Oid == dados[0].OidOferta);

                // Null here means no client-associated e-commerce promotion was found, and the
                // check then passes outright.
                var percentualDescontosNoBancoDeDados = promocaoCliente != null
                    ? dbContext.ProdutosPromocao
                        .Where(pp => pp.OidPromocao == promocaoCliente.OidPromocao)
                        .Select(x => x.PercentualDesconto)
                        .Distinct()
                        .ToList()
                    : null;

                var percentualDescontosNaOfertaInformada = dados.Select(d => d.PercentualDesconto).Distinct().ToList();

                // Example: stored {10} and input {10} give a union of 1, which passes. Input {10,
                // 15} gives 2, which fails. Stored rows absent but input {10, 15} also gives 2,
                // which fails.
                var resultadoAgregado = percentualDescontosNoBancoDeDados is not null
                    ? percentualDescontosNoBancoDeDados.Union(percentualDescontosNaOfertaInformada).Distinct().Count()
                    : default;

                return percentualDescontosNoBancoDeDados is null || resultadoAgregado == 1;
            });

            // Looks up other promotions that already offer codigoProduto with stock left and
            // conflict with promotion oidPromocao. A conflict means at least one shared branch, at
            // least one shared payment plan, the same ClienteCadastrado flag, and overlapping
            // dates and times. It returns (found, first promotion name, product code, lot) from
            // the first row.
            var _ExistePromocaoMesmoPeriodoProdutoFilialAreaVenda = new Func<string, int, Tuple<bool, string, string, string>>(
                (codigoProduto, oidPromocao) =>
                {
                    // When the target promotion has associated clients, the SQL below adds a
                    // PromocaoCliente join and requires at least one client in common.
                    var parametroClienteAssociado = dbContext.PromocoesCliente.Any(pc =>
                            pc.OidPromocao == oidPromocao);


                    // When the target promotion is flagged VendaIdentificada = 1, only other
                    // identified promotions count as conflicts. When it is neither identified nor
                    // client-associated, identified promotions and client-associated promotions
                    // are excluded.
                    var identificadoPelaFilial = dbContext.Promocoes
                        .SingleOrDefault(p => p.Oid == oidPromocao)?.VendaIdentificada == 1;

                    // {0} and {1} are FromSqlRaw placeholders, filled from oidPromocao and
                    // codigoProduto as parameters. The first SELECT reads the target period and
                    // builds full datetimes, where a null time counts as midnight. The date test
                    // catches any overlap: with a target of 1–10 and another promotion of 5–15,
                    // @Termino falls between 5 and 15. A promotion with no times passes the time
                    // test; otherwise, one of the datetime overlap forms must hold.
                    var sql = @"
              DECLARE @oidPromocao int = {0};
              DECLARE @codigoProduto nvarchar (5) = {1};

              DECLARE @Inicio DATE;
              DECLARE @Termino DATE;
              DECLARE @HorarioInicio TIME;
              DECLARE @HorarioTermino TIME;
              DECLARE @InicioCompleto DATETIME;
              DECLARE @TerminoCompleto DATETIME;

              SELECT
                  @Inicio = INICIO,
                  @Termino = TERMINO,
                  @HorarioInicio = HORARIOINICIO,
                  @HorarioTermino = HORARIOTERMINO,
                  @InicioCompleto = CAST(CAST(INICIO AS DATE) AS DATETIME) + CAST(ISNULL(HORARIOINICIO, '00:00:00') AS DATETIME),
                  @TerminoCompleto = CAST(CAST(TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(HORARIOTERMINO, '00:00:00') AS DATETIME)
              FROM Promocao
              WHERE OID = @oidPromocao;

              SELECT IT.Nome AS NomeOferta, PP.CODIGOEXTERNO1 AS CodigoProduto, LP.LOTEINTERNO AS LoteInterno
              FROM Promocao P
                  INNER JOIN Item IT ON P.OID = IT.OID
                  INNER JOIN ProdutoPromocao PP ON P.OID = PP.rPromocao
                  INNER JOIN PromocaoPlano PromoP ON PP.rPromocao = PromoP.rPromocao
                  INNER JOIN ItemAutorizado IA ON PP.rPromocao = IA.rItem
                  INNER JOIN FilialCad FC ON IA.rPessoa = FC.OID" +
                  (parametroClienteAssociado ? $@"
            INNER JOIN PromocaoCliente PromoC ON PromoC.rPromocao = PP.rPromocao" : string.Empty) +
                  @"
              LEFT JOIN LOTEPROMOCAO LP ON LP.RPROMOCAO = PP.RPROMOCAO AND LP.CodPro = PP.CodigoExterno1
              WHERE P.OID <> @oidPromocao
                  AND IA.RPESSOA IN (SELECT RPESSOA FROM ItemAutorizado WHERE RITEM = @oidPromocao)
                  AND PromoP.rPlanoDePagamento IN (SELECT RPLANODEPAGAMENTO FROM PromocaoPlano WHERE RPROMOCAO = @oidPromocao)
                  AND ISNULL(P.ClienteCadastrado, 0) = (SELECT ClienteCadastrado FROM Promocao WHERE OID = @oidPromocao)
                  AND (PP.QtdeOfertada - (ISNULL(PP.QtdeReservada, 0) + ISNULL(PP.QtdeVendida, 0))) > 0
                  AND PP.CodigoExterno1 = @codigoProduto
                  AND ((@Inicio BETWEEN P.Inicio AND P.Termino) OR
                      (@Termino BETWEEN P.Inicio AND P.Termino) OR
                      (P.Inicio BETWEEN @Inicio AND @Termino) OR
                      (P.Termino BETWEEN @Inicio AND @Termino))
                  AND ((P.HORARIOINICIO IS NULL AND P.HORARIOTERMINO IS NULL)
                      OR (@TerminoCompleto BETWEEN CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME)
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME))
                      OR (@InicioCompleto BETWEEN CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME)
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME))
                      OR (CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME) >= @InicioCompleto
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME) <= @TerminoCompleto))"
                  + (parametroClienteAssociado ? @"
              AND PromoC.oidCliente IN (SELECT OIDCLIENTE FROM PromocaoCliente WHERE RPROMOCAO = @oidPromocao)" : string.Empty) +
                  (identificadoPelaFilial ? @"
                  AND P.VENDAIDENTIFICADA = 1" : !parametroClienteAssociado ? @"
                  AND NOT (P.VENDAIDENTIFICADA = 1 OR EXISTS(SELECT 1 FROM PromocaoCliente PRC WHERE PRC.rPromocao = P.OID))" : "") +
                  @"
              GROUP BY IT.Nome, PP.CODIGOEXTERNO1, LP.LOTEINTERNO
              ORDER BY IT.Nome;";

                    // Maps the raw rows onto PromocaoResultDTO. GROUP BY collapses duplicate name,
                    // code and lot combinations produced by the joins.
                    var produtos = dbContext.Set<PromocaoResultDTO>().FromSqlRaw(sql, oidPromocao, codigoProduto).ToList();

                    // Item1 is true when any conflicting row exists. Items 2 to 4 come from the
                    // first row, ordered by promotion name, or are empty strings when there is
                    // none.
                    return new Tuple<bool, string, string, string>(produtos.Count > 0, produtos.FirstOrDefault()?.NomeOferta ?? string.Empty, produtos.FirstOrDefault()?.CodigoProduto ?? string.Empty, produtos.FirstOrDefault()?.LoteInterno ?? string.Empty);
                });

            // Same conflict search as above, used for promotions allowed on e-commerce. It has no
            // PromocaoPlano join and no payment-plan filter, so a conflict does not require a
            // shared payment plan. The branch, client, quantity, period and identification rules
            // are the same.
            var _ExistePromocaoMesmoPeriodoProdutoFilialAreaVendaECommerce = new Func<string, int, Tuple<bool, string, string, string>>(
                (codigoProduto, oidPromocao) =>
                {
                    var parametroClienteAssociado = dbContext.PromocoesCliente.Any(pc =>
                            pc.OidPromocao == oidPromocao);

                    var identificadoPelaFilial = dbContext.Promocoes
                        .SingleOrDefault(p => p.Oid == oidPromocao)?.VendaIdentificada == 1;

                    // Keep this query in step with the one above. The only intended difference is
                    // the missing PromocaoPlano join and payment-plan condition.
                    var sql = @"
              DECLARE @oidPromocao int = {0};
              DECLARE @codigoProduto nvarchar (5) = {1};

              DECLARE @Inicio DATE;
              DECLARE @Termino DATE;
              DECLARE @HorarioInicio TIME;
              DECLARE @HorarioTermino TIME;
              DECLARE @InicioCompleto DATETIME;
              DECLARE @TerminoCompleto DATETIME;

              SELECT
                  @Inicio = INICIO,
                  @Termino = TERMINO,
                  @HorarioInicio = HORARIOINICIO,
                  @HorarioTermino = HORARIOTERMINO,
                  @InicioCompleto = CAST(CAST(INICIO AS DATE) AS DATETIME) + CAST(ISNULL(HORARIOINICIO, '00:00:00') AS DATETIME),
                  @TerminoCompleto = CAST(CAST(TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(HORARIOTERMINO, '00:00:00') AS DATETIME)
              FROM Promocao
              WHERE OID = @oidPromocao;

              SELECT IT.Nome AS NomeOferta, PP.CODIGOEXTERNO1 AS CodigoProduto, LP.LOTEINTERNO AS LoteInterno
              FROM Promocao P
                  INNER JOIN Item IT ON P.OID = IT.OID
                  INNER JOIN ProdutoPromocao PP ON P.OID = PP.rPromocao
                  INNER JOIN ItemAutorizado IA ON PP.rPromocao = IA.rItem
                  INNER JOIN FilialCad FC ON IA.rPessoa = FC.OID" +
                  (parametroClienteAssociado ? $@"
            INNER JOIN PromocaoCliente PromoC ON PromoC.rPromocao = PP.rPromocao" : string.Empty) + @"
              LEFT JOIN LOTEPROMOCAO LP ON LP.RPROMOCAO = PP.RPROMOCAO AND LP.CodPro = PP.CodigoExterno1
              WHERE P.OID <> @oidPromocao
                  AND IA.RPESSOA IN (SELECT RPESSOA FROM ItemAutorizado WHERE RITEM = @oidPromocao)
                  AND ISNULL(P.ClienteCadastrado, 0) = (SELECT ClienteCadastrado FROM Promocao WHERE OID = @oidPromocao)
                  AND (PP.QtdeOfertada - (ISNULL(PP.QtdeReservada, 0) + ISNULL(PP.QtdeVendida, 0))) > 0
                  AND PP.CodigoExterno1 = @codigoProduto
                  AND ((@Inicio BETWEEN P.Inicio AND P.Termino) OR
                      (@Termino BETWEEN P.Inicio AND P.Termino) OR
                      (P.Inicio BETWEEN @Inicio AND @Termino) OR
                      (P.Termino BETWEEN @Inicio AND @Termino))
                  AND ((P.HORARIOINICIO IS NULL AND P.HORARIOTERMINO IS NULL)
                      OR (@TerminoCompleto BETWEEN CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME)
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME))
                      OR (@InicioCompleto BETWEEN CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME)
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME))
                      OR (CAST(CAST(P.INICIO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOINICIO, '00:00:00') AS DATETIME) >= @InicioCompleto
                          AND CAST(CAST(P.TERMINO AS DATE) AS DATETIME) + CAST(ISNULL(P.HORARIOTERMINO, '00:00:00') AS DATETIME) <= @TerminoCompleto))"
                  + (parametroClienteAssociado ? @"
              AND PromoC.oidCliente IN (SELECT OIDCLIENTE FROM PromocaoCliente WHERE RPROMOCAO = @oidPromocao)" : string.Empty) +
                  (identificadoPelaFilial ? @"
                  AND P.VENDAIDENTIFICADA = 1" : !parametroClienteAssociado ? @"
                  AND NOT (P.VENDAIDENTIFICADA = 1 OR EXISTS(SELECT 1 FROM PromocaoCliente PRC WHERE PRC.rPromocao = P.OID))" : "") +
                  @"
              GROUP BY IT.Nome, PP.CODIGOEXTERNO1, LP.LOTEINTERNO
              ORDER BY IT.Nome;";

                    var produtos = dbContext.Set<PromocaoResultDTO>().FromSqlRaw(sql, oidPromocao, codigoProduto).ToList();

                    return new Tuple<bool, string, string, string>(produtos.Count > 0, produtos.FirstOrDefault()?.NomeOferta ?? string.Empty, produtos.FirstOrDefault()?.CodigoProduto ?? string.Empty, produtos.FirstOrDefault()?.LoteInterno ?? string.Empty);
                });

            // Only acts when PercentualDesconto is zero. It then derives the percentage from the
            // product's PrecoVenda and the item's PrecoOferta and requires it to be from 0 to 100.
            // Example: PrecoVenda 50 and PrecoOferta 40 give 20, which passes. PrecoOferta 60
            // gives -20, which fails.
            var _validaPercentualDescontoQuandoInformadoNulo = new Func<CadastrarProdutosOfertaInput, bool>(item =>
            {
                var produto = dbContext.Produtos.FirstOrDefault(p => p.Codigo == item.CodigoProduto) ?? default;

                if (item.PercentualDesconto == default(decimal))
                {
                    var precoOriginal = produto.PrecoVenda;

                    var precoComDesconto = item.PrecoOferta;

                    // PrecoOferta 0 gives exactly 100, which still passes here. The per-item
                    // checks below decide separately whether a price or a percentage is required.
                    var percentualDesconto = ((precoOriginal - precoComDesconto) / precoOriginal) * 100;

                    return percentualDesconto >= 0 && percentualDesconto <= 100;
                }

                return true;
            });

            // Reads dados[0] without a guard, so this point needs a non-empty list. Any exception
            // is turned into a result by the catch in Executar.
            var oferta = _ObterOferta((dados[0].OidOferta, dbContext));

            // Loads the LISTA_OFERTA_POR_AREA_DE_VENDAS parameter for the first item's branch. The
            // pipeline rejects the whole batch when its trimmed Valor is "S".
            var parametroListaOfertaPorAreaDeVendas = _ObterParametroListaOfertaPorAreaDeVendas((dados[0].OidFilialUsuario, dbContext));

            // Runs one existence query per input item and collects the codes with no Produtos row.
            var produtosNaoCadastrados = dados.Where(p => !dbContext.Produtos.Any(i => i.Codigo == p.CodigoProduto)).Select(p => p.CodigoProduto).ToList();

            // Example: codes [A, B, A] group to A:2 and B:1, so only [A] is reported.
            var produtosDuplicados = dados
                .Select(p => p.CodigoProduto)
                .ToList()
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            // Codes already linked to this same promotion through ProdutosPromocao.CodigoExterno1.
            // Re-adding them is rejected.
            var produtosFazemParteOferta = dados.Where(p => dbContext.ProdutosPromocao.Any(i => i.CodigoExterno1 == p.CodigoProduto
                && p.OidOferta == i.OidPromocao)).Select(p => p.CodigoProduto).ToList();

            // Only checks for null. An empty or blank string still counts as present here.
            var existeCodigoProduto = dados.All(item => item.CodigoProduto != default);

            // Built only for promotions whose PermitidoEcommerce equals its default, and only when
            // every code is present and registered; otherwise it stays null. Select is deferred,
            // so the raw SQL runs each time this sequence is enumerated, once below and once more
            // while building the message.
            var verificaPromocaoMesmoPeriodoProdutoFilialAreaVenda =
                (oferta != default && oferta.PermitidoEcommerce == default) && existeCodigoProduto && produtosNaoCadastrados.Count <= 0 ?
                    dados.Select(item => _ExistePromocaoMesmoPeriodoProdutoFilialAreaVenda(item.CodigoProduto, dados[0].OidOferta)) : default;

            // Same as above for promotions with PermitidoEcommerce == 1, using the variant without
            // the payment-plan filter.
            var verificaPromocaoMesmoPeriodoProdutoFilialAreaVendaECommerce =
                (oferta != default && oferta.PermitidoEcommerce == 1) && existeCodigoProduto && produtosNaoCadastrados.Count <= 0 ?
                    dados.Select(item => _ExistePromocaoMesmoPeriodoProdutoFilialAreaVendaECommerce(item.CodigoProduto, dados[0].OidOferta)) : default;

            // Repeats the guard conditions, so the && chain short-circuits before a null sequence
            // could be enumerated. The flag is true when at least one product has a conflict.
            var existePromocaoMesmoPeriodoProduto = (oferta != default && oferta.PermitidoEcommerce == default) && existeCodigoProduto && produtosNaoCadastrados.Count <= 0 && verificaPromocaoMesmoPeriodoProdutoFilialAreaVenda.Where(resultado => resultado.Item1).FirstOrDefault() != default;

            var existePromocaoMesmoPeriodoProdutoECommerce = (oferta != default && oferta.PermitidoEcommerce == 1) && existeCodigoProduto && produtosNaoCadastrados.Count <= 0 && verificaPromocaoMesmoPeriodoProdutoFilialAreaVendaECommerce.Where(resultado => resultado.Item1).FirstOrDefault() != default;

            // Collects each conflict as " [code | promotion name],". Item3 is the product code and
            // Item2 the promotion name. Two hits give " [P1 | Oferta X], [P2 | Oferta Y]," and the
            // trailing comma is trimmed below.
            var msgOfertasExistentes = (oferta != default && oferta.PermitidoEcommerce == default) && existeCodigoProduto && !(produtosNaoCadastrados.Count > 0) && existePromocaoMesmoPeriodoProduto ?
                                            verificaPromocaoMesmoPeriodoProdutoFilialAreaVenda.
                                            Where(resultado => resultado.Item1).
                                            Aggregate(string.Empty, (acc, cur) => acc + $" [{cur.Item3} | {cur.Item2}],") : default;

            var msgOfertasExistentesECommerce = (oferta != default && oferta.PermitidoEcommerce == 1) && existeCodigoProduto && !(produtosNaoCadastrados.Count > 0) && existePromocaoMesmoPeriodoProdutoECommerce ?
                                            verificaPromocaoMesmoPeriodoProdutoFilialAreaVendaECommerce.
                                            Where(resultado => resultado.Item1).
                                            Aggregate(string.Empty, (acc, cur) => acc + $" [{cur.Item3} | {cur.Item2}],") : default;



            // Removes only the final comma left by Aggregate, so the message ends in "]" before
            // the pipeline text appends its period.
            if (!string.IsNullOrWhiteSpace(msgOfertasExistentes) && msgOfertasExistentes.EndsWith(","))
            {
                msgOfertasExistentes = msgOfertasExistentes.Substring(0, msgOfertasExistentes.Length - 1);
            }

            if (!string.IsNullOrWhiteSpace(msgOfertasExistentesECommerce) && msgOfertasExistentesECommerce.EndsWith(","))
            {
                msgOfertasExistentesECommerce = msgOfertasExistentesECommerce.Substring(0, msgOfertasExistentesECommerce.Length - 1);
            }



            // Checks are added in this order with their messages, and each lambda reads values
            // computed above. The branch-authorization test queries ItensAutorizados inside its
            // lambda, so it runs only when the pipeline evaluates it.
            var pipeline = new PipelineValidacoes<List<CadastrarProdutosOfertaInput>>(dados)
                .Adicionar(a => oferta != default, "Oferta não cadastrada.")
                .Adicionar(a => produtosDuplicados.Count == 0, $"Não é permitido informar produtos duplicados: [{string.Join(", ", produtosDuplicados)}]. Operação não permitida.")
                .Adicionar(a => dbContext.ItensAutorizados.Where(x => x.OidItem == dados[0].OidOferta).FirstOrDefault() != null, $"Não existe filial cadastrada para a oferta. Operação não permitida.")
                .Adicionar(a => parametroListaOfertaPorAreaDeVendas.Resultado?.Valor?.Trim() != "S", $"O parâmetro [Utiliza lista de oferta por área de vendas] está ligado na filial {dados[0].OidFilialUsuario}. Operação não permitida.")
                .Adicionar(a => existeCodigoProduto, "Obrigatório informar Código Produto.")
                .Adicionar(a => produtosNaoCadastrados.Count <= 0, $"Produto [{string.Join(", ", produtosNaoCadastrados)}] não cadastrado.")
                .Adicionar(a => produtosFazemParteOferta.Count <= 0, $"Produto [{string.Join(", ", produtosFazemParteOferta)}] já faz parte da oferta.")
                .Adicionar(a => _validaProdutosOfertaClienteAssociadoEcommercePercentualIgual(dados), $"Não é permitido produtos com percentual de desconto diferente para ofertas que possuem cliente associado e definida para envio para ecommerce.")
                .Adicionar(a => !existePromocaoMesmoPeriodoProduto, $"Os produtos a seguir já foram cadastrados em outra oferta na mesma condição de pagamento, na mesma filial, para o mesmo cliente, dentro do mesmo período de validade: [Produto | Oferta]:{msgOfertasExistentes}.")
                .Adicionar(a => !existePromocaoMesmoPeriodoProdutoECommerce, $"Os produtos a seguir já foram cadastrados em outra oferta na mesma condição de pagamento, na mesma filial, para o mesmo cliente, dentro do mesmo período de validade: [Produto | Oferta]:{msgOfertasExistentesECommerce}.");

            // Adds one block of checks per item, each message prefixed with its code. Normal
            // fields need QuantidadeOfertada with exactly one of PrecoOferta and
            // PercentualDesconto. Wholesale fields need QuantidadeAtacado with exactly one of
            // PrecoAtacado and PercentualDescontoAtacado. Quantities allow 3 decimal places,
            // prices and percentages 2.
            dados.ForEach(item =>
            {
                // The multiple-of-minimum test skips when the code is blank, the promotion is
                // missing, the quantity is zero or the minimum is zero. Example: a minimum of 6
                // accepts 12 (remainder 0) and rejects 10 (remainder 4). Those messages are passed
                // as lambdas, not as built strings. The wholesale checks use the non-short-circuit
                // | on bools, which gives the same truth value as ||.
                pipeline
                .Adicionar(a => item.QuantidadeAtacado > decimal.Zero || item.QuantidadeOfertada > decimal.Zero, $"Produto [{item.CodigoProduto}]: Pelo menos uma das quantidades deve ser informada (QuantidadeOfertada e/ou QuantidadeAtacado). Se QuantidadeOfertada for informado PrecoOferta OU PercentualDesconto deve ser informado. Se QuantidadeAtacado for informado PrecoAtacado OU PercentualDesconto deve ser PercentualDescontoAtacado. Observação: QuantidadeAtacado, só pode ser informado quando o parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] estiver ativado (= 'S').")

                .Adicionar(a => item.QuantidadeOfertada >= decimal.Zero, $"Produto [{item.CodigoProduto}]: QuantidadeOfertada não pode ser um valor negativo.")
                .Adicionar(a => item.QuantidadeOfertada > decimal.Zero ? ValidadorDecimais._(item.QuantidadeOfertada, casasDecimais: 3) : true, $"Produto [{item.CodigoProduto}]: QuantidadeOfertada deve ter no máximo 3 casas decimais.")
                .Adicionar(a => item.QuantidadeOfertada > decimal.Zero ? (item.PrecoOferta > decimal.Zero && item.PercentualDesconto == decimal.Zero) || (item.PrecoOferta == decimal.Zero && item.PercentualDesconto > decimal.Zero) : true, $"Produto [{item.CodigoProduto}]: Se QuantidadeOfertada for informado (maior que 0), PrecoOferta OU PercentualDesconto (SOMENTE UM DELES) deve ser informado com valor maior que 0.")
                .Adicionar(a => item.PrecoOferta >= decimal.Zero, $"Produto [{item.CodigoProduto}]: PrecoOferta não pode ser um valor negativo.")
                .Adicionar(a => item.PrecoOferta >= decimal.Zero ? ValidadorDecimais._(item.PrecoOferta, casasDecimais: 2) : true, $"Produto [{item.CodigoProduto}]: PrecoOferta deve ter no máximo 2 casas decimais.")
                .Adicionar(a => item.PrecoOferta > decimal.Zero ? item.PercentualDesconto == decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Somente um dos campos PrecoOferta ou PercentualDesconto deve ser informado.")
                .Adicionar(a => item.PrecoOferta > decimal.Zero ? item.QuantidadeOfertada > decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Se PrecoOferta for informado, a QuantidadeOfertada deve ser informada.")
                .Adicionar(a => item.PercentualDesconto >= decimal.Zero && item.PercentualDesconto < 100, $"Produto [{item.CodigoProduto}]: PercentualDesconto deve ser um valor MAIOR ou IGUAL a 0 e MENOR que 100.")
                .Adicionar(a => item.PercentualDesconto >= decimal.Zero ? ValidadorDecimais._(item.PercentualDesconto, casasDecimais: 2) : true, $"Produto [{item.CodigoProduto}]: PercentualDesconto deve ter no máximo 2 casas decimais.")
                .Adicionar(a => item.PercentualDesconto > decimal.Zero ? item.PrecoOferta == decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Somente um dos campos PrecoOferta ou PercentualDesconto deve ser informado.")
                .Adicionar(a => item.PercentualDesconto > decimal.Zero ? item.QuantidadeOfertada > decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Se PercentualDesconto for informado, a QuantidadeOfertada deve ser informada.")
                .Adicionar(mensagem: $"Produto [{item.CodigoProduto}]: O cálculo do Percentual de Desconto com base no valor do Preço da Oferta, teve um resultado fora do intervalo >= 0 e < 100.", validacaoFn: a => _validaPercentualDescontoQuandoInformadoNulo(item))
                .Adicionar(a => (!string.IsNullOrWhiteSpace(item.CodigoProduto) && oferta != default) ? (item.QuantidadeOfertada > decimal.Zero ? (_ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext) > decimal.Zero ? item.QuantidadeOfertada % _ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext) == decimal.Zero : true) : true) : true, a => $"Produto [{item.CodigoProduto}]: Valor de QuantidadeOfertada deve ser multiplo da Venda Mínima [{_ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext)}].")

                .Adicionar(a => (item.QuantidadeAtacado == decimal.Zero | parametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado), $"Produto [{item.CodigoProduto}]: Não pode ser informado valor no campo QuantidadeAtacado quando o parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] está com o valor <> 'S'.")
                .Adicionar(a => (item.PrecoAtacado == decimal.Zero | parametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado), $"Produto [{item.CodigoProduto}]: Não pode ser informado valor no campo PrecoAtacado quando o parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] está com o valor <> 'S'.")
                .Adicionar(a => (item.PercentualDescontoAtacado == decimal.Zero | parametroOfertaValorDiferenciadoQuantidadeVendidaAtacadoAtivado), $"Produto [{item.CodigoProduto}]: Não pode ser informado valor no campo PercentualDescontoAtacado quando o parâmetro [Oferta – Tratar valor diferenciado pela Quantidade vendida (Atacado)?] está com o valor <> 'S'.")
                .Adicionar(a => item.QuantidadeAtacado >= decimal.Zero, $"Produto [{item.CodigoProduto}]: QuantidadeAtacado não pode ser um valor negativo.")
                .Adicionar(a => (item.QuantidadeAtacado == decimal.Zero || ValidadorDecimais._(item.QuantidadeAtacado, casasDecimais: 3)), $"Produto [{item.CodigoProduto}]: QuantidadeAtacado não pode ter um valor com mais de 3 casas decimais.")
                .Adicionar(a => item.QuantidadeAtacado > decimal.Zero ? (item.PrecoAtacado > decimal.Zero && item.PercentualDescontoAtacado == decimal.Zero) || (item.PrecoAtacado == decimal.Zero && item.PercentualDescontoAtacado > decimal.Zero) : true, $"Produto [{item.CodigoProduto}]: Se QuantidadeAtacado for informado (maior que 0), PrecoAtacado OU PercentualDescontoAtacado (SOMENTE UM DELES) deve ser informado com valor maior que 0.")
                .Adicionar(a => item.PrecoAtacado >= decimal.Zero, $"Produto [{item.CodigoProduto}]: PrecoAtacado não pode ser um valor negativo.")
                .Adicionar(a => (item.PrecoAtacado == decimal.Zero || ValidadorDecimais._(item.PrecoAtacado, casasDecimais: 2)), $"Produto [{item.CodigoProduto}]: PrecoAtacado não pode ter um valor com mais de 2 casas decimais.")
                .Adicionar(a => item.PrecoAtacado > decimal.Zero ? item.PercentualDescontoAtacado == decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Somente um dos campos PrecoAtacado ou PercentualDescontoAtacado deve ser informado.")
                .Adicionar(a => item.PrecoAtacado > decimal.Zero ? item.QuantidadeAtacado > decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Se PrecoAtacado for informado, a QuantidadeAtacado deve ser informada.")
                .Adicionar(a => item.PercentualDescontoAtacado >= decimal.Zero && item.PercentualDescontoAtacado < 100, $"Produto [{item.CodigoProduto}]: PercentualDescontoAtacado deve ser um valor MAIOR ou IGUAL a 0 e MENOR que 100.")
                .Adicionar(a => (item.PercentualDescontoAtacado == decimal.Zero || ValidadorDecimais._(item.PercentualDescontoAtacado, casasDecimais: 2)), $"Produto [{item.CodigoProduto}]: PercentualDescontoAtacado não pode ter um valor com mais de 2 casas decimais.")
                .Adicionar(a => item.PercentualDescontoAtacado > decimal.Zero ? item.PrecoAtacado == decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Somente um dos campos PrecoAtacado ou PercentualDescontoAtacado deve ser informado.")
                .Adicionar(a => item.PercentualDescontoAtacado > decimal.Zero ? item.QuantidadeAtacado > decimal.Zero : true, $"Produto [{item.CodigoProduto}]: Se PercentualDescontoAtacado for informado, a QuantidadeAtacado deve ser informada.")
                .Adicionar(a => (!string.IsNullOrWhiteSpace(item.CodigoProduto) && oferta != default) ? (item.QuantidadeAtacado > decimal.Zero ? (_ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext) > decimal.Zero ? item.QuantidadeAtacado % _ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext) == decimal.Zero : true) : true) : true, a => $"Produto [{item.CodigoProduto}]: Valor de QuantidadeAtacado deve ser multiplo da Venda Mínima [{_ObterVendaMinima(oferta.Oid, item.CodigoProduto, dbContext)}].")
                ;
            });

            // Runs the pipeline built above. Its result carries DadosValidos and Mensagem, which
            // Executar reads.
            return pipeline.Executar();
        }

        /// <summary>
        /// Returns the minimum sale quantity used as the divisor in the multiple checks; 0 means no
        /// rule. With exactly one authorized branch row, the branch-level value is used, falling
        /// back to the product's own. With zero or several rows, only the product value is used.
        /// </summary>
        private decimal _ObterVendaMinima(int oidOferta, string codigoProduto, EnterpriseDBContext dbContext)
        {
            var itensAutorizados = dbContext.ItensAutorizados.Where(x => x.OidItem == oidOferta).ToList();

            if (itensAutorizados.Count != 1)
            {
                return _ObterVendaMinimaProduto((codigoProduto, dbContext));
            }

            // Converts the authorized row's OidPessoa into a branch code through
            // _ObterCodigoFilial, which throws when no Filiais row has that Oid.
            return _ObterVendaMinimaProdutoPorFilial((codigoProduto, _ObterCodigoFilial((itensAutorizados[0].OidPessoa, dbContext)), dbContext));
        }

        /// <summary>
        /// Reads VendaMinima from the product's Complemento, returning 0 when it is null or not
        /// positive. It throws when the code has no product or matches several. It is wrapped in
        /// MemoizeOneArgument with the code and context as input.
        /// </summary>
        private Func<(string CodigoProduto, EnterpriseDBContext dbContext), decimal> _ObterVendaMinimaProduto = new MemoizeOneArgument<(string CodigoProduto, EnterpriseDBContext dbContext), decimal>(input =>
        {
            var produto = input.dbContext.Produtos.Include(x => x.Complemento).SingleOrDefault(x => x.Codigo == input.CodigoProduto) ?? throw new Exception($"Produto {input.CodigoProduto} não encontrado.");

            input.dbContext.DisposeEntity(produto);

            var vendaMinima = produto.Complemento.VendaMinima;

            // A null or non-positive minimum becomes 0, which the callers treat as "skip the
            // multiple check".
            if (vendaMinima == default || vendaMinima <= 0)
            {
                return default;
            }

            return produto.Complemento.VendaMinima.Value;
        }).Memoize();

        /// <summary>
        /// Prefers the ItemFilialEstoque minimum for the product and branch code. When that is null
        /// or not positive, it falls back to the product Complemento value, and then to 0. It
        /// throws when no single stock row matches.
        /// </summary>
        private Func<(string CodigoProduto, string codigoFilial, EnterpriseDBContext dbContext), decimal> _ObterVendaMinimaProdutoPorFilial = new MemoizeOneArgument<(string CodigoProduto, string codigoFilial, EnterpriseDBContext dbContext), decimal>(input =>
        {
            var itemFilialEstoque = input.dbContext.ItensFiliaisEstoque.Include(x => x.Produto).ThenInclude(x => x.Complemento).Include(x => x.Filial).SingleOrDefault(x => x.Produto.Codigo == input.CodigoProduto && x.Filial.CodigoFilial == input.codigoFilial) ?? throw new Exception($"ItemFilialEstoque do Produto {input.CodigoProduto} não encontrado para filial {input.codigoFilial}");

            input.dbContext.DisposeEntity(itemFilialEstoque);

            // Example: a branch value of 0 with a product value of 6 gives 6. A branch value of 4
            // gives 4, whatever the product value is.
            if (itemFilialEstoque.VendaMinima == default || itemFilialEstoque.VendaMinima <= 0)
            {
                var vendaMinimaProduto = itemFilialEstoque.Produto.Complemento.VendaMinima;

                if (vendaMinimaProduto == default || vendaMinimaProduto <= 0)
                {
                    return default;
                }

                return vendaMinimaProduto.Value;
            }

            return itemFilialEstoque.VendaMinima.Value;
        }).Memoize();

        /// <summary>
        /// Loads the target promotion by Oid, giving null when it is absent. The first pipeline
        /// check turns that null into "Oferta não cadastrada."
        /// </summary>
        private Func<(int OidOferta, EnterpriseDBContext dbContext), Promocao> _ObterOferta = new MemoizeOneArgument<(int OidOferta, EnterpriseDBContext dbContext), Promocao>(input =>
        {
            var oferta = input.dbContext.Promocoes.Where(x => x.Oid == input.OidOferta).SingleOrDefault();

            return oferta;
        }).Memoize();

        /// <summary>
        /// The tuple member is named OidOferta, but the value is used as a Filiais Oid; the caller
        /// passes an authorized person oid. It returns that branch's CodigoFilial or throws when
        /// none is found.
        /// </summary>
        private Func<(int OidOferta, EnterpriseDBContext dbContext), string> _ObterCodigoFilial = new MemoizeOneArgument<(int OidOferta, EnterpriseDBContext dbContext), string>(input =>
        {
            var codigoFilial = input.dbContext.Filiais.Where(x => x.Oid == input.OidOferta).SingleOrDefault()?.CodigoFilial;

            if (codigoFilial is null)
            {
                throw new Exception($"Filial {input.OidOferta} não encontrada.");
            }

            return codigoFilial;
        }).Memoize();

        /// <summary>
        /// Returns the whole ResultadoOperacao from ObterParametros for
        /// LISTA_OFERTA_POR_AREA_DE_VENDAS. The pipeline inspects Resultado?.Valor, so a failed or
        /// empty lookup is read as not "S".
        /// </summary>
        private Func<(int OidFilialUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroListaOfertaPorAreaDeVendas =
        new MemoizeOneArgument<(int OidFilialUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input =>
        {
            var obterParametroInput = new ObterParametroInput
            {
                NomeInterno = "LISTA_OFERTA_POR_AREA_DE_VENDAS",
                OidItem = input.OidFilialUsuario
            };

            var parametroListaOfertaPorAreaDeVendas = new ObterParametros().Executar(obterParametroInput, input.dbContext, true);

            return parametroListaOfertaPorAreaDeVendas;
        }).Memoize();

        /// <param name="filtros">Dados para serem inseridos.</param>
        /// <param name="dbContext">Contexto de acesso ao banco de dados.</param>
        /// <param name="transactionContext">Contexto de controle de transação com o banco de dados.</param>
        /// <returns>Resultado da operação.</returns>
        public ResultadoOperacao<CadastrarProdutosOfertaOutput> Executar(List<CadastrarProdutosOfertaInput> filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // A null list is replaced by an empty one before anything runs. Any exception thrown
            // in validation or insertion, including on an empty list, ends in the catch below with
            // a rollback.
            try
            {
                // Acertando nulo
                filtros = filtros ?? new List<CadastrarProdutosOfertaInput>();

                // Applies to every command run through this context, including the per-product raw
                // SQL and the per-row inserts.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // The transaction starts before validation, so the checks and the inserts run
                // inside it. Each path below must end it by Commit or Rollback.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // On failed validation, the combined pipeline message fills the %mensagem slot of
                // error E000A, and nothing is inserted.
                ResultadoOperacao<CadastrarProdutosOfertaOutput> resultado = resultadoValidacao.DadosValidos
                            ? _ContinuarAposValidacoes(filtros, dbContext, transactionContext)
                            : new ResultadoOperacao<CadastrarProdutosOfertaOutput>
                            {
                                Resultado = default,
                                Status = StatusOperacao.ERRO,
                                Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                            };

                // The decision rests only on Status. A log failure reported by
                // _ContinuarAposValidacoes with status ERRO also undoes the inserted products.
                if (resultado.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                // Retornando
                return resultado;
            }
            catch (Exception e)
            {
                // Builds the error result from the exception so the caller gets a
                // ResultadoOperacao instead of an exception.
                var retorno = Utils.ObterResultadoOperacaoParaExcecao<CadastrarProdutosOfertaOutput>.Obter(e);

                log.Error($"Erro ao obter cadastrar Formas de Pagamento Oferta {filtros}: {retorno.Erro.Mensagem}");

                log.Info("Rollback transaction");

                transactionContext.Rollback();

                return retorno;
            }
        }

        /// <summary>
        /// Método que processa a operação depois de validada.
        /// </summary>
        /// <param name="dados">Dados para serem inseridos.</param>
        /// <param name="dbContext">Contexto de acesso ao banco de dados.</param>
        /// <param name="transactionContext">Contexto de controle de transação com o banco de dados.</param>
        /// <returns>Resultado da operação.</returns>
        public ResultadoOperacao<CadastrarProdutosOfertaOutput> _ContinuarAposValidacoes(List<CadastrarProdutosOfertaInput> dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The "##OFERTA##" + oid row in ChavesUnicas acts as a per-promotion lock. If it
            // already exists, another insertion for this promotion holds it and this call stops.
            var chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + dados[0].OidOferta + "").SingleOrDefault();

            // This return sits outside the try, so the finally below does not run and the other
            // holder's key is left alone.
            if (chaveUnica != default)
            {
                return new ResultadoOperacao<CadastrarProdutosOfertaOutput>
                {
                    Resultado = default,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = $"Oferta [{dados[0].OidOferta}] já em uso."
                    },
                    Status = StatusOperacao.ERRO
                };
            }

            // Inside this try the key is created and the rows are inserted. The finally deletes
            // the key on success, on an error status and on an exception alike.
            try
            {
                // Gerar chave
                new GerarChaveUnica().Executar(dados[0].OidOferta, "##OFERTA##", dbContext, (valorAtual, numeroTentativas) => { return valorAtual; });

                // Cadastrar produtos
                var retorno = _GerarProdutoPromocao(dados, dbContext);

                // Reloads the promotion for the log text and the output. Validation has already
                // confirmed that it exists.
                var oferta = dbContext.Promocoes.Find(dados[0].OidOferta);

                // Caps the name at 100 characters for the Historico text. HistoricoAlteracao is
                // capped below at 254.
                var nomeOferta = oferta.Nome.Length > 100 ? oferta.Nome.Substring(0, 100) : oferta.Nome;

                var historicoAlteracao = $"Inclusão dos produtos [{string.Join(", ", dados.Select(d => d.CodigoProduto))}]";

                // A null HorarioTermino is written as 23:59 in the history. Filial is the code of
                // the first item's branch, and Arquivo names the table that was changed.
                var resultadoLog = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.ATUALIZACAO,
                    Historico = $"Alteração [{nomeOferta}] - {oferta.Inicio:dd/MM/yyyy} {oferta.HorarioInicio} a {oferta.Termino:dd/MM/yyyy} {oferta.HorarioTermino ?? new TimeSpan(23, 59, 00)} V:{ObterVersao._()}",
                    HistoricoAlteracao = historicoAlteracao.Length > 254 ? historicoAlteracao.Substring(0, 254) : historicoAlteracao,
                    Filial = dbContext.Filiais.Find(dados[0].OidFilialUsuario).CodigoFilial,
                    UsuarioOid = dados[0].OidUsuario,
                    Opcao = $"API Enterprise - POST \u200B/api\u200B/ofertas\u200B/{dados[0].OidOferta}\u200B/produtos",
                    Arquivo = "PRODUTOPROM"
                }, dbContext, transactionContext);

                // Resultado is filled only when the log status equals the enum default. Otherwise
                // it stays null, and the log's error and status are passed up for Executar to act
                // on.
                var resultado = new ResultadoOperacao<CadastrarProdutosOfertaOutput>
                {
                    Resultado = resultadoLog.Status == default ? new CadastrarProdutosOfertaOutput
                    {
                        Promocao = oferta,
                        ProdutosPromocao = retorno
                    } : default,
                    Erro = resultadoLog.Erro,
                    Status = resultadoLog.Status
                };

                return resultado;
            }
            catch (Exception)
            {
                // Rethrows unchanged; the finally still removes the key before Executar's catch
                // rolls back.
                throw;
            }
            finally
            {
                // Apagar a chave única
                using (var novaConexao = dbContext.ObterNovo(false))
                {
                    // Looks the key up again through a separate context from ObterNovo, so the
                    // removal goes through that context's own SaveChanges.
                    chaveUnica = novaConexao.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + dados[0].OidOferta + "").SingleOrDefault();

                    // Null when no key row is found, in which case nothing is removed.
                    if (chaveUnica != default)
                    {
                        novaConexao.Remove(chaveUnica);
                        novaConexao.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Gera o objeto de ProdutoPromocao que será relacionado à Promoção.
        /// </summary>
        /// <param name="dados">Produtos que estão sendo inseridos na Oferta/Promoção.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Produtos que foram gerados a partir dos dados recebidos.</returns>
        private List<Enterprise.Models.ProdutoPromocao> _GerarProdutoPromocao(List<CadastrarProdutosOfertaInput> dados, EnterpriseDBContext dbContext)
        {
            // Builds one ProdutoPromocao per input item, in input order, and returns them for the
            // output.
            var produtosPromocao = new List<Enterprise.Models.ProdutoPromocao>();

            // Preco: a positive PrecoOferta is kept; otherwise PrecoVenda is multiplied by (100 -
            // PercentualDesconto)/100, so 50 at 10% gives 45. PercentualDesconto: a positive input
            // is kept; otherwise (PrecoVenda - PrecoOferta)/PrecoVenda*100, so 50 and 40 give 20.
            // Both are 0 when neither input is set. The wholesale pair follows the same rules but
            // needs QuantidadeAtacado > 0 and a positive PrecoVenda before deriving the
            // percentage.
            foreach (var dado in dados)
            {
                // Each Oid comes from GerarOidAtualOidProcedure, called once per row, before that
                // row is saved.
                var produtoPromocao = new Enterprise.Models.ProdutoPromocao
                {
                    Oid = new GerarOidAtualOidProcedure().Executar(dbContext),
                    OidPromocao = dado.OidOferta,
                    CodigoExterno1 = dado.CodigoProduto,

                    Preco = dado.PrecoOferta > default(decimal) || dado.PercentualDesconto > default(decimal) ?
                            (dado.PrecoOferta > default(decimal) ? dado.PrecoOferta :
                                dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda * (((new decimal(100)) - dado.PercentualDesconto) / (new decimal(100)))) : default(decimal),

                    QuantidadeOfertada = dado.QuantidadeOfertada,
                    AreaVenda = 7,
                    PermiteDesconto = dado.PermiteDesconto,
                    PercentualDesconto = dado.PrecoOferta > default(decimal) || dado.PercentualDesconto > default(decimal) ? (dado.PercentualDesconto > default(decimal) ? dado.PercentualDesconto : (dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda - dado.PrecoOferta) / dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda * new decimal(100)) : default(decimal),
                    QuantidadeAtacado = dado.QuantidadeAtacado,
                    PrecoAtacado = dado.QuantidadeAtacado > default(decimal) && dado.PrecoAtacado > default(decimal) ? dado.PrecoAtacado : dado.QuantidadeAtacado > default(decimal) && dado.PercentualDescontoAtacado > default(decimal) ? dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda * (((new decimal(100)) - dado.PercentualDescontoAtacado) / (new decimal(100))) : default(decimal),
                    PercDescAtacado = dado.QuantidadeAtacado > default(decimal) ? (dado.PercentualDescontoAtacado > default(decimal) ? dado.PercentualDescontoAtacado : (dado.PrecoAtacado > default(decimal) && dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda > default(decimal) ? (dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda - dado.PrecoAtacado) / dbContext.Produtos.Where(p => p.Codigo == dado.CodigoProduto).FirstOrDefault().PrecoVenda * new decimal(100) : default(decimal))) : default(decimal),
                };

                var log = new Log(nameof(CadastrarProdutosOferta));

                // Saves each row on its own, so every insert is sent before the next Oid is
                // generated. All of them still belong to the transaction opened in Executar.
                dbContext.Add(produtoPromocao);
                dbContext.SaveChanges();

                produtosPromocao.Add(produtoPromocao);
            }

            // Returns the saved entities, with their generated Oid and derived prices, as
            // ProdutosPromocao in the output.
            return produtosPromocao;
        }
    }
}
