/*
 * Adds document types to one payment method of an existing offer inside a single database
 * transaction. Executar begins the transaction and validates the input. On success,
 * _ContinuarAposValidacoes takes a per-offer lock row, replaces the placeholder rows, inserts one
 * PromocaoPlano per document type, writes an audit log, and releases the lock. The returned status
 * alone decides commit or rollback. Any exception is rolled back and turned into an error result.
 * Both underscore methods rely on the transaction Executar has already begun, so their writes can
 * be undone.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta
{
    public class CadastrarTipoDocumentoFormaPagamentoOferta
    {
        public ResultadoOperacao<ListaFormaPagamentoOutput> Executar(CadastrarTipoDocumentoFormaPagamentoOfertaInput input, EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext)
        {
            try
            {
                // The five-minute command timeout is set before the transaction starts, so it
                // covers every query and save made through this context in the run.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                transactionContext.BeginTransaction(dbContext);

                // Validation reads through the same context and transaction as the later writes.
                ResultadoValidacao<CadastrarTipoDocumentoFormaPagamentoOfertaInput> validacoes = _ExecutarValidacoes(input, dbContext);

                ResultadoOperacao<ListaFormaPagamentoOutput> resultado;
                // When validation fails, its combined message is put into the E000A template
                // through the %mensagem placeholder.
                if(validacoes.DadosValidos)
                    resultado = _ContinuarAposValidacoes(input, dbContext, transactionContext);
                else
                    resultado = new ResultadoOperacao<ListaFormaPagamentoOutput>() { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } }) } };

                // Only Status decides here. If the audit log fails later, Status is ERRO, so the
                // rows already inserted are rolled back.
                if (resultado.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Exceptions from validation or writing land here, such as a non-numeric document
                // type from int.Parse. They are rolled back and turned into a result instead of
                // being rethrown.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<ListaFormaPagamentoOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<CadastrarTipoDocumentoFormaPagamentoOfertaInput> _ExecutarValidacoes(CadastrarTipoDocumentoFormaPagamentoOfertaInput input, EnterpriseDBContext dbContext)
        {
            // Each entry is trimmed and parsed, so [" 12", "7 "] becomes [12, 7]. A null list
            // becomes empty, so the required-list rule below reports it instead of a null
            // reference being thrown.
            List<int> listaOidTiposDocumentos = (from tipoDocumento in (input.TiposDeDocumento ?? Enumerable.Empty<string>()) select int.Parse(tipoDocumento.Trim())).ToList();

            // Persons classified under the credit-wallet or card-brand categories count as valid
            // document types. This query is not run until it is combined with TiposDocumentos
            // below.
            var tiposDocumentos = (from pessoa in dbContext.Pessoas
                                   join classificacao in dbContext.Classificacoes
                                   on pessoa.Oid equals classificacao.ItemOid
                                   select new { Pessoa = pessoa, Classificacao = classificacao })
                                   .Where(x => new List<int?> { (int)Classificacoes.CARTEIRAS_DE_CREDITO, (int)Classificacoes.BANDEIRAS_DE_CARTAO }.Contains(x.Classificacao.CategoriaOid))
                                   .Select(x => x.Pessoa.Oid);

            // The union runs in the database and is loaded once, so the membership checks that
            // follow run in memory.
            var tiposDocumentosCombinados = (tiposDocumentos.Union(dbContext.TiposDocumentos.Select(td => td.Oid))).ToList() ?? new List<int>();

            // Ids missing from the accepted set: input [12, 7] against the set {7} gives [12].
            var tiposDocumentosNaoCadastrados = listaOidTiposDocumentos.Where((oid) => !tiposDocumentosCombinados.Any((i) => i == oid)).ToList();
            // Runs one database Any query per input id, to find ids already linked to this offer.
            var tiposDocumentosJaCadastradosParaOferta = listaOidTiposDocumentos.Where((oid) => dbContext.PromocoesPlano.Any((i) => i.OidPromocao == input.OidOferta && i.OidTipoDocumento == oid)).ToList();

            List<int> idsFormaPagamento = dbContext.Agrupamentos.Where(i => i.PapelOid == (int)Grupos.TIPOS_DE_PAGAMENTO && i.GrupoOid == input.OidFormaDePagamento).Select(x => x.ItemOid).ToList();
            // Except also removes duplicates: input [5, 5, 9] against [5] gives [9].
            var tiposDocumentosNaoRelacionadosFormaPagamento = listaOidTiposDocumentos.Except(idsFormaPagamento).ToList();

            // All the lists are computed before the pipeline is built, so each interpolated
            // message already names the offending ids.
            var validador = new PipelineValidacoes<CadastrarTipoDocumentoFormaPagamentoOfertaInput>(input)
                .Adicionar(a => dbContext.PromocoesPlano.Any(i => i.OidPromocao == input.OidOferta), "Oferta não cadastrada")
                .Adicionar(a => input.TiposDeDocumento != null && input.TiposDeDocumento.Count > 0, "Obrigatório informar Tipos de Documento.")
                .Adicionar(a => dbContext.PromocoesPlano.Any(i => i.OidPlanoPagamento == input.OidFormaDePagamento && i.OidPromocao == input.OidOferta), "Forma de pagamento não cadastrada para esta oferta")
                .Adicionar(a => tiposDocumentosNaoCadastrados.Count == 0, $"Tipo(s) de Documento /Financeira / Administradora de cartão [{string.Join(",", tiposDocumentosNaoCadastrados)}] não cadastrada(s).")
                .Adicionar(a => tiposDocumentosJaCadastradosParaOferta.Count == 0, $"Tipo(s) de Documento [{string.Join(",", tiposDocumentosJaCadastradosParaOferta)}] já faz(em) parte da oferta.")
                .Adicionar(a => tiposDocumentosNaoRelacionadosFormaPagamento.Count == 0, $"Tipo(s) de Documento [{string.Join(",", tiposDocumentosNaoRelacionadosFormaPagamento)}] não está relacionado a forma de pagamento [{input.OidFormaDePagamento}].");

            return validador.Executar();
        }

        public ResultadoOperacao<ListaFormaPagamentoOutput> _ContinuarAposValidacoes(CadastrarTipoDocumentoFormaPagamentoOfertaInput input, EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transactionContext)
        {
            // The lock is a ChaveUnica row described as ##OFERTA## plus the offer id. If it
            // exists, another run holds it. Returning here, before the try, keeps the finally
            // block from deleting that run's lock.
            ChaveUnica chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}").SingleOrDefault();
            if (chaveUnica != null) return new ResultadoOperacao<ListaFormaPagamentoOutput>()
            {
                Resultado = null,
                Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = $"Oferta [{input.OidOferta}] já em uso." },
                Status = StatusOperacao.ERRO
            };
            
            try
            {
                //Bloqueador que impede de executar o procedimento ao mesmo tempo para a mesma oferta
                GerarChaveUnica gerarChaveUnica = new();
                // Creates the lock row. The lambda returns the current value unchanged, whatever
                // the attempt count.
                gerarChaveUnica.Executar(input.OidOferta, "##OFERTA##", dbContext, (valorAtual, numeroTentativas) => valorAtual);

                // Existing rows for this offer and payment method that point to the generic
                // receiving-document type are removed before the real types are inserted.
                List<PromocaoPlano> promocoesPlanoAnteriores = dbContext.PromocoesPlano.Where((i) => i.OidPromocao == input.OidOferta && i.OidPlanoPagamento == input.OidFormaDePagamento && i.OidTipoDocumento == (int)Pessoas.TIPOS_DE_DOCUMENTO_DE_RECEBIMENTO).Select(i => i).ToList();

                // Validation has already required a non-empty list, so no null fallback is needed
                // here.
                var listOidTiposDocumentos = (from tipoDocumento in input.TiposDeDocumento select int.Parse(tipoDocumento.Trim())).ToList();

                Promocao promocao = dbContext.Promocoes.Find(input.OidOferta);
                List<PromocaoPlano> listaPromocaoPlano = new();

                if (promocoesPlanoAnteriores.Count > 0) promocoesPlanoAnteriores.ForEach((regitro) =>
                {
                    dbContext.PromocoesPlano.Remove(regitro);
                    // Each removal is saved at once but stays inside the open transaction.
                    dbContext.SaveChanges();
                });
               
                listOidTiposDocumentos.ForEach((oid) =>
                {
                    // Every row gets its own oid from a procedure call, so each document type
                    // costs one extra database round trip. All rows share the same
                    // AplicaTaxaPadrao value.
                    PromocaoPlano promocaoPlano = new()
                    {
                        Oid = new GerarOidAtualOidProcedure().Executar(dbContext),
                        OidPlanoPagamento = input.OidFormaDePagamento,
                        OidPromocao = input.OidOferta,
                        OidTipoDocumento = oid,
                        AplicaTaxaPadrao = input.AplicarTaxaPadrao
                    };
                    listaPromocaoPlano.Add(promocaoPlano);
                    dbContext.PromocoesPlano.Add(promocaoPlano);
                });
                // A single save inserts all the new rows.
                dbContext.SaveChanges();

                listaPromocaoPlano.ForEach(promocaoPlano =>
                {
                    // The navigations are loaded after the save, so the output can show payment
                    // method and document type names.
                    dbContext.Entry(promocaoPlano).Reference(p => p.FormaDePagamento).Load();
                    dbContext.Entry(promocaoPlano).Reference(p => p.TipoDocumento).Load();
                });

                // Long names are cut to their first 100 characters for the history text. A
                // 130-character name keeps characters 0 to 99.
                string nomePromocao = promocao.Nome.Length > 100 ? promocao.Nome[..100] : promocao.Nome;

                // The log is written through the same context and transaction. Its status and
                // error become this method's result.
                ResultadoOperacao<bool> resultadoGravarLog = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.ATUALIZACAO,
                    Historico = $"Alteração [{nomePromocao}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                    HistoricoAlteracao = "Inclusão dos tipos de documento [" + string.Join(",", input.TiposDeDocumento) + "]",
                    Filial = dbContext.Filiais.Find(input.OidFilialUsuario).CodigoFilial,
                    UsuarioOid = input.OidUsuario,
                    Opcao = $"API Enterprise - POST - Ofertas/{input.OidOferta}/formasDePagamento/{input.OidFormaDePagamento}/tiposDeDocumento",
                    Arquivo = "PROMOCAOPLA"
                }, dbContext, transactionContext);

                // Document types accepted from the Pessoas classifications may have no
                // TipoDocumento navigation, so the name is then looked up in Pessoas.
                List<DadosFormaPagamentoOutput> listaDadosFormaPagamentoOutput = listaPromocaoPlano.Select(promocaoPlano => new DadosFormaPagamentoOutput
                {
                    PromocaoPlano = promocaoPlano,
                    NomeFormaDePagamento = promocaoPlano.FormaDePagamento?.Nome,
                    NomeTipoDocumento = promocaoPlano.TipoDocumento?.Nome ?? dbContext.Pessoas.Find(promocaoPlano.OidTipoDocumento)?.Nome
                }).ToList();

                // Resultado is null unless the log reports SUCESSO.
                return new ResultadoOperacao<ListaFormaPagamentoOutput>
                {
                    Resultado = resultadoGravarLog.Status != StatusOperacao.SUCESSO ? null : new ListaFormaPagamentoOutput
                    {
                        Promocao = promocao,
                        ListaPromocoesPlano = listaDadosFormaPagamentoOutput,
                    },
                    Erro = resultadoGravarLog.Erro,
                    Status = resultadoGravarLog.Status                    
                };
            }
            catch (Exception)
            {
                // Rethrowing still runs the finally block, which releases the lock, and lets
                // Executar roll back.
                throw;
            }
            finally
            {
                using EnterpriseDBContext dbContextNovo = dbContext.ObterNovo(false);
                // The lock row is found and removed through the context from ObterNovo, which is
                // disposed at the end of the block, not through dbContext. This happens on both
                // success and exception.
                chaveUnica = dbContextNovo.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}").SingleOrDefault();
                if (chaveUnica != null)
                {
                    dbContextNovo.ChavesUnicas.Remove(chaveUnica);
                    dbContextNovo.SaveChanges();
                }
            }
        }
    }
}
