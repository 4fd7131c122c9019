/*
 * Declares part of the class: a helper that reads a per-company flag for long product
 * descriptions, a cached user-data lookup, and the records that carry the listing's filters and
 * its invoice and item results. The flag and the user lookup each run a separate use case against
 * the caller's database context.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ListarNotasFiscaisAguardandoAtualizacaoEstoque
    {
        /// <summary>
        /// Builds a parameter query for the given company and runs it. Returns true only when the
        /// stored value is "S" in either case. For example, "s" gives true, while "N", an empty
        /// value or a null output gives false.
        /// </summary>
        static bool _ObterParametroUtilizarDescricaoLongaProdutos(int empresaOid, EnterpriseDBContext dbContext)
        {
            var input = new Parametro.ObterParametroInput
            {
                NomeInterno = Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
                OidItem = empresaOid
            };

            var output =
                new Parametro.ObterParametros().Executar(input, dbContext, true).RBang();

            // The null-conditional keeps a null output from throwing; the null is then treated as
            // false below.
            string resultado = output?.Valor;
            // The true argument makes the comparison ignore case, so a result of 0 means an exact
            // match apart from case.
            if (resultado != null && String.Compare(resultado, "S", true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Packs the user oid and the context into one tuple, because the memoizer takes a single
        /// argument. Each class instance holds its own memoized function.
        /// </summary>
        readonly Func<(int, EnterpriseDBContext), Usuario.ObterDadosUsuarioOutput> _ObterDadosUsuarioMemoize = new MemoizeOneArgument<(int, EnterpriseDBContext), Usuario.ObterDadosUsuarioOutput>(
            input =>
                {
                    var (usuarioOid, dbContext) = input;
                    Usuario.ObterDadosUsuarioOutput obterDadosUsuarioOutput = new Usuario.ObterDadosUsuario().Executar(
                        usuarioOid, dbContext).RBang();
                    return obterDadosUsuarioOutput;
                }).Memoize();

        /// <summary>
        /// Every field can be left unset: the dates and paging values are nullable, and the bool
        /// flags default to false.
        /// </summary>
        public record Input
        {
            public DateTime? DataInicial { get; set; }
            public DateTime? DataFinal { get; set; }
            public string CodigoFilial { get; set; }
            public bool AguardandoConferencia { get; set; }
            public bool AguardandoConfirmacao { get; set; }
            public bool CrossDocking { get; set; }
            public int UsuarioOid { get; set; }
            public int? NumeroPagina { get; set; }
            public int? TamanhoPagina { get; set; }
        }

        /// <summary>
        /// One invoice in the result, with its items nested under Itens.
        /// </summary>
        public record NotaFiscal
        {
            public int Codigo { get; set; }
            public int OidFilial { get; set; }
            public string Numero { get; set; }
            public string Serie { get; set; }
            public string Tpo { get; set; }
            public DateTime? DataChegada { get; set; }
            public decimal ValorTotal { get; set; }
            public string CnpjCpfFornecedor { get; set; }
            public string RazaoSocialFornecedor { get; set; }
            public string CpfCnpjCliente { get; set; }
            public string NomeCliente { get; set; }
            public string ChaveNFe { get; set; }
            public string Modelo { get; set; }
            public string CodigoDeposito { get; set; }
            public string TipoDocumento { get; set; }
            public int NumOrdNotaOrigem { get; set; }
            public string CFOP { get; set; }
            public string FilialAbastecimento { get; set; }
            public string FilialAbastecimentoCodigoCrossDocking { get; set; }
            public IEnumerable<NotaFiscalItem> Itens { get; set; }
        }

        /// <summary>
        /// One invoice line, with the product, quantity, price and unit, and its lots nested under
        /// Lotes.
        /// </summary>
        public record NotaFiscalItem
        {
            public int Id { get; set; }
            public Produto Produto { get; set; }
            public string Codigo { get; set; }
            public decimal Quantidade { get; set; }
            public decimal Preco { get; set; }
            public string UnidadeMedida { get; set; }
            public IEnumerable<NotaFiscalItemLote> Lotes { get; set; }
        }
    }
}
