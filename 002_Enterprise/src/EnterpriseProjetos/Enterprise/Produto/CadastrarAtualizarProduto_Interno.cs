/*
 * Holds the shared lookups and the persistence steps of the product use case. Five delegate fields
 * wrap lookups in MemoizeOneArgument and are read both by the validation rules and by the code
 * here; each takes a tuple because the wrapper accepts a single argument. After validation,
 * _ContinuarAposValidacoes picks _IncluirProduto or _AtualizarProduto. Both take an exclusivity
 * control around their writes, save Produto, ProdutoComplemento and ProdutoGesCad rows, and add a
 * LogOperacao entry through _IncluirLog. New codes come from _RetornarCodigoProduto, which
 * continues from the highest existing code.
 */
using System;
using System.Linq;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB.TransactionContext;
using Microsoft.VisualBasic;
using System.Collections.Generic;

namespace Enterprise.UseCases.Produto {
    public partial class CadastrarAtualizarProduto {

        /// <summary>
        /// Branch by CodigoFilial, null when absent. Persistence reads .Oid from it only for codes
        /// the pipeline already checked exist.
        /// </summary>
        private Func<(string,DB.EnterpriseDBContext), Models.Filial> _ObterFilial =
            new MemoizeOneArgument<(string, DB.EnterpriseDBContext), Models.Filial>((input) => {

                return
                    input.Item2.Filiais.Where(i => i.CodigoFilial == input.Item1).SingleOrDefault();
            }).Memoize();

        /// <summary>
        /// Product with its complement, which every caller reads through produto.Complemento.
        /// _AtualizarProduto changes the entity this returns and saves it with Update.
        /// </summary>
        private Func<(string,DB.EnterpriseDBContext), Models.Produto> _ObterProduto =
            new MemoizeOneArgument<(string, DB.EnterpriseDBContext), Models.Produto>((input) => {

                return
                    input.Item2.Produtos
                        .Include(i => i.Complemento)
                        .Where(i => i.Codigo == input.Item1)
                        .SingleOrDefault();

            }).Memoize();
        /// <summary>
        /// Fiscal classification by code. Its ClassificacaoFiscalCompleta becomes the product's
        /// CodigoNCM on inclusion, and on updates that send a classification code.
        /// </summary>
        private Func<(string,DB.EnterpriseDBContext), Models.ClassificacaoFiscal> _ObterClassificacaoFiscal =
            new MemoizeOneArgument<(string, DB.EnterpriseDBContext), Models.ClassificacaoFiscal>((input) => {

                return
                    input.Item2.ClassificacoesFiscais
                    .Where(x => x.CodigoClassificacaoFiscal == input.Item1)
                    .SingleOrDefault();
            })
            .Memoize();

        /// <summary>
        /// Reads one parameter value by internal name, item oid and context; depending on the
        /// caller, the item is a company, branch, user or the GERAL category. A status of ERRO
        /// becomes an exception, which Executar catches before rolling back.
        /// </summary>
        private Func<(string, int, DB.EnterpriseDBContext), string?> _ObterValorParametro =
            new MemoizeOneArgument<(string, int, DB.EnterpriseDBContext), string?>((input) => {

                var input1 = new ObterParametroInput {
                    NomeInterno = input.Item1,
                    OidItem = input.Item2
                };

                var resultado = new ObterParametros().Executar(input1, input.Item3, true);

                if (resultado.Status == StatusOperacao.ERRO) {
                    throw new Exception($"Erro ao obter parâmetro ({Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ}): {resultado.Erro.Mensagem}");
                }
                // The value may be null; callers compare it with "S" or "R" and use ?. where they
                // trim it.
                return resultado.Resultado.Valor;
            }).Memoize();


        /// <summary>
        /// Loads the calling user's data; callers take OidEmpresa, OidFilial or CodigoFilial from
        /// Resultado to scope parameters and the log entry.
        /// </summary>
        public Func<(int,DB.EnterpriseDBContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario =
            new MemoizeOneArgument<(int, DB.EnterpriseDBContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>>((input) => {

                return new Usuario.ObterDadosUsuario().Executar(input.Item1, input.Item2);

            }).Memoize();

        /// <summary>
        /// The operation depends only on whether a code was given. An empty code means inclusion;
        /// any non-empty code, even one that does not exist, means update, which is why the
        /// pipeline separately checks that the product exists.
        /// </summary>
        private Func<string, Operacao> _ObterTipoOpercao =
            new MemoizeOneArgument<string, Operacao>((codigoProduto) => {

                return !string.IsNullOrEmpty(codigoProduto) ? Operacao.ATUALIZACAO : Operacao.INCLUSAO;
            }).Memoize();

        /// <summary>
        /// Runs only after every rule has passed. On inclusion the incoming code is discarded and a
        /// generated one used. Either branch returns the saved entity, which is converted for
        /// output with the same context.
        /// </summary>
        public ResultadoOperacao<CadastrarAtualizarProdutoOutput> _ContinuarAposValidacoes(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

            var produto =
                _ObterTipoOpercao.Invoke(codigoProduto) == Operacao.INCLUSAO ?
                _IncluirProduto(codigoProduto, oidUsuario, dados, dbContext, transactionContext) :
                _AtualizarProduto(codigoProduto, oidUsuario, dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarAtualizarProdutoOutput>() {
                Resultado = new CadastrarAtualizarProdutoOutput() {
                    Produto = new Conversores.ConversorProdutoOutput().ConverterObjetoProdutoEmProdutoOutput(produto, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Creates the companion row holding the technical text. Only the first text slot takes
        /// request data; the other nine slots and DigitoVerificador are set to empty strings. The
        /// row is saved immediately, inside the caller's transaction.
        /// </summary>
        public Models.ProdutoGesCad _InserirRegistroProdGesCad(string codigoProduto, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext) {

            var produtoGesCad =
                new ProdutoGesCad {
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

            dbContext.Add(produtoGesCad);
            dbContext.SaveChanges();

            return produtoGesCad;
        }

        /// <summary>
        /// Replaces only TextoTecnico on an existing row and saves at once.
        /// </summary>
        public Models.ProdutoGesCad _AtualizarRegistroProdGesCad(ProdutoGesCad produtoGesCad, string textoTecnico, DB.EnterpriseDBContext dbContext) {

            produtoGesCad.TextoTecnico = textoTecnico;

            dbContext.Update(produtoGesCad);
            dbContext.SaveChanges();

            return produtoGesCad;
        }


        /// <summary>
        /// Inclusion path: generate the next code, lock it through the exclusivity control, then
        /// save the product, its complement and the technical-text row. It then releases the
        /// control and logs an "I" entry.
        /// </summary>
        public Models.Produto _IncluirProduto(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

            // Highest existing code by the database's string ordering, not by number;
            // _RetornarCodigoProduto derives the next code from it.
            string ultimoCodigo =
                dbContext.Produtos.Select(x => x.Codigo).Max();

            // The incoming codigoProduto is empty on this path and is replaced by the generated
            // one.
            codigoProduto = _RetornarCodigoProduto(ultimoCodigo, dbContext);

            var control = new Utils.ControleDeExclusividadeProduto();

            // The control is created on the new code before any insert and removed only after the
            // technical-text row is saved.
            control.GerarControleExclusividade(
                codigoProduto,
                oidUsuario,
                dbContext, transactionContext);

            // Same origin parameter the validation reads; the complement stores Origem only when
            // it is "S".
            var usaOrigensNovas =
                _ObterValorParametro((Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ, Oids.Oid.Categoria.GERAL, dbContext));

            // PrecoVenda, PesoUnitario and TipoEtiqueta are cast directly because inclusion rules
            // require them to be above zero. Absent optional strings become empty, and absent
            // optional numbers and flags become 0 or false. CodigoNCM is taken from the
            // classification the pipeline required and checked.
            var produto =
                new Models.Produto {
                    Codigo = codigoProduto,
                    DescricaoCurta = dados.DescricaoCurta,
                    ClasseProduto = dados.ClasseProduto,
                    CodigoClassificacaoFiscal = dados.CodigoClassificacaoFiscal,
                    CodigoComprador = dados.CodigoComprador,
                    CodigoMensagem = dados.CodigoMensagem,
                    Modelo = dados.Modelo,
                    Origem = dados.Origem,
                    Referencia = dados.Referencia,
                    Unidade1 = dados.Unidade1,
                    OidFornecedor = dados.OidFornecedor,
                    OidDisponibilidade =  dados.OidDisponibilidade,
                    PrecoVenda = (decimal)dados.PrecoVenda,
                    PesoUnitario = (decimal)dados.PesoUnitario,
                    TipoEtiqueta = (int)dados.TipoEtiqueta,
                    DataCadastro = new ObterDataHoraBD().Executar(dbContext),
                    FatorConversao = dados.FatorConversao ?? 0.00M,
                    FatorConversao3 = dados.FatorConversao3 ?? 0.00M,
                    ConfereProduto = string.IsNullOrEmpty(dados.ConfereProduto.ToString()) ? false : dados.ConfereProduto,
                    CodigoNCM = _ObterClassificacaoFiscal((dados.CodigoClassificacaoFiscal, dbContext)).ClassificacaoFiscalCompleta,
                    DigitoVerificador = string.Empty,
                    Serie = !string.IsNullOrEmpty(dados.Serie) ? dados.Serie : string.Empty,
                    Status = !string.IsNullOrEmpty(dados.Status) ? dados.Status : string.Empty,
                    Status2 = !string.IsNullOrEmpty(dados.Status2) ? dados.Status2 : string.Empty,
                    Status3 = !string.IsNullOrEmpty(dados.Status3) ? dados.Status3 : string.Empty,
                    Status4 = !string.IsNullOrEmpty(dados.Status4) ? dados.Status4 : string.Empty,
                    Status5 = !string.IsNullOrEmpty(dados.Status5) ? dados.Status5 : string.Empty,
                    Tipo = !string.IsNullOrEmpty(dados.Tipo) ? dados.Tipo : string.Empty,
                    Unidade2 = !string.IsNullOrEmpty(dados.Unidade2) ? dados.Unidade2 : string.Empty,
                    Unidade3 = !string.IsNullOrEmpty(dados.Unidade3) ? dados.Unidade3 : string.Empty,
                    MargemLucro = dados.MargemLucro ?? 0.00m,
                    PercentualBaseICMS = dados.PercentualBaseICMS ?? 0.00m,
                    AliquotaPis = dados.AliquotaPis ?? 0.00m,
                    AliquotaCofins = dados.AliquotaCofins ?? 0.00m,
                    VendaSemQuantidadeDisponivel = dados.VendaSemQuantidadeDisponivel ?? false
                };

            // Complement row. OidSistemaTintometrico keeps a value above 7 and otherwise becomes
            // 7, so 5 is stored as 7. OidFilialRetiraDefault is resolved from the branch code or
            // set to 0, and the tint codes are copied as given, null included.
            var produtoComplemento =
                new ProdutoComplemento {
                    CodigoProduto = codigoProduto,
                    DescricaoLonga = dados.DescricaoLonga,
                    CodigoProdutoNoFabricante = dados.CodigoProdutoNoFabricante,
                    BloqueiaCadastroECommerce = dados.BloqueiaCadastroECommerce,
                    BloqueiaDevolucao = dados.BloqueiaDevolucao ?? false,
                    PesoBruto = dados.PesoBruto,
                    TipoEntrega = dados.TipoEntrega,
                    DigitarQuantidadeItensNoCaixa = (DigitacaoQuantidadeItensCaixa)dados.DigitarQuantidadeItensNoCaixa,
                    VendaMinima = dados.VendaMinima != null ? dados.VendaMinima : null,
                    CodigoCEST = !string.IsNullOrEmpty(dados.CodigoCEST) ? dados.CodigoCEST : string.Empty,
                    CodigoBeneficioFiscal = !string.IsNullOrEmpty(dados.CodigoBeneficioFiscal) ? dados.CodigoBeneficioFiscal : string.Empty,
                    Origem = (usaOrigensNovas == "S" && !string.IsNullOrWhiteSpace(dados.Origem)) ? dados.Origem : string.Empty,
                    CodigoFilialRetiradaPreferencial = !string.IsNullOrEmpty(dados.CodigoFilialRetiradaPreferencial) ? dados.CodigoFilialRetiradaPreferencial : string.Empty,
                    OidFilialRetiraDefault = !string.IsNullOrEmpty(dados.CodigoFilialRetiraDefault) ? _ObterFilial(((dados.CodigoFilialRetiraDefault), dbContext)).Oid : 0,
                    TipoComponenteTintometrico = !string.IsNullOrEmpty(dados.TipoComponenteTintometrico) ? dados.TipoComponenteTintometrico : string.Empty,
                    CodigoComponenteTintometrico = dados.CodigoComponenteTintometrico != null ? dados.CodigoComponenteTintometrico : null,
                    CodigoEmbalagemTintometrico = dados.CodigoEmbalagemTintometrico != null ? dados.CodigoEmbalagemTintometrico : null,
                    CodigoColecaoTintometrico = dados.CodigoColecaoTintometrico != null ? dados.CodigoColecaoTintometrico : null,
                    ExportaSite = dados.VendidoNoSite != null ? dados.VendidoNoSite : false,
                    UnidadePreferencialCompra = !string.IsNullOrEmpty(dados.UnidadePreferencialCompra) ? dados.UnidadePreferencialCompra : string.Empty,
                    OidSistemaTintometrico = (dados.OidSistemaTintometrico != null && dados.OidSistemaTintometrico > 7) ? dados.OidSistemaTintometrico ?? 7 : 7,
                    MetodoCalculoFrete = dados.MetodoCalculoFrete
                };

            // The product is saved before its complement, each with its own SaveChanges inside the
            // transaction.
            dbContext.Add(produto);
            dbContext.SaveChanges();

            dbContext.Add(produtoComplemento);
            dbContext.SaveChanges();

            // On inclusion the technical-text row is always created, even when TextoTecnico is
            // null.
            var produtoGesCad = _InserirRegistroProdGesCad(codigoProduto, dados, dbContext);

            // Released before logging; the update path releases after logging.
            control.RemoverControleExclusividade(codigoProduto, oidUsuario, dbContext, transactionContext);

            // "I" is passed explicitly because the code is now non-empty, and _ObterTipoOpercao
            // would read a non-empty code as an update.
            _IncluirLog("PRODUTOCAD", dados.Referencia, codigoProduto, oidUsuario, dados, dbContext, "I");

            return produto;
        }

        /// <summary>
        /// Update path: each field keeps its stored value when the request sends null and takes the
        /// request value otherwise. For required strings, the pipeline has already rejected values
        /// that trim to empty. Example: DescricaoCurta null keeps the stored text, while "X"
        /// replaces it.
        /// </summary>
        public Models.Produto _AtualizarProduto(string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

            var control = new Utils.ControleDeExclusividadeProduto();

            // The control is taken on the existing code before the entity is loaded and changed.
            control.GerarControleExclusividade(codigoProduto, oidUsuario, dbContext, transactionContext);

            var produto = _ObterProduto((codigoProduto, dbContext));

            produto.DescricaoCurta = dados.DescricaoCurta != null ? dados.DescricaoCurta : produto.DescricaoCurta;
            produto.Complemento.DescricaoLonga = dados.DescricaoLonga != null ? dados.DescricaoLonga : produto.Complemento.DescricaoLonga;
            produto.ClasseProduto = dados.ClasseProduto != null ? dados.ClasseProduto : produto.ClasseProduto;
            produto.CodigoClassificacaoFiscal = dados.CodigoClassificacaoFiscal != null ? dados.CodigoClassificacaoFiscal : produto.CodigoClassificacaoFiscal;
            produto.CodigoComprador = dados.CodigoComprador != null ? dados.CodigoComprador : produto.CodigoComprador;
            produto.CodigoMensagem = dados.CodigoMensagem != null ? dados.CodigoMensagem : produto.CodigoMensagem;
            produto.Modelo = dados.Modelo != null ? dados.Modelo : produto.Modelo;
            // A null DigitoVerificador is normalized to empty; the request never supplies this
            // field.
            produto.DigitoVerificador = produto.DigitoVerificador != null ? produto.DigitoVerificador : string.Empty;
            var usaOrigensNovas =
                _ObterValorParametro((Parametros.NucleoComercial.Geral.UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ, Oids.Oid.Categoria.GERAL, dbContext));
            // Origem changes only when the origin parameter is "S" and the request sends one;
            // otherwise the stored value stays.
            produto.Complemento.Origem = usaOrigensNovas == "S" && dados.Origem != null ? dados.Origem : produto.Complemento.Origem;
            produto.Referencia = dados.Referencia != null ? dados.Referencia : produto.Referencia;
            produto.Unidade1 = dados.Unidade1 != null ? dados.Unidade1 : produto.Unidade1;
            produto.Complemento.CodigoProdutoNoFabricante = dados.CodigoProdutoNoFabricante != null ? dados.CodigoProdutoNoFabricante : produto.Complemento.CodigoProdutoNoFabricante;
            // Oids replace the stored value only when above 7. A lifted comparison with null is
            // false, so 5 or null keeps the stored oid.
            produto.OidFornecedor = dados.OidFornecedor > 7 ? dados.OidFornecedor : produto.OidFornecedor;
            produto.OidDisponibilidade = dados.OidDisponibilidade > 7 ? dados.OidDisponibilidade : produto.OidDisponibilidade;
            produto.Complemento.BloqueiaCadastroECommerce = dados.BloqueiaCadastroECommerce != null ? dados.BloqueiaCadastroECommerce : produto.Complemento.BloqueiaCadastroECommerce;
            produto.Complemento.BloqueiaDevolucao = dados.BloqueiaDevolucao != null ? dados.BloqueiaDevolucao : produto.Complemento.BloqueiaDevolucao;
            produto.PrecoVenda = dados.PrecoVenda != null ? (decimal)dados.PrecoVenda : produto.PrecoVenda;
            produto.PesoUnitario = dados.PesoUnitario != null ? (decimal)dados.PesoUnitario : produto.PesoUnitario;
            produto.Complemento.PesoBruto = dados.PesoBruto != null ? dados.PesoBruto : produto.Complemento.PesoBruto;
            produto.Complemento.TipoEntrega = dados.TipoEntrega != null ? dados.TipoEntrega : produto.Complemento.TipoEntrega;
            // Cast to DigitacaoQuantidadeItensCaixa only when sent; validation limited the value
            // to 0, 1 or 2.
            produto.Complemento.DigitarQuantidadeItensNoCaixa = dados.DigitarQuantidadeItensNoCaixa.HasValue ? (DigitacaoQuantidadeItensCaixa)dados.DigitarQuantidadeItensNoCaixa.Value : produto.Complemento.DigitarQuantidadeItensNoCaixa;
            produto.TipoEtiqueta = dados.TipoEtiqueta != null ? (int)dados.TipoEtiqueta : produto.TipoEtiqueta;
            produto.FatorConversao = dados.FatorConversao != null ? (decimal)dados.FatorConversao : produto.FatorConversao;
            produto.FatorConversao3 = dados.FatorConversao3 != null ? (decimal)dados.FatorConversao3 : produto.FatorConversao3;
            // Null keeps the stored system; 7 or less sets it to 7; anything else is taken as
            // sent. This assignment must come before the four tint fields below, because they read
            // the resulting oid and all become null when it is 7.
            produto.Complemento.OidSistemaTintometrico = 
                (dados.OidSistemaTintometrico == null) ? produto.Complemento.OidSistemaTintometrico :
                (dados.OidSistemaTintometrico <= 7) ? 7 : 
                (int)dados.OidSistemaTintometrico;
            produto.Serie = dados.Serie != null ? dados.Serie : produto.Serie;
            produto.Status = dados.Status != null ? dados.Status : produto.Status;
            produto.Status2 = dados.Status2 != null ? dados.Status2 : produto.Status2;
            produto.Status3 = dados.Status3 != null ? dados.Status3 : produto.Status3;
            produto.Status4 = dados.Status4 != null ? dados.Status4 : produto.Status4;
            produto.Status5 = dados.Status5 != null ? dados.Status5 : produto.Status5;
            produto.Tipo = dados.Tipo != null ? dados.Tipo : produto.Tipo;
            produto.Unidade2 = dados.Unidade2 != null ? dados.Unidade2 : produto.Unidade2;
            produto.Unidade3 = dados.Unidade3 != null ? dados.Unidade3 : produto.Unidade3;
            produto.MargemLucro = dados.MargemLucro != null ? dados.MargemLucro : produto.MargemLucro;
            produto.Complemento.VendaMinima = dados.VendaMinima != null ? dados.VendaMinima : produto.Complemento.VendaMinima;
            produto.PercentualBaseICMS = dados.PercentualBaseICMS != null ? dados.PercentualBaseICMS : produto.PercentualBaseICMS;
            produto.AliquotaPis = dados.AliquotaPis != null ? dados.AliquotaPis : produto.AliquotaPis;
            produto.AliquotaCofins = dados.AliquotaCofins != null ? dados.AliquotaCofins : produto.AliquotaCofins;
            produto.Complemento.CodigoCEST = dados.CodigoCEST != null ? dados.CodigoCEST : produto.Complemento.CodigoCEST;
            produto.Complemento.CodigoBeneficioFiscal = dados.CodigoBeneficioFiscal != null ? dados.CodigoBeneficioFiscal : produto.Complemento.CodigoBeneficioFiscal;
            produto.Complemento.CodigoFilialRetiradaPreferencial = dados.CodigoFilialRetiradaPreferencial != null ? dados.CodigoFilialRetiradaPreferencial : produto.Complemento.CodigoFilialRetiradaPreferencial;
            // The branch code is resolved to its oid only when non-blank, so a blank code keeps
            // the stored oid, whereas for the other strings only null keeps the stored value.
            produto.Complemento.OidFilialRetiraDefault = !string.IsNullOrWhiteSpace(dados.CodigoFilialRetiraDefault) ? _ObterFilial((dados.CodigoFilialRetiraDefault, dbContext)).Oid : produto.Complemento.OidFilialRetiraDefault;
            // With a system set, type and component take the request value when sent and keep the
            // stored one otherwise.
            produto.Complemento.TipoComponenteTintometrico = produto.Complemento.OidSistemaTintometrico == 7 ? null : ( dados.TipoComponenteTintometrico != null ? dados.TipoComponenteTintometrico : produto.Complemento.TipoComponenteTintometrico);
            produto.Complemento.CodigoComponenteTintometrico = produto.Complemento.OidSistemaTintometrico == 7  ? null : (dados.CodigoComponenteTintometrico != null ? dados.CodigoComponenteTintometrico : produto.Complemento.CodigoComponenteTintometrico);
            // Packaging keeps the stored value only when the request omits it and neither type is
            // C. Otherwise the request value is used, with 0 becoming null. The complement's type
            // here was already assigned above, so it is the resulting type. Example: resulting
            // type C with no packaging sent gives null; a B product sent packaging 0 gives null.
            produto.Complemento.CodigoEmbalagemTintometrico = (produto.Complemento.OidSistemaTintometrico != 7) ? 
                (dados.CodigoEmbalagemTintometrico == null && !(dados.TipoComponenteTintometrico == "C" || produto.Complemento.TipoComponenteTintometrico == "C")) ? 
                    produto.Complemento.CodigoEmbalagemTintometrico : 
                    (dados.CodigoEmbalagemTintometrico != 0 ? dados.CodigoEmbalagemTintometrico : null)
                : null;
            // Collection follows the same pattern, cleared when either type is B or C; the
            // complement's type is again the one just assigned.
            produto.Complemento.CodigoColecaoTintometrico = (produto.Complemento.OidSistemaTintometrico != 7) ? 
                (dados.CodigoColecaoTintometrico == null && !(dados.TipoComponenteTintometrico == "B" || dados.TipoComponenteTintometrico == "C" || produto.Complemento.TipoComponenteTintometrico == "B" || produto.Complemento.TipoComponenteTintometrico == "C")) ? 
                    produto.Complemento.CodigoColecaoTintometrico : 
                    (dados.CodigoColecaoTintometrico != 0 ? dados.CodigoColecaoTintometrico : null)
                : null;
            produto.Complemento.ExportaSite = dados.VendidoNoSite != null ? dados.VendidoNoSite : produto.Complemento.ExportaSite;
            // Boolean flags follow the null-keeps-stored rule, so a sent false is a real change.
            produto.ConfereProduto = dados.ConfereProduto != null ? dados.ConfereProduto : produto.ConfereProduto;
            produto.VendaSemQuantidadeDisponivel = dados.VendaSemQuantidadeDisponivel != null ? dados.VendaSemQuantidadeDisponivel : produto.VendaSemQuantidadeDisponivel;
            // NCM is recomputed from the classification only when a classification code is sent.
            produto.CodigoNCM = dados.CodigoClassificacaoFiscal != null ? _ObterClassificacaoFiscal((dados.CodigoClassificacaoFiscal, dbContext)).ClassificacaoFiscalCompleta : produto.CodigoNCM;
            produto.Complemento.UnidadePreferencialCompra = dados.UnidadePreferencialCompra != null ? dados.UnidadePreferencialCompra : produto.Complemento.UnidadePreferencialCompra;
            // MetodoCalculoFrete is always overwritten with the request value; it has no
            // null-keeps-stored path.
            produto.Complemento.MetodoCalculoFrete = dados.MetodoCalculoFrete;

            // The technical-text row may be missing. A sent TextoTecnico updates the row if
            // present and creates it otherwise; a null one leaves the row untouched.
            var produtoGesCad =
                dbContext.ProdutosGesCad
                .Where(x => x.CodigoProduto == codigoProduto)
                .SingleOrDefault();

            if (dados.TextoTecnico != null) {

                if (produtoGesCad != null) {

                    _AtualizarRegistroProdGesCad(produtoGesCad, dados.TextoTecnico, dbContext);
                }
                else {

                    _InserirRegistroProdGesCad(codigoProduto, dados, dbContext);
                }
            }

            // Update marks the product and its loaded complement for saving; this SaveChanges
            // writes all the field changes above.
            dbContext.Update(produto);
            dbContext.SaveChanges();

            // No operation is passed, so the log derives "A" from the non-empty code.
            _IncluirLog("PRODUTOCAD", dados.Referencia, codigoProduto, oidUsuario, dados, dbContext);

            control.RemoverControleExclusividade(codigoProduto, oidUsuario, dbContext, transactionContext);

            return produto;
        }

        public void _ObterCodigoProduto(string ultimoCodigo, int tamanhoCodigoProduto) {


            Func<string> pr = () => null;
            Func<string> pp = () => null;
            Func<bool> ControleCodigosTipoNumericos = () => (ultimoCodigo == "99999" || ultimoCodigo == "99998" || ultimoCodigo == "Z9999");

            string produto = ControleCodigosTipoNumericos() ? pp() : pr();
        }

        /// <summary>
        /// Derives the next code from the highest existing one. It handles numeric five-digit codes
        /// and codes made of a letter followed by four digits. When the highest code is 99999,
        /// 99998 or Z9999, it searches the numeric range for its first gap instead.
        /// </summary>
        public string _RetornarCodigoProduto(string ultimoCodigo, DB.EnterpriseDBContext dbContext) {
            string caracter;

            string codigoproduto = null;
            string numero;

            if (ultimoCodigo == "99999" || ultimoCodigo == "99998" || ultimoCodigo == "Z9999") 
            {
                string f;


                // Self-join on numeric value: each product is paired with the product whose number
                // is one higher. The smallest code with no such partner marks the start of the
                // first gap. Example: codes 00001, 00002 and 00004 give 00002.
                var ident =
                    dbContext.Produtos.GroupJoin(
                        dbContext.Produtos,
                        pr => (Convert.ToInt32(pr.Codigo) + 1),
                        pp => Convert.ToInt32(pp.Codigo),
                        (pr, cl) => new { pr, cl })
                    .SelectMany(h => h.cl.DefaultIfEmpty(), (h, pp) => new { produto1 = h.pr, produto2 = pp })
                    .Where(x => x.produto2.Codigo == null).Min(x => x.produto1.Codigo);

                // The gap is filled with the next number padded to five digits: 00002 becomes
                // 00003.
                f = (Convert.ToInt32(ident) + 1).ToString("D" + 5);

                if (ident == "99999" | ident == "99998") {

                    // A gap found only at the top of the numeric range moves on to the lettered
                    // series, starting at A0001.
                    codigoproduto = "A0001";
                }
                else {
                    if (ident == "Z9999") {

                        // The exception reaches Executar's catch, which rolls back.
                        throw new Exception("O limite de códigos disponível para o produto foi atingido.");
                    }
                    else {
                        codigoproduto = f;
                        return codigoproduto;
                    }
                }
            }
            else {
                // Otherwise the code is split into its first character and the next four. A
                // lettered code whose last four are below 9999 is incremented and padded: "A0123"
                // gives "A0124". At 9999 the letter advances: "A9999" gives "B0001", "S9999" skips
                // T to give "U0001", and "Z9999" raises the limit exception. A numeric code is
                // incremented whole: "01234" gives "01235".
                caracter = Strings.Left(ultimoCodigo.Trim(), 1);
                numero = ultimoCodigo.Substring(1, 4);

                if (caracter.Where(c => char.IsLetter(c)).Count() > 0 & numero.Where(c => char.IsLetter(c)).Count() <= 0) {

                    // Conversion.Val reads the four digits as a number, so "0123" is 123.
                    if (Conversion.Val(numero) < 9999) {
                        codigoproduto = caracter + (Conversion.Val(numero) + 1).ToString().PadLeft(4, '0');
                    }
                    else if (caracter != "Z") {
                        // Advances the letter by character code, and the next statement replaces T
                        // with U.
                        caracter = ((char)((Strings.Asc(caracter)) + 1)).ToString();

                        caracter =
                            Interaction.IIf(caracter == "T", "U", caracter).ToString();

                        codigoproduto = caracter + "0001";

                    }
                    else
                        throw new Exception("O limite de códigos disponível para o produto foi atingido.");

                }
                else
                    codigoproduto = (Convert.ToDouble(caracter + numero) + 1).ToString().PadLeft(5, '0');
            }
            return codigoproduto;
        }

        /// <summary>
        /// Writes one LogOperacao row and saves it at once, always returning true. The reference
        /// text quotes the code, DescricaoLonga and CodigoProdutoNoFabricante from the request. On
        /// updates those may be null and then concatenate as empty text.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, string codigoProduto, int oidUsuario, CadastrarAtualizarProdutoInput dados, DB.EnterpriseDBContext dbContext, string operacao = "")
        {
                        
            // The log's oid comes from GerarOid for LogOperacao before the row is built.
            int oidLog = new GerarOid().Executar<LogOperacao>(dbContext);

            string codigoOperacao = String.Empty;

            // An explicit code wins: inclusion passes "I" and update passes nothing, so the update
            // code is derived from _ObterTipoOpercao.
            if (operacao != string.Empty) { codigoOperacao = operacao; }

            else { codigoOperacao = _ObterTipoOpercao(codigoProduto) == Operacao.INCLUSAO ? "I" : _ObterTipoOpercao(codigoProduto) == Operacao.ATUALIZACAO ? "A" : "E"; }

            string strReferencia =
                codigoOperacao == "I" ? "Inclusão do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">, Fabricante -<" + dados.CodigoProdutoNoFabricante + ">, Referencia - <" + Referencia + ">" :
                codigoOperacao == "A" ? "Alteração do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">, Fabricante -<" + dados.CodigoProdutoNoFabricante + ">, Referencia - <" + Referencia + ">" :
                "Exclusão do produto <" + codigoProduto + ">, <" + dados.DescricaoLonga + ">";

            // CodigoFilial comes from the user's data; NumeroOrdem, ClienteOid, Sistema and Opcao
            // are fixed values.
            var log =
                new LogOperacao() {
                    Oid = oidLog,
                    NumeroOrdem = 0,
                    Arquivo = Arquivo,
                    Data = new ObterDataHoraBD().Executar(dbContext),
                    UsuarioOid = oidUsuario,
                    CodigoOperacao = codigoOperacao,
                    Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                    CodigoFilial = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.CodigoFilial,
                    NumeroDocumento = string.Empty,
                    Referencia = strReferencia,
                    ClienteOid = 7,
                    CodigoProduto = codigoProduto,
                    Sistema = "API",
                    HistoricoAlteracao = string.Empty
                };

            dbContext.Add(log);
            dbContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Searches for a free code bucket by bucket: codes are read in order, grouped by first
        /// character, and each group is passed to Utils.ObterCodigoProdutoDisponivel. The first
        /// success supplies the code. The no-code error moves on to the next bucket, while any
        /// other error stops the search and is returned. With no success or no products, the result
        /// is a success carrying a null code.
        /// </summary>
        public ResultadoOperacao<string> _ObterCodigoDeProdutoDisponivel(DB.EnterpriseDBContext dbContext) {

            var codigos =
                dbContext.Produtos
                .Select(p => p.Codigo)
                .OrderBy(c => c)
                .ToArray();

            // Codes arrive sorted, so each first-character list stays sorted as it is filled.
            var dict =
                codigos.Aggregate(new Dictionary<char, List<string>>(), (acc, cur) => {

                    var firstChar = cur[0];

                    if (!acc.ContainsKey(firstChar)) {

                        acc.Add(firstChar, new List<string> { cur });
                    }
                    else {
                        acc[firstChar].Add(cur);
                    }

                    return acc;

                });

            string codigoDisponivel = null;
            ResultadoOperacao<string> erro = null;
            foreach (var key in dict.Keys) {

                var obter = new Utils.ObterCodigoProdutoDisponivel();

                var resultado = obter._(key, dict[key].ToArray());

                if (resultado.Status == StatusOperacao.SUCESSO) {

                    codigoDisponivel = resultado.Resultado;
                    break;
                }
                else {

                    // Only the no-code error lets the loop continue; any other error code ends the
                    // search.
                    if (resultado.Erro.CodigoErro != Utils.ObterCodigoProdutoDisponivel.CodigoErroSemCodigoDisponivel) {

                        erro = resultado;
                        break;
                    }
                }
            }

            if (erro == null) {

                return new ResultadoOperacao<string>() {
                    Erro = null,
                    Status = StatusOperacao.SUCESSO,
                    Resultado = codigoDisponivel
                };
            }
            else {

                return erro;
            }
        }

    }
}
