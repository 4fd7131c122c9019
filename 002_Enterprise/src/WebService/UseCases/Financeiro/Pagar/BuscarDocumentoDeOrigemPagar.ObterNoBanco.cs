using Enterprise.UseCases.Financeiro.Contratos;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Pagar;

using Enterprise.Models;

public partial class BuscarDocumentoDeOrigemPagar {
    /// <summary>
    /// Busca o documento de origem a pagar (a nota/fatura de onde saem as contas a pagar) pelo oid.
    /// Quando o usuário tem filiais autorizadas, só traz documentos das filiais (destinatário) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> _ObterNoBanco(
        BuscarDocumentoDeOrigemPagarInput filtros,
        int? pagina,
        int? tamanhoPagina,
        Enterprise.Web.UsuarioLogado usuario,
        DB.EnterpriseDBContext dbContext) {
        IQueryable<DocumentoDeOrigem> query = dbContext.DocumentosDeOrigem
            .Include(p => p.Tpo)
            .Include(p => p.FormaDePagar)
            .Include(p => p.Destinatario)
            .Include(p => p.Emitente)
            .Include(p => p.Fornecedor)
            .Include(p => p.Representante)
            .Include(p => p.Tipo)
            .Include(p => p.Situacao)
            .Include(p => p.Moeda1)
            .Include(p => p.Moeda2)
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        if (filtros?.Oid != null && filtros.Oid != 0) {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0) {
            query = query.Where(p => filiais.Contains(p.DestinatarioOid));
        }

        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0) {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var documentos = query.ToList().Select(d => new DocumentoDeOrigemPagarOutput {
            Oid = d.Oid,
            Numero = d.Codigo?.TrimEnd(),
            Serie = d.Serie?.TrimEnd(),
            Descricao = d.Nome?.TrimEnd(),
            Valor = d.ValorNaMoeda1.GetValueOrDefault(),
            ValorNaMoeda2 = d.ValorNaMoeda2,
            Emissao = d.Emissao,
            Programacao = d.Programacao,
            Chegada = d.Chegada,
            TpoOid = d.TpoOid,
            TpoNome = d.Tpo?.Nome?.TrimEnd(),
            TpoHierarquiaMascara = d.Tpo?.HierarquiaMascara?.TrimEnd(),
            TpoHierarquiaNumero = d.Tpo?.HierarquiaNumero?.TrimEnd(),
            TpoCodigoReduzido = d.Tpo?.Codigo?.TrimEnd(),
            FilialOid = d.DestinatarioOid,
            Filial = d.Destinatario?.Nome?.TrimEnd(),
            TipoOid = d.TipoOid,
            Tipo = d.Tipo?.Nome?.TrimEnd(),
            Formula = d.Formula?.TrimEnd(),
            CodigoBarra = d.CodigoBarra?.TrimEnd(),
            NotaFiscalEletronica = d.NotaFiscalEletronica?.TrimEnd(),
            SituacaoOid = d.SituacaoOid,
            Situacao = d.Situacao?.Nome?.TrimEnd(),
            Moeda1Oid = d.Moeda1Oid,
            Moeda1 = d.Moeda1?.Nome?.TrimEnd(),
            Moeda2Oid = d.Moeda2Oid,
            Moeda2 = d.Moeda2?.Nome?.TrimEnd(),
            EnderecoOid = d.EnderecoOid,
            DestinatarioOid = d.DestinatarioOid,
            Destinatario = d.Destinatario?.Nome?.TrimEnd(),
            EmitenteOid = d.EmitenteOid,
            Emitente = d.Emitente?.Nome?.TrimEnd(),
            FornecedorOid = d.FornecedorOid,
            Fornecedor = d.Fornecedor?.Nome?.TrimEnd(),
            RepresentanteOid = d.RepresentanteOid,
            Representante = d.Representante?.Nome?.TrimEnd(),
            FormaDePagarOid = d.FormaDePagarOid,
            FormaDePagar = d.FormaDePagar?.Nome?.TrimEnd()
        }).ToList();

        return new ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarDocumentoDeOrigemPagarOutput { DocumentoDeOrigemPagar = documentos }
        };
    }
}
