/*
 * Pages through outbound invoices created by cross-docking, not cancelled and with no control
 * record yet for the given integration, and builds for each one the record sent to the WMS with
 * client, address, supplying branch, carrier and items. _ObterNoBanco runs a query that returns
 * order numbers only, takes the requested page, and calls _MontarNota once per order number. Each
 * _MontarNota call runs its own set of queries on the same context. _ValidarOidIntegracao is a
 * separate check on the integration oid, and its caller is not shown here.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Oids;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotasFiscaisSaida;

public partial class BuscarNotasSaidasCrossDockingParaEnviarWMS
{
    /// <summary>
    /// A integração informada tem de ser a integração WMS ou uma das suas filhas (categorias de tipo de integração WMS).
    /// </summary>
    private static bool _ValidarOidIntegracao(int oidIntegracao, EnterpriseDBContext dbContext)
    {
        // When oidIntegracao is 7 or less, && short-circuits and the database is not queried.
        // Otherwise the oid passes only if it is the WMS category itself or a direct child of it,
        // which is one level deep.
        return oidIntegracao > 7 && dbContext.Categorias
            .Where(x => x.Oid == Oid.Categoria.TipoIntegracao.WMS || x.CategoriaPaiOid == Oid.Categoria.TipoIntegracao.WMS)
            .Any(x => x.Oid == oidIntegracao);
    }

    /// <summary>
    /// Notas fiscais de saída geradas pelo cross-docking (apontadas por uma nota de entrada em
    /// ComplementoNotaFiscalEntrada.SaidaCrossDocking), não canceladas e que ainda não têm registro
    /// no controle de integração da integração informada (chave primária = número de ordem da nota).
    /// </summary>
    private ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>> _ObterNoBanco(BuscarNotasSaidasCrossDockingParaEnviarWMSInput filtros, EnterpriseDBContext dbContext)
    {
        // The query below filters on this plain int instead of reading filtros inside the NOT
        // EXISTS subquery.
        int oidIntegracao = filtros.OidIntegracao;

        // ChavePrimaria is text, so the order number is compared through ToString. Ties on
        // DataEmissao are broken by NumeroOrdem, which keeps the order stable from one page to the
        // next.
        var notasSaida = dbContext.NotasFiscaisSaidas.AsNoTracking()
            .Where(p => p.DataCancelamento == null)
            .Where(p => dbContext.ComplementosNotaFiscalEntrada.Any(q => q.SaidaCrossDocking > 7 && q.SaidaCrossDocking == p.NumeroOrdem))
            .Where(p => !dbContext.ControlesIntegracoes.Any(q => q.OidIntegracao == oidIntegracao && q.ChavePrimaria == p.NumeroOrdem.ToString()))
            .OrderBy(p => p.DataEmissao)
            .ThenBy(p => p.NumeroOrdem)
            .Select(p => p.NumeroOrdem);

        // The page holds only order numbers. A page of N notes therefore costs N calls to
        // _MontarNota, each with several queries.
        PagedResult<int> pagina = notasSaida.GetPaged(filtros.NumeroPagina, filtros.TamanhoPagina);

        // The paging metadata is copied unchanged from the page of integers. Only Entities is
        // replaced with the assembled notes.
        var resultado = new PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>
        {
            ActualPage = pagina.ActualPage,
            PageCount = pagina.PageCount,
            PageSize = pagina.PageSize,
            RowsCount = pagina.RowsCount,
            Entities = pagina.Entities.Select(numeroOrdem => _MontarNota(numeroOrdem, dbContext)).ToList()
        };

        return ResultadoOperacao<PagedResult<BuscarNotasSaidasCrossDockingParaEnviarWMSOutput>>.Sucesso(resultado);
    }

    private BuscarNotasSaidasCrossDockingParaEnviarWMSOutput _MontarNota(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        // Single throws if the row no longer exists, for example if it was deleted after the
        // paging query ran.
        var nota = dbContext.NotasFiscaisSaidas.AsNoTracking().Single(p => p.NumeroOrdem == numeroOrdem);

        // OidFilial is 0 when no branch has this CodigoFilial. Text fields are trimmed of trailing
        // spaces only.
        var output = new BuscarNotasSaidasCrossDockingParaEnviarWMSOutput
        {
            OidFilial = dbContext.Filiais.Where(p => p.CodigoFilial == nota.CodigoFilial).Select(p => p.Oid).FirstOrDefault(),
            TipoOperacao = nota.TPO?.TrimEnd(),
            NumeroNota = nota.NumeroNota?.TrimEnd(),
            Serie = nota.Serie?.TrimEnd(),
            NumeroOrdem = nota.NumeroOrdem,
            DataEmissao = nota.DataEmissao,
            Valor = nota.ValorContabil,
        };

        // Cliente (dados cadastrais sem endereço + primeiro endereço cadastrado).
        if (dbContext.Pessoas.Any(p => p.Oid == nota.CodigoCliente))
        {
            // This runs only when a person with oid CodigoCliente exists. Otherwise every client
            // field stays null.
            var cliente = _ObterPessoaSalvaSemEndereco(nota.CodigoCliente, dbContext);

            output.CPFCNPJCliente = cliente.CpfCnpj?.TrimEnd();
            output.NomeCliente = cliente.Nome?.TrimEnd();
            output.InscricaoEstadualCliente = cliente.InscricaoEstadual?.TrimEnd();
            output.TelefoneCliente = cliente.Telefone?.TrimEnd();
            output.ContatoCliente = cliente.Celular?.TrimEnd();
            output.InscricaoSuframaCliente = cliente.InscricaoSuframa?.TrimEnd();
        }

        // The address lookup runs even when no person was found. The "first" address is the one
        // with the lowest Oid, and MunicipioCliente is null when the address has no city.
        var endereco = dbContext.Enderecos.AsNoTracking()
            .Include(p => p.Cidade)
            .Where(p => p.PessoaOid == nota.CodigoCliente)
            .OrderBy(p => p.Oid)
            .FirstOrDefault();

        if (endereco is not null)
        {
            output.RuaCliente = endereco.Rua?.TrimEnd();
            output.CepCliente = endereco.Cep?.TrimEnd();
            output.BairroCliente = endereco.Bairro?.TrimEnd();
            output.MunicipioCliente = endereco.Cidade?.Nome?.TrimEnd();
            output.NumeroCliente = endereco.Numero?.TrimEnd();
            output.ComplementoCliente = endereco.Complemento?.TrimEnd();
        }

        // Filial de abastecimento: a do pedido de compra atendido pela nota de entrada que gerou esta saída,
        // e o seu código no CD (de-para do WMS, dado adicional da pessoa da filial).
        int numeroOrdemEntrada = dbContext.ComplementosNotaFiscalEntrada
            .Where(p => p.SaidaCrossDocking == nota.NumeroOrdem)
            .Select(p => p.NumeroOrdem)
            .FirstOrDefault();

        // When no entry note points to this outbound note, numeroOrdemEntrada is 0 and the
        // purchase-order lookup runs with NumeroNota 0.
        string filialAbastecimento = dbContext.AtendePedidosCompra
            .Where(p => p.NumeroNota == numeroOrdemEntrada)
            .Select(p => p.PedidoFornecedor.FilialAbastecimento)
            .FirstOrDefault()?.TrimEnd();

        // Unlike the client fields, both branch fields default to an empty string, never to null.
        output.FilialAbastecimento = filialAbastecimento ?? string.Empty;
        output.FilialAbastecimentoCodigoCrossDocking = string.Empty;

        if (!string.IsNullOrWhiteSpace(filialAbastecimento))
        {
            // This is a two-step lookup: the branch code text gives the person's ItemOid, and that
            // person's cross-docking code is read next. If the first step finds nothing, the
            // second searches ItemOid 0.
            int oidPessoaFilial = dbContext.Aditivos
                .Where(p => p.DadoAdicionalOid == Oid.DadoAdicional.CODIGO_EMPRESA_FILIAL_NO_ENTERPRISE && p.ValorTexto == filialAbastecimento)
                .Select(p => p.ItemOid)
                .FirstOrDefault();

            output.FilialAbastecimentoCodigoCrossDocking = dbContext.Aditivos
                .Where(p => p.DadoAdicionalOid == Oid.DadoAdicional.WMS.MWS_CODIGO_PARA_CROSS_DOCKING_NO_CD && p.ItemOid == oidPessoaFilial)
                .Select(p => p.ValorTexto)
                .FirstOrDefault()?.TrimEnd() ?? string.Empty;
        }

        // Transportadora da nota.
        var transportadora = dbContext.Transportadoras.AsNoTracking()
            .Where(p => p.CodigoTran == nota.CodigoTransportadora)
            .Select(p => new { p.CgcCpf, p.Nome })
            .FirstOrDefault();

        // Both carrier fields are null when no carrier matches CodigoTransportadora.
        output.CnpjTransportadora = transportadora?.CgcCpf?.TrimEnd();
        output.NomeTransportadora = transportadora?.Nome?.TrimEnd();

        // Itens da nota.
        output.ListaDeItens = dbContext.ItensNotasFiscaisSaidas.AsNoTracking()
            .Where(p => p.NumeroOrdem == nota.NumeroOrdem)
            .OrderBy(p => p.Item)
            .Select(p => new ItensNota
            {
                CodigoItem = p.Id,
                CodigoProduto = p.CodigoProduto,
                ReferenciaProduto = p.Produto.Referencia,
                Quantidade = p.Quantidade,
                Peso = p.Quantidade * ((decimal?)p.Produto.PesoUnitario ?? 0),
            })
            .ToList();

        // Trimming happens in memory after the query has run. Peso was computed as quantity times
        // unit weight, with a missing unit weight counted as 0; for example, 3 × 2.5 gives 7.5.
        foreach (var item in output.ListaDeItens)
        {
            item.CodigoProduto = item.CodigoProduto?.TrimEnd();
            item.ReferenciaProduto = item.ReferenciaProduto?.TrimEnd();
        }

        return output;
    }
}
