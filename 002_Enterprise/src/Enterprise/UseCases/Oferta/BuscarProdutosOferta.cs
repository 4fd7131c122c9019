/*
 * Defines the result returned when looking up an offer's products: the promotion record together
 * with its list of product-promotion entries. Both properties are settable, and nothing here keeps
 * them consistent with each other.
 */
using Enterprise.Models;
using Enterprise.UseCases.Produto;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using System.Linq.Expressions;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.Oferta
{
    public record BuscarProdutosOfertaOutput
    {
        public Promocao Promocao { get; set; }
        public List<ProdutoPromocao> ProdutosPromocao { get; set; }
    }

}
