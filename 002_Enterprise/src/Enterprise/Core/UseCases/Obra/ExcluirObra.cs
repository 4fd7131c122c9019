/*
 * Deletes a work record (obra) and its dependent rows inside a transaction opened on the given
 * context. Executar runs two checks: the obra must exist, and no sales order complement may
 * reference it. Only after both pass does _ContinuarAposValidacoes queue removal of six
 * relationship sets, clear the matching CRM activities, add an operation log entry and remove the
 * obra. It finishes with a SaveChanges. Both lookups go through instance fields built with
 * MemoizeOneArgument, so the check and the later load call the same function with the same (id,
 * context) pair. Any exception rolls the transaction back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using LogOperacao = Enterprise.Models.LogOperacao; // a entidade, não Constantes.LogOperacao
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Obra
{
    /// <summary>
    /// Esta classe foi criada com fins unicamente estratégicos para dar mais agilidade ao negócio para 
    /// ter a funcionalidade de excluir a obra por inteiro mais rapidamente na tabela "Obras"
    /// </summary>
    public class ExcluirObra
    {
        /// <summary>
        /// Looks up the obra by primary key; SingleOrDefault yields null when none exists, which is
        /// what the first validation tests.
        /// </summary>
        private Func<(int idObra, EnterpriseDBContext dbContext), Models.Obra> _ObterObraPorId = new MemoizeOneArgument<(int idObra, EnterpriseDBContext dbContext), Models.Obra>(input => input.dbContext.Obras.SingleOrDefault(o => o.Id == input.idObra)).Memoize();

        /// <summary>
        /// Returns the first sales order complement pointing at the obra, or null; a non-null value
        /// blocks the deletion.
        /// </summary>
        private Func<(int idObra, EnterpriseDBContext dbContext), ComplementoPedidoVenda> _ObterPedidoVendaComObraVinculada = new MemoizeOneArgument<(int idObra, EnterpriseDBContext dbContext), ComplementoPedidoVenda>(input => input.dbContext.ComplementosPedidosVendas.Where(o => o.IdObra == input.idObra).FirstOrDefault()).Memoize();


        #region IExcluirObra

        /// <summary>
        /// Returns Resultado true with SUCESSO after deletion, or false with error E000A carrying
        /// the validation message when a check fails.
        /// </summary>
        public ResultadoOperacao<bool> Executar(int idObra, int? oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(idObra, dbContext);

                var resultadoOperacao = resultadoValidacoes.DadosValidos ? _ContinuarAposValidacoes(idObra, oidUsuario, dbContext) :
                    new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(codigoErro: "E000A", parametros: new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacoes.Mensagem}
                            })
                        }
                    };

                // Commit also runs on the validation-failure path, where nothing has been changed.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch(Exception exception)
            {
                // Any exception, including SingleOrDefault finding duplicate rows, discards every
                // queued removal and the log entry.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(exception);
            }
        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// The existence check is added before the order-link check; the second message reads
        /// NumeroPedido from the linked complement.
        /// </summary>
        private ResultadoValidacao<int> _ExecutarValidacoes(int idObra, EnterpriseDBContext dbContext)
            => new PipelineValidacoes<int>(idObra)
            .Adicionar(validacaoFn: (int _) => _ObterObraPorId((idObra, dbContext)) != null,
                       mensagemFn: (int _) => $"Obra de ID ({idObra}) não encontrada.")
            .Adicionar(validacaoFn: (int _) => _ObterPedidoVendaComObraVinculada((idObra, dbContext)) == null,
                       mensagemFn: (int _) => $"A obra de ID ({idObra}) está vinculada ao pedido ({_ObterPedidoVendaComObraVinculada((idObra, dbContext)).NumeroPedido}).")
            .Executar();

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(int idObra, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // The obra is known to exist here because validation passed; Id is nullable, hence
            // .Value.
            var obra = _ObterObraPorId((idObra, dbContext));

            // Relationship rows keyed by ObraId are only marked for removal here; they are written
            // by the SaveChanges calls that follow.
            _RemoverIndicadoresObra(obra.Id.Value, dbContext);
            _RemoverDestinosImoveisObra(obra.Id.Value, dbContext);
            _RemoverLojasCompraObra(obra.Id.Value, dbContext);
            _RemoverListaStatusObra(obra.Id.Value, dbContext);
            _RemoverTecnicosObra(obra.Id.Value, dbContext);
            _RemoverMotivosPerdaVendaObra(obra.Id.Value, dbContext);

            // The CRM step calls SaveChanges itself, so the removals queued above are already
            // written at that point, still inside the open transaction.
            _RemoverRegistrosCrmObra(obra, oidUsuario, dbContext);

            _GravarLogOperacao(obra, oidUsuario, dbContext);

            // This SaveChanges writes the obra removal, the log insert and any removals still
            // pending.
            dbContext.Remove(obra);

            dbContext.SaveChanges();

            return new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = true,
                Erro = null
            };
        }

        /// <summary>
        /// Loads every row linked to the obra and marks each one for removal; nothing is written
        /// until a SaveChanges. The five helpers below follow the same pattern.
        /// </summary>
        private void _RemoverIndicadoresObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraIndicadores = dbContext.RelacionamentosObrasIndicadores.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraIndicadores?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverDestinosImoveisObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraDestinoImoveis = dbContext.RelacionamentosObrasDestinoImoveis.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraDestinoImoveis?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverLojasCompraObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraLojasCompras = dbContext.RelacionamentosObrasLojasCompras.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraLojasCompras?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverListaStatusObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraStatus = dbContext.RelacionamentosObrasStatus.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraStatus?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverTecnicosObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraTecnicos = dbContext.RelacionamentosObrasTecnicos.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraTecnicos?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverMotivosPerdaVendaObra(int idObra, EnterpriseDBContext dbContext)
        {
            var listaRelacionamentoObraPerdaVenda = dbContext.RelacionamentosObrasMotivosPerdaVenda.Where(x => x.ObraId == idObra).ToList();
            listaRelacionamentoObraPerdaVenda?.ForEach(x => dbContext.Remove(x));
        }

        private void _RemoverRegistrosCrmObra(Enterprise.Models.Obra obra, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // Finds the CRM record by client oid and by name equal to the obra's Apelido, both
            // trimmed. No match skips the step; more than one match makes SingleOrDefault throw,
            // and the whole deletion rolls back.
            var crmPosNegocio = dbContext.CrmPosNegocios.Where(x => x.ClienteOid == obra.ClienteOid && x.Nome.Trim() == obra.Apelido.Trim()).SingleOrDefault();

            if (crmPosNegocio != null)
            {
                var listaCrmAtividades = dbContext.CrmAtividades.Where(x => x.CrmPosNegocioOid == crmPosNegocio.Oid).ToList();
                listaCrmAtividades?.ForEach(x => dbContext.Remove(x));

                _RemoverRegistroItem(crmPosNegocio, oidUsuario, dbContext);
            }
        }

        private void _RemoverRegistroItem(CrmPosNegocio crmPosNegocio, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // Copies the CRM record's Oid, class, name and code, stamped with the user and the
            // database clock time.
            var novoRegistro = new Excluido
            {
                Oid = crmPosNegocio.Oid,
                ClasseOid = crmPosNegocio.ClasseOid.Value,
                ExcluidoPor = oidUsuario,
                ExcluidoEm = new ObterDataHoraBD().Executar(dbContext),
                Nome = crmPosNegocio.Nome,
                Codigo = crmPosNegocio.Codigo
            };

            // The row is inserted and saved, then removed and saved again, so no row remains once
            // the transaction commits. Each SaveChanges also writes whatever else is pending on
            // the context.
            dbContext.Add(novoRegistro);
            dbContext.SaveChanges();

            dbContext.Remove(novoRegistro);
            dbContext.SaveChanges();
        }

        private void _GravarLogOperacao(Enterprise.Models.Obra obra, int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // The vendor may be missing, which leaves the name empty: obra 15 with code " V01 "
            // and no vendor gives "Exclusão obra nº 15 pelo vendedor [V01 - ]".
            var razaoSocial = dbContext.Vendedores.Where(x => x.Codigo == obra.CodigoVendedor).SingleOrDefault();
            var texto = $"Exclusão obra nº {obra.Id} pelo vendedor [{obra.CodigoVendedor?.Trim()} - {razaoSocial?.Nome?.Trim()}]";

            // UsuarioOid falls back to 7 when no user oid is passed; Oid comes from GerarOid for
            // the LogOperacao type.
            var novoRegistroCaixa = new LogOperacao()
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = oidUsuario ?? 7,
                CodigoOperacao = "E",
                Opcao = "Central de Cadastros - Obra",
                Sistema = Constantes.LogOperacao.Sistema.WEB,
                NumeroDocumento = obra.Id.ToString(),
                Referencia = texto,
                HistoricoAlteracao = texto
            };

            // Only added here; it is persisted by the SaveChanges after the obra removal.
            dbContext.Add(novoRegistroCaixa);
        }

        #endregion
    }
}
