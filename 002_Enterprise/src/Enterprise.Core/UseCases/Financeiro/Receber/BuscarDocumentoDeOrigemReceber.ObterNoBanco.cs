using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Financeiro.Receber;

using Enterprise.Models;

public partial class BuscarDocumentoDeOrigemReceber
{
    /// <summary>
    /// Busca o documento de origem a receber (a nota/fatura de onde saem as contas a receber) pelo oid.
    /// Quando o usuário tem filiais autorizadas, só traz documentos das filiais (emitente) autorizadas.
    /// </summary>
    private ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> _ObterNoBanco(BuscarDocumentoDeOrigemReceberInput filtros, int? pagina, int? tamanhoPagina, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        IQueryable<DocumentoDeOrigem> query = dbContext.DocumentosDeOrigem
            .Include(p => p.Tpo)
            .Include(p => p.FormaDePagar)
            .Include(p => p.Destinatario)
            .Include(p => p.Emitente)
            .Include(p => p.Cliente)
            .Include(p => p.Tipo)
            .Include(p => p.Situacao)
            .Include(p => p.Moeda1)
            .Include(p => p.Moeda2)
            .AsNoTracking()
            .Where(p => p.Oid > 7);

        if (filtros?.Oid != null && filtros.Oid != 0)
        {
            query = query.Where(p => p.Oid == filtros.Oid);
        }

        var filiais = usuario?.ObterOidsFiliaisAutorizadas() ?? new int[0];
        if (filiais.Length > 0)
        {
            query = query.Where(p => filiais.Contains(p.EmitenteOid));
        }

        query = query.OrderBy(p => p.Oid);
        if (pagina.HasValue && tamanhoPagina.HasValue && tamanhoPagina.Value > 0)
        {
            query = query.Skip((Math.Max(pagina.Value, 1) - 1) * tamanhoPagina.Value).Take(tamanhoPagina.Value);
        }

        var documentos = query.ToList().Select(d => new DocumentoDeOrigemReceberOutput
        {
            Oid = d.Oid,
            Numero = d.Codigo?.TrimEnd(),
            Serie = d.Serie?.TrimEnd(),
            Descricao = d.Nome?.TrimEnd(),
            Valor = d.ValorNaMoeda1.GetValueOrDefault(),
            ValorNaMoeda2 = d.ValorNaMoeda2,
            Emissao = d.Emissao,
            Programacao = d.Programacao,
            Saida = d.Chegada,
            TpoOid = d.TpoOid,
            TpoNome = d.Tpo?.Nome?.TrimEnd(),
            TpoHierarquiaMascara = d.Tpo?.HierarquiaMascara?.TrimEnd(),
            TpoHierarquiaNumero = d.Tpo?.HierarquiaNumero?.TrimEnd(),
            TpoCodigoReduzido = d.Tpo?.Codigo?.TrimEnd(),
            FilialOid = d.EmitenteOid,
            Filial = d.Emitente?.Nome?.TrimEnd(),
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
            Endereco = ConversorContaAReceberOutput._ObterEndereco(d.EnderecoOid, dbContext),
            EmitenteOid = d.EmitenteOid,
            Emitente = d.Emitente?.Nome?.TrimEnd(),
            ClienteOid = d.ClienteOid,
            Cliente = d.Cliente?.Nome?.TrimEnd(),
            DestinatarioOid = d.DestinatarioOid,
            Destinatario = d.Destinatario?.Nome?.TrimEnd(),
            FormaDePagarOid = d.FormaDePagarOid,
            FormaDePagar = d.FormaDePagar?.Nome?.TrimEnd()
        }).ToList();

        return new ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new BuscarDocumentoDeOrigemReceberOutput { DocumentoDeOrigemReceber = documentos }
        };
    }
}
