/*
 * Creates a CRM deal (CrmPosNegocio) and its follow-up activity (CrmAtividade) from an Obra the
 * caller has already loaded, inside one transaction. Executar validates, then either saves both
 * records or returns error E000A. It commits in both cases, and on any exception it rolls back and
 * converts the exception into a result. The only rule checked is that the Obra is complete; this
 * class has no existence or duplicate-deal check. A missing client contact is created from the
 * obra's first technician.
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

    public class GravarCrmObra
    {
        private static readonly string OBSERVACAO = "Cadastramento de Novo Negócio pelo aplicativo Cadastro de Obra";

        /// <summary>
        /// usuarioOid may be null and is copied as is into both audit user fields of the deal.
        /// </summary>
        public ResultadoOperacao<GravarCrmObraOutput> Executar(
            Obra obra,
            int? usuarioOid,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext
        )
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultValidacao = this._ExecutarValidacoes(obra, dbContext);

                // On failure the validation message fills %mensagem in the E000A text; nothing has
                // been written at that point.
                ResultadoOperacao<GravarCrmObraOutput> result = resultValidacao.DadosValidos ?
                    this._ContinuarAposValidacoes(obra, usuarioOid, dbContext) :
                    new ResultadoOperacao<GravarCrmObraOutput>() {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultValidacao.Mensagem }
                            })
                        }
                    }
                ;

                // Runs for both the success and the validation-failure result.
                transactionContext.Commit();

                return result;
            }
            catch (Exception e)
            {
                // Undoes the contact and deal inserts if anything threw, such as a null ClienteOid
                // read through .Value or SaveChanges failing.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<GravarCrmObraOutput>.Obter(e);
            }
        }

        private ResultadoValidacao<Obra> _ExecutarValidacoes(
            Obra obra,
            EnterpriseDBContext dbContext
        )
        {
            // Only StatusCadastro is checked; the message uses obra.Id, so obra must not be null.
            return new PipelineValidacoes<Obra>(obra)
                .Adicionar(_ => obra.StatusCadastro == StatusCadastro.COMPLETO.ToString(), _ => $"A Obra de ID informado ({obra.Id}) encontra-se INCOMPLETA.")
                .Executar();
        }

        private ResultadoOperacao<GravarCrmObraOutput> _ContinuarAposValidacoes(
            Obra obra,
            int? usuarioOid,
            EnterpriseDBContext dbContext
        )
        {
            // One database time value is shared by every timestamp on the deal and the activity.
            var agora = new ObterDataHoraBD().Executar(dbContext);

            // Uses the first Agrupamento under the obra's client as the contact; when none exists,
            // one is created from the first technician.
            var agrupamento = dbContext.Agrupamentos
                .Select(x => x)
                .Include(x => x.Item)
                .Where(x => x.GrupoOid == obra.ClienteOid)
                .FirstOrDefault();

            agrupamento = agrupamento ?? _CadastrarContatoObra(obra, dbContext);

            // More than one Vendedor with the same Codigo makes SingleOrDefault throw; no match
            // gives 7.
            var vendedorOid = dbContext.Vendedores.Where(x => x.Codigo == obra.CodigoVendedor)
                                    .SingleOrDefault()
                                    ?.PessoaOid ?? 7;

            // Read from the passed Obra's navigation collection, not queried, so the result
            // depends on what the caller loaded; an empty collection gives 7.
            var profissionalIndicadorOid = obra.RelacionamentoObrasIndicadores.FirstOrDefault()
                                                ?.ProfissionalIndicadorOid ?? 7;

            var novoCrmPosNegocio = new CrmPosNegocio()
            {
                Oid = new GerarOid().Executar<CrmPosNegocio>(dbContext),
                Nome = obra.Apelido,
                Observacao = OBSERVACAO,
                CriadoEm = agora,
                AtualizadoEm = agora,
                CriadoPorOid = usuarioOid,
                AtualizadoPorOid = usuarioOid,
                EscopoOid = 7,
                ClienteOid = obra.ClienteOid.Value,
                ContatoOid = agrupamento.Oid,
                VendedorOid = vendedorOid,
                IndicadorOid = profissionalIndicadorOid,
                DataProvavel = agora,
                ValorProvavel = obra.PrevisaoCusto
            };

            novoCrmPosNegocio.PreservarCamposDeAuditoriaPreenchidos();

            // The deal's Oid is generated beforehand, so the activity can point at it before
            // either record is saved.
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

            // A single SaveChanges persists the deal and activity together.
            dbContext.Add(novoCrmPosNegocio);
            dbContext.Add(crmAtividade);
            dbContext.SaveChanges();

            return new ResultadoOperacao<GravarCrmObraOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new GravarCrmObraOutput() { OidCrmObra = novoCrmPosNegocio.Oid },
                Erro = null,
            };
        }

        /// <summary>
        /// Reads the first technician from the obra's own collection; when it is empty, reading
        /// TecnicoOid throws and Executar rolls back.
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
