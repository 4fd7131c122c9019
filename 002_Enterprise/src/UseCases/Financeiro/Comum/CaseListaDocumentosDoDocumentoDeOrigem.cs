/*
 * Lists the accounts payable or receivable that reference an origin document, and checks that the
 * first document's branch is authorized for the logged-in user. Executar calls _ObterNoBanco and
 * then records the first failing check as a message: nothing found, or branch not authorized. Any
 * message yields status ERRO with code E000D; otherwise the list is returned with SUCESSO.
 * _ObterNoBanco chooses the table by tipo, loads Situacao and Moeda1, and maps each row. It takes
 * FilialOid from DestinatarioOid for payables and EmitenteOid for receivables.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Financeiro.Comum
{
    public class BuscarListaDocumentosDoDocumentoDeOrigem
    {
        public ResultadoOperacao<BuscarListContasDoDocumentoDeOrigemOutput> Executar(int oidDocumentoOrigem, ClassesMasterEn tipo, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                // 1- Validacoes
                IList<ContaDeOrigemListaDocumetosOutput> lista;
                // Status is left unset here and is assigned in exactly one of the two branches
                // further down.
                var response = new ResultadoOperacao<BuscarListContasDoDocumentoDeOrigemOutput>()
                {
                    Resultado = null,
                    Erro = null
                };

                lista = _ObterNoBanco(oidDocumentoOrigem, tipo, usuario, dbContext);

                // An empty message means no check has failed yet. The branch check only runs while
                // it is still empty, so the first failure's message is the one reported.
                string mensagem = "";
                if (lista == null || lista?.Count == 0)
                {
                    mensagem = "Nenhum registro encontrado";
                }

                // Only lista[0] is checked, matching both its FilialOid and the user's OidEmpresa.
                // A null user or null FiliaisAutorizadas falls through to 0, so the document is
                // treated as not authorized.
                if (string.IsNullOrWhiteSpace(mensagem) && lista != null && lista.Count > 0)
                {
                    // Filiais autotizadas para o usuário
                    bool filialAutorizada = (usuario?.FiliaisAutorizadas?.Where(x => x.Oid == lista[0].FilialOid && x.EmpresaOid == usuario.OidEmpresa)?.Select(x=> x.Oid)?.FirstOrDefault() ?? 0) > 7;

                    if (!filialAutorizada)
                    {
                        mensagem = "Filial do documento não é autorizada para o usuário logado";
                    }
                }

                // When a message was set, Resultado stays null and only Erro and Status are
                // filled.
                if (!string.IsNullOrWhiteSpace(mensagem))
                {
                    response.Status = StatusOperacao.ERRO;
                    response.Erro = new ErroSistema
                    {
                        CodigoErro = "E000D",
                        Mensagem = mensagem,
                    };
                }
                else
                {
                    response.Resultado = new BuscarListContasDoDocumentoDeOrigemOutput()
                    {
                        Contas = lista
                    };
                    response.Status = StatusOperacao.SUCESSO;
                }

                return response;
            }
            catch (Exception ex)
            {
                // The exception's own message is passed along, so the text thrown for an
                // unsupported tipo also reaches the caller.
                return ObterResultadoOperacaoParaExcecao<BuscarListContasDoDocumentoDeOrigemOutput>.Obter(ex, ex.Message);
            }
        }

        public IList<ContaDeOrigemListaDocumetosOutput> _ObterNoBanco(int oidDocumentoOrigem, ClassesMasterEn tipo, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var retorno = new List<ContaDeOrigemListaDocumetosOutput>();

            IQueryable<DocumentoDeOrigem>? query = null;

            // Only ContaAPagar and ContaAReceber are handled; any other tipo throws, and Executar
            // turns that into an error result.
            if (tipo == ClassesMasterEn.ContaAPagar)
            {
                query = dbContext.ContasAPagar.Select(doc => doc)
                                .Where(x => x.DocumentoDeOrigemAPagarOid == oidDocumentoOrigem)
                                .Where(x => x.DocumentoDeOrigemAPagarOid > 9);
            }
            else if(tipo == ClassesMasterEn.ContaAReceber)
            {
                query = dbContext.ContasAReceber.Select(doc => doc)
                                .Where(x => x.DocumentoDeOrigemAReceberOid == oidDocumentoOrigem)
                                .Where(x => x.DocumentoDeOrigemAReceberOid > 9);
            }
            else
            {
                throw new Exception($"Tipo de documento [{tipo}] não é valido para essa operação.");
            }

            // Situacao and Moeda1 are included so their names can be read during mapping.
            // AsNoTracking keeps the context from tracking entities that are only read here.
            query = query
                        .Include(p => p.Situacao)
                        .Include(p => p.Moeda1)
                        .AsNoTracking();

            if (tipo == ClassesMasterEn.ContaAPagar)
            {
                query = query.Cast<ContaAPagar>();
            }
            else if (tipo == ClassesMasterEn.ContaAReceber)
            {
                query = query.Cast<ContaAReceber>();
            }

            var docList = query.ToList();

            if (docList != null && docList.Count > 0)
            {
                foreach (var doc in docList)
                {
                    var contaOutput =  new ContaDeOrigemListaDocumetosOutput{
                        DocumentoOid = doc.Oid,
                        Numero = doc.Codigo?.TrimEnd() ?? "",
                        Valor = doc.ValorNaMoeda1!.Value,
                        Moeda = doc.Moeda1?.Nome?.TrimEnd() ?? "",
                        Situacao = doc.Situacao?.Nome?.TrimEnd() ?? "",
                        Descricao = doc.Nome ?? "",
                        Tipo = tipo
                     };
                     // The cast to the concrete type is needed because CreditoAcumulado,
                     // Vencimento and the branch oid are read from the subclasses. A null
                     // CreditoAcumulado throws in the same way as ValorNaMoeda1.
                     if(tipo == ClassesMasterEn.ContaAPagar){
                        contaOutput.Creditos = ((Models.ContaAPagar)doc).CreditoAcumulado!.Value;
                        contaOutput.Vencimento = ((Models.ContaAPagar)doc).Vencimento;
                        contaOutput.FilialOid = ((Models.ContaAPagar)doc).DestinatarioOid;

                     }else if(tipo == ClassesMasterEn.ContaAReceber){
                        contaOutput.Creditos = ((Models.ContaAReceber)doc).CreditoAcumulado!.Value;
                        contaOutput.Vencimento = ((Models.ContaAReceber)doc).Vencimento;
                        contaOutput.FilialOid = ((Models.ContaAReceber)doc).EmitenteOid;
                     }
                    retorno.Add(contaOutput);
                }
            }

            return retorno;
        }
    }

    public record BuscarListContasDoDocumentoDeOrigemOutput
    {
        public IList<ContaDeOrigemListaDocumetosOutput> Contas {get; set;}
    }
}
