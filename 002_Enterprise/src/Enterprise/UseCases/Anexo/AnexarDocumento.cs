/*
 * Attaches a disk file's text to an entity inside one transaction. Executar opens the transaction
 * on the given context and calls _Gravar. _Gravar stores the file as a new ItemExterno, classifies
 * that item under the OLE category, and links it to input.EntidadeOid through a new Anexo row. Any
 * exception rolls back and is turned into a failure result.
 */
using System;
using Enterprise;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Enterprise.Models;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;

namespace Enterprise.UseCases.Anexo
{
    public class AnexarDocumento : IAnexarDocumento
    {
        public ResultadoOperacao<AnexarDocumentoOutput> Executar(AnexarDocumentoInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            { 
                // The transaction is begun before _Gravar runs, so every write it makes falls
                // inside it.
                transactionContext.BeginTransaction(dbContext);

                var resultadoOperacao = new ResultadoOperacao<AnexarDocumentoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _Gravar(input, dbContext),
                    Erro = null
                };

                // Commit is reached only if _Gravar returned; if it throws, the initializer is
                // abandoned and control goes to the catch.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Undoes whatever _Gravar already wrote, such as the saved ItemExterno when a
                // later step fails.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<AnexarDocumentoOutput>.Obter(e);
            }
        }

        private AnexarDocumentoOutput _Gravar(AnexarDocumentoInput input, EnterpriseDBContext dbContext)
        {
            // On .NET Core only a few encodings are built in, and GetEncoding(1252) throws unless
            // this provider is registered first.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            var cp1252 = System.Text.Encoding.GetEncoding(1252);   // Windows-1252
            // The whole file is read into memory, and a missing or unreadable file throws here,
            // which rolls back the transaction.
            var ol = new ItemExterno()
            {
                Oid = new GerarOid().Executar<ItemExterno>(dbContext),
                EscopoOid = 7,
                CriadoPorOid = input.UsuarioOid,
                AtualizadoPorOid = input.UsuarioOid,
                CriadoEm = input.Data,
                AtualizadoEm = input.Data,
                Codigo = input.NomeAnexo,
                Nome = input.NomeAnexo,
                Observacao = string.Empty,
                DadoTexto = System.IO.File.ReadAllText(input.NomeArquivoDisco, cp1252)
            };
            ol.PreservarCamposDeAuditoriaPreenchidos();            
            dbContext.SaveOrUpdateEntity(ol);

            var lClassificacao = new Classificacao()
            {
                Oid = new GerarOid().Executar<Classificacao>(dbContext),
                CategoriaOid = Oids.Oid.Classificacao.OLE,
                ItemOid = ol.Oid
            };
            dbContext.Classificacoes.Add(lClassificacao);
            
            var anexo = new Models.Anexo()
            {
                Oid = new GerarOid().Executar<Models.Anexo>(dbContext),
                EntidadeOid = input.EntidadeOid,
                ItemOid = ol.Oid,
                Data = input.Data
            };
            dbContext.Anexos.Add(anexo);            
            // This one call persists both the Classificacao and the Anexo added above.
            dbContext.SaveChanges();

            return new AnexarDocumentoOutput
            {
                OidAnexo = anexo.Oid,
                OidItemExterno = ol.Oid,
            };
        }
    }
}
