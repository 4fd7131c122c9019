/*
 * Creates a CRM deal (CrmPosNegocio) and its first follow-up activity (CrmAtividade) for an Obra
 * looked up by id, all inside one transaction. Executar opens the transaction and runs the
 * validations. It then either builds and saves the records or returns error E000A. It commits in
 * both cases, and on any exception it rolls back and turns the exception into a result. The
 * validation and creation phases both load the Obra through the same _ObterObraPorId delegate.
 * When the client has no Agrupamento yet, one is created from the obra's first technician and used
 * as the deal's contact.
 */
using System;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using System.Linq;
using System.Collections.Generic;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Mensageria;

namespace Enterprise.UseCases.CRM
{
    using Enterprise.Models;

    public class GerarCrmObra
    {
        /// <summary>
        /// Loads the Obra with its indicator and technician relations included, since the creation
        /// phase reads both collections. SingleOrDefault yields null when no Obra has the id and
        /// throws if more than one matches.
        /// </summary>
        private Func<int, EnterpriseDBContext, Obra> _ObterObraPorId = new Memoize<int, EnterpriseDBContext, Obra>((int idObra, EnterpriseDBContext dbContext) =>
        {
            var record = dbContext.Obras
                .Include(x => x.RelacionamentoObrasIndicadores)
                .Include(x => x.RelacionamentoObrasTecnicos)
                .Where(x => x.Id == idObra)
                .SingleOrDefault();

            dbContext.DisposeEntity(record);

            return record;

        });
        /// <summary>
        /// The same note is written on both the deal and its activity.
        /// </summary>
        private static readonly string OBSERVACAO = "Cadastramento de Novo Negócio pelo aplicativo Cadastro de Obra";

        public ResultadoOperacao<GerarCrmObraOutput> Executar(GerarCrmObraInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation, so the duplicate check and the inserts
                // run in the same transaction.
                transactionContext.BeginTransaction(dbContext);

                var resultValidacao = this._ExecutarValidacoes(input, dbContext);

                // On failed validation the pipeline's message replaces %mensagem in the E000A
                // text, and nothing has been written.
                ResultadoOperacao<GerarCrmObraOutput> result = resultValidacao.DadosValidos ?
                    this._ContinuarAposValidacoes(input, dbContext) :
                    new ResultadoOperacao<GerarCrmObraOutput>() {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema() { 
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultValidacao.Mensagem }
                            })
                        }
                    }
                ;

                // Reached on both success and validation failure, so a rejected request still ends
                // with a commit rather than a rollback.
                transactionContext.Commit();

                return result;
            }
            catch (Exception e)
            {
                // Any throw lands here, including SaveChanges failures and a null ClienteOid read
                // through .Value, so every insert from this call is undone.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<GerarCrmObraOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The rules check three things in turn: the Obra exists, its StatusCadastro equals
        /// COMPLETO, and no CrmPosNegocio already has the same trimmed name for the same client.
        /// For example, Apelido " Casa A " and an existing Nome "Casa A" with an equal ClienteOid
        /// count as a duplicate.
        /// </summary>
        private ResultadoValidacao<GerarCrmObraInput> _ExecutarValidacoes(
            GerarCrmObraInput input,
            EnterpriseDBContext dbContext
        )
        {
            var obra = this._ObterObraPorId(input.IdObra, dbContext);

            return new PipelineValidacoes<GerarCrmObraInput>(input)
                .Adicionar(_ => obra != null, _ => $"A Obra de ID informado ({input.IdObra}) não foi encontrada.")
                .Adicionar(_ => obra.StatusCadastro == StatusCadastro.COMPLETO.ToString(), _ => $"A Obra de ID informado ({input.IdObra}) encontra-se INCOMPLETA.")
                .Adicionar(_ => dbContext.CrmPosNegocios.Where(x => x.Nome.Trim() == obra.Apelido.Trim() && x.ClienteOid == obra.ClienteOid.Value).FirstOrDefault() == null, _ => $"A Obra de ID informado ({input.IdObra}) já possui registro de CRM (CRM_POS_NEGOCIO).")
                .Executar();
        }

        private ResultadoOperacao<GerarCrmObraOutput> _ContinuarAposValidacoes(
            GerarCrmObraInput input,
            EnterpriseDBContext dbContext
        )
        {
            // Every timestamp below (CriadoEm, AtualizadoEm, DataProvavel, Data, ProximoContato)
            // uses this one database-supplied value, so they are all equal.
            var agora = new ObterDataHoraBD().Executar(dbContext);

            var obra = this._ObterObraPorId(input.IdObra, dbContext);

            // Takes the first Agrupamento grouped under the obra's client as the contact. If none
            // exists, _CadastrarContatoObra creates one.
            var agrupamento = dbContext.Agrupamentos
                .Select(x => x)
                .Include(x => x.Item)
                .Where(x => x.GrupoOid == obra.ClienteOid)
                .FirstOrDefault();

            agrupamento = agrupamento ?? _CadastrarContatoObra(obra, dbContext);



            // The seller is the Vendedor whose Codigo matches the obra's, falling back to 7 when
            // none matches; more than one match makes SingleOrDefault throw. The indicator is the
            // first related ProfissionalIndicadorOid, or 7 when there is none.
            var novoCrmPosNegocio = new CrmPosNegocio()
            {
                Oid = new GerarOid().Executar<CrmPosNegocio>(dbContext),
                Nome = obra.Apelido,
                Observacao = OBSERVACAO,
                CriadoEm = agora,
                AtualizadoEm = agora,
                CriadoPorOid = input.UsuarioOid,
                AtualizadoPorOid = input.UsuarioOid,
                EscopoOid = 7,
                ClienteOid = obra.ClienteOid.Value,
                ContatoOid = agrupamento.Oid,
                VendedorOid = dbContext.Vendedores.Where(x => x.Codigo == obra.CodigoVendedor).SingleOrDefault()?.PessoaOid ?? 7,
                IndicadorOid = obra.RelacionamentoObrasIndicadores.FirstOrDefault()?.ProfissionalIndicadorOid ?? 7,
                DataProvavel = agora,
                ValorProvavel = obra.PrevisaoCusto
            };

            novoCrmPosNegocio.PreservarCamposDeAuditoriaPreenchidos();

            // The deal's Oid is generated before saving, so the activity can reference it in the
            // same SaveChanges. Seller and contact are copied from the deal, and the current and
            // next activity are both FOLLOW_UP.
            var crmAtividade = new CrmAtividade()
            {
                Oid = new GerarOid().Executar<CrmAtividade>(dbContext),
                ClienteOid = obra.ClienteOid.Value,
                CrmPosNegocioOid = novoCrmPosNegocio.Oid,
                AtividadeOid = Oid.Categoria.FOLLOW_UP,
                VendedorOid = novoCrmPosNegocio.VendedorOid,
                ProximoVendedorOid = novoCrmPosNegocio.VendedorOid,
                ContatoOid = novoCrmPosNegocio.ContatoOid,
                Data = agora,
                ProximoContato = agora,
                ProximaAtividadeOid = Oid.Categoria.FOLLOW_UP,
                Observacao = OBSERVACAO,
            };

            // Both entities are added before a single SaveChanges, so they are persisted together.
            dbContext.Add(novoCrmPosNegocio);
            dbContext.Add(crmAtividade);
            dbContext.SaveChanges();

            return new ResultadoOperacao<GerarCrmObraOutput>() {
                Status = StatusOperacao.SUCESSO,
                Resultado = new GerarCrmObraOutput() { OidCrmObra = novoCrmPosNegocio.Oid },
                Erro = null,
            };
        }

        /// <summary>
        /// Links the client (GrupoOid) to the obra's first technician (ItemOid) with role
        /// CARGO_TECNICO. With no technician, FirstOrDefault yields null and reading TecnicoOid
        /// throws, which Executar catches and rolls back. The returned entity's Oid becomes
        /// ContatoOid.
        /// </summary>
        private Agrupamento _CadastrarContatoObra(Obra obra, EnterpriseDBContext dbContext)
        {
            var technico = new Agrupamento()
            {
                Oid = new GerarOid().Executar<Agrupamento>(dbContext),
                GrupoOid = obra.ClienteOid.Value,
                ItemOid = obra.RelacionamentoObrasTecnicos.FirstOrDefault().TecnicoOid,
                PapelOid = Oid.Categoria.CARGO_TECNICO
            };

            var result = dbContext.SaveOrUpdateEntity<Agrupamento>(technico);

            return result;
        }
    }
}
