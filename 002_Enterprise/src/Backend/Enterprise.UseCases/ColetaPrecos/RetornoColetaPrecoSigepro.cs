/*
 * Closes out supplier price-collection replies whose validity has expired, turning each supplier's
 * draft answers into recorded prices and cost compositions. Executar runs _ContinuarAposValidacao,
 * which loads the pending HistoricoRecado rows and walks them one at a time. Each reply passes, in
 * order, a cancellation check, a check of the supplier's FornecedorColeta situations, a
 * branch-parameter check, and a check that drafts exist. Only then is a transaction opened. Inside
 * it, every draft gets its freight and other-expense share, cloned and new Composicao rows, and an
 * updated FornecedorColeta. The reply is then marked Encerrado and committed. A failure rolls back
 * that reply only, and the loop moves on.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.SrvCusto;
using Enterprise.Validacoes;
using Enterprise.UseCases;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Enterprise.UseCases.ColetaPrecos
{
    using Endereco = Enterprise.Models.Endereco;
    using Pessoa = Enterprise.Models.Pessoa;
    /// <summary>
    /// Stateless apart from its memoized lookup delegates, whose arguments include the
    /// EnterpriseDBContext instance passed on each call.
    /// </summary>
    public class RetornoColetaPrecoSigepro
    {
        /// <summary>
        /// Entry point. Exceptions raised inside one collection's processing are caught in the
        /// loop, so this catch only sees failures outside it, such as loading the pending list.
        /// </summary>
        public ResultadoOperacao<bool?> Executar(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                return _ContinuarAposValidacao(dbContext, transactionContext);
            }
            catch (Exception ex)
            {
                // Undoes whatever the transaction context still holds before the exception is
                // turned into an error result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool?>.Obter(ex);
            }
        }

        // INICIO REGION VALIDAÇÕES
        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // The pipeline is seeded with the product code, and its single rule receives that
            // value as entradaValidacao.
            PipelineValidacoes<string> pipeline = new PipelineValidacoes<string>(codigoProduto);

            // The rule's check returns false whatever the input, paired with a fixed message about
            // the user id from the token. What the pipeline does with a false check is decided by
            // PipelineValidacoes.
            pipeline.Adicionar(
                entradaValidacao => { return false; },
                entradaValidacao => { return "Não foi possível obter o OidUsuario através do Token."; }
            );

            return pipeline.Executar();
        }
        // FIM REGION VALIDAÇÕES

        // INICIO REGION CONTINUAR COM AS OPERAÇÕES
        public ResultadoOperacao<bool?> _ContinuarAposValidacao(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // log collects every skip and error message across all collections, and becomes the
            // error text when nothing is processed. log2 holds the message of the current step.
            string log = "";
            string log2 = "";
            Log logResult = new Log(MethodBase.GetCurrentMethod().Name);
            logResult.Info($"Rodando RetornoColetaPrecoSigepro");

            // Only expired, still-open replies are returned (see _ObterColetasParaProcessar).
            // Encerrado = 1 set below keeps a finished reply out of later runs.
            List<HistoricoRecado> coletasParaProcessar = _ObterColetasParaProcessar(dbContext);
            // Only exceptions increment coletasNaoProcessadas. The early continue paths below
            // count in neither counter.
            int coletasNaoProcessadas = 0;
            int coletasProcessadas = 0;
            bool TransactionEstaAberta = false;

            foreach (HistoricoRecado coleta in coletasParaProcessar)
            {

                try
                {
                    logResult.Info($"Processando coleta [{coleta.Oid}]");
                    // A reply with any cancelled FornecedorColeta row for its supplier is skipped
                    // silently, with nothing logged and nothing counted.
                    if (_ValidarSituacaoCancelado(coleta, dbContext) == true)
                        continue;

                    // The delegate returns an int, so the pattern always matches and only the
                    // comparison decides. A result above OID_INVALIDO is the first situation found
                    // that is not "awaiting supplier reply", and the reply is skipped. 0 means
                    // every row is still awaiting the reply.
                    if (_ValidarRegistrosEstaoSituacaoAguardandoRetornoFornecedor(coleta, dbContext) is int situacaoFornecedorColeta && situacaoFornecedorColeta > Constantes.OID_INVALIDO)
                    {
                        //SITUAÇÃO 22653 = aguardando retorno fornecedor para poder processar
                        log2 = $"Não Processado coleta ({coleta.ItemOid}) com fornecedor ({coleta.FornecedorOid}). Situação na tabela FornecedorColeta != (22653) Aguardando Retorno Fornecedor. Situação Encontrada[{situacaoFornecedorColeta}]; ";
                        log += log2;
                        logResult.Error(log2);
                        continue;
                    }


                    // This check must run before any composition is built, because the create
                    // methods later call int.Parse on these same parameters.
                    if (!(_ValidarParametrosTipoPesquisaFreteDespesa(coleta, dbContext)))
                    {
                        log2 = $"Não Processado coleta ({coleta.ItemOid}) com fornecedor ({coleta.FornecedorOid}). Erro na validação de parâmetros.; ";
                        log += log2;
                        logResult.Error(log2);
                        continue;
                    }
                    // This call both checks for drafts and, when none exist, writes the cancelled
                    // situation to FORNECEDORCOLETA. That write runs before BeginTransaction, so
                    // it is not part of this reply's transaction.
                    if (_CancelamentoHistoricoRecadoSemRacunhoFornecedorColeta(coleta, dbContext))
                    {
                        log2 = $"Processado coleta ({coleta.ItemOid}) com fornecedor ({coleta.FornecedorOid}). Cancelado, pois, HistoricoRecado sem RascunhoFornecedorColeta.; ";
                        log += log2;
                        logResult.Error(log2);
                        continue;
                    }

                    // Loads every draft this supplier sent for any DetalheColeta of this
                    // collection. The whole list is needed up front, because each draft's share of
                    // freight is computed against the sum over all of them.
                    List<RascunhoFornecedorColeta> rascunhosFornecedorColeta = dbContext.RascunhoFornecedorColeta.FromSqlRaw($@"SELECT * FROM RASCUNHOFORNECEDORCOLETA RFC (nolock)
                    WHERE RFC.RFORNECEDOR = {coleta.FornecedorOid} 
                            AND RFC.RDETALHECOLETA IN ( SELECT oid FROM DetalheColeta (nolock) Where rcoleta = {coleta.ItemOid})").ToList();

                    // Set before BeginTransaction so the catch block knows a rollback is possible.
                    TransactionEstaAberta = true;
                    transactionContext.BeginTransaction(dbContext);

                    // These running totals accumulate the rounded unit shares times quantity. The
                    // last draft uses them to absorb the rounding remainder.
                    decimal custoFreteTotalGeral = 0;
                    decimal custoOutrasDespesasTotalGeral = 0;

                    foreach (RascunhoFornecedorColeta rascunho in rascunhosFornecedorColeta)
                    {
                        // First() throws when the supplier has no FornecedorColeta row for this
                        // DetalheColeta above oid 7. The reply is then rolled back and counted as
                        // not processed.
                        FornecedorColeta fornecedorColeta = dbContext.FornecedorColeta
                            .FromSqlRaw($@"SELECT * from FORNECEDORCOLETA (nolock)
                        WHERE RFORNECEDOR = {coleta.FornecedorOid} AND RDETALHECOLETA = {rascunho.DetalheColetaOid}
                            AND oid > 7")
                        .Take(1)
                        .First();

                        logResult.Info($"Processando rascunhoFornecedorColeta [{rascunho.Oid}] - fornecedorColeta[{fornecedorColeta.Oid}]");
                        // Tuple order is unit symbol, external product code, branch code, branch
                        // oid. Both the composition lookup and the cost calculation use these
                        // values.
                        var (unidadeProduto, codigoProduto, codigoFilial, filialOid) = _ObterDadosProdutosColeta(coleta.ItemOid, coleta.FornecedorOid, rascunho.DetalheColetaOid, dbContext);

                        var composicoes = _GerarComposicoesItemPedido(unidadeProduto, codigoProduto, coleta.FornecedorOid, fornecedorColeta.Oid, codigoFilial, dbContext);

                        // The share is weighted by the draft's value, Quantidade times
                        // PrecoUnitario, over the sum of that value across all drafts. The product
                        // is null when either factor is null; Sum skips nulls and ?? 0 maps the
                        // remaining nulls to zero.
                        decimal custoFreteUnitarioRateado = _CalcularRateioUnitario(coleta.ValorFrete ?? 0, rascunhosFornecedorColeta.Sum(x => x.Quantidade * x.PrecoUnitario) ?? 0, rascunho.Quantidade * rascunho.PrecoUnitario ?? 0, rascunho.Quantidade ?? 0);
                        // Multiplication binds before ??, so this is (unit share * Quantidade) ??
                        // 0, and a null quantity adds nothing.
                        custoFreteTotalGeral += custoFreteUnitarioRateado * rascunho.Quantidade ?? 0;
                        decimal custoOutrasDespesasUnitarioRateado = _CalcularRateioUnitario(coleta.ValorOutrasDespesas ?? 0, rascunhosFornecedorColeta.Sum(x => x.Quantidade * x.PrecoUnitario) ?? 0, rascunho.Quantidade * rascunho.PrecoUnitario ?? 0, rascunho.Quantidade ?? 0);
                        // Drafts are compared with Equals against the list's last element.
                        // Example: freight 100 over two drafts of qty 3 at 10. Each gets
                        // 30/60*100/3 = 16.6667, so the total reaches 100.0002. The last draft's
                        // unit share is then adjusted by (100 - 100.0002)/3.
                        custoOutrasDespesasTotalGeral += custoOutrasDespesasUnitarioRateado * rascunho.Quantidade ?? 0;
                        //se for ultimo a processar. Corrigir diferenças de arredondamento
                        if (rascunho.Equals(rascunhosFornecedorColeta[^1]))
                        {
                            // A zero or null quantity on the last draft skips the correction,
                            // which avoids dividing by zero.
                            if (rascunho.Quantidade.HasValue && rascunho.Quantidade != 0)
                            {
                                custoFreteUnitarioRateado += ((coleta.ValorFrete ?? 0) - (custoFreteTotalGeral)) / (rascunho.Quantidade ?? 1);
                                custoOutrasDespesasUnitarioRateado += ((coleta.ValorOutrasDespesas ?? 0) - (custoOutrasDespesasTotalGeral)) / (rascunho.Quantidade ?? 1);
                            }
                        }
                        // Both calls mutate the composicoes list in place. They overwrite an
                        // existing entry of the configured type, or append a new one. They do
                        // nothing when the share is zero.
                        _CriaOuAtualizaComposicaoFrete(custoFreteUnitarioRateado, filialOid, fornecedorColeta.Oid, composicoes, dbContext);
                        _CriaOuAtualizaComposicaoDespesa(custoOutrasDespesasUnitarioRateado, filialOid, fornecedorColeta.Oid, composicoes, dbContext);

                        // Must run before _AtualizarComposicoes. The cost calculation reads the
                        // in-memory composicoes, including the freight and expense entries just
                        // set, to compute ValorFinal.
                        _AtualizarFornecedorColeta(dbContext, rascunho, fornecedorColeta.Oid, codigoProduto, codigoFilial, filialOid, coleta, composicoes, logResult);
                        _AtualizarComposicoes(composicoes, dbContext);
                    }

                    // Only a non-blank supplier note changes COLETA_R.OBSERVACAO.
                    if (!string.IsNullOrWhiteSpace(coleta.ObservacaoRascunho))
                    {
                        string observacaoColeta = dbContext.Database.SqlQueryRaw<string>($"select observacao as value from COLETA_R (nolock) where oid = {coleta.ItemOid}").SingleOrDefault();
                        // A null existing note concatenates as empty. Example: a 240-character
                        // note plus the 26-character " Escrito pelo Fornecedor: " marker plus 10
                        // characters of supplier text is 276 characters, and only the first 254
                        // are stored.
                        string observacaoTratada = observacaoColeta + " Escrito pelo Fornecedor: " + coleta.ObservacaoRascunho;
                        // ExecuteSqlInterpolated sends the text as a parameter, so quotes inside
                        // the note do not alter the statement.
                        dbContext.Database.ExecuteSqlInterpolated($@"UPDATE COLETA_R SET OBSERVACAO = {observacaoTratada.Substring(0, Math.Min(observacaoTratada.Length, 254))} WHERE OID = {coleta.ItemOid}");
                    }

                    // Marking the reply closed and stamping ATUALIZADOEM happen inside the same
                    // transaction, so both are undone if the commit is not reached.
                    coleta.Encerrado = 1;
                    dbContext.Update(coleta);
                    dbContext.SaveChanges();
                    dbContext.Database.ExecuteSqlRaw($@"UPDATE COLETA_R SET ATUALIZADOEM = getdate() WHERE OID = {coleta.ItemOid}");
                    transactionContext.Commit();
                    coletasProcessadas++;
                }
                catch (Exception e)
                {
                    // The full exception text is appended, so the final error message can grow
                    // with every failing collection.
                    log2 = $"Erro ao processar coleta [{coleta.ItemOid}]: {e.Message} ---- {e.ToString()};  ";
                    log += log2;
                    logResult.Error(log2);
                    coletasNaoProcessadas += 1;
                    // Rolls back only when BeginTransaction has been reached at least once in this
                    // run.
                    if (TransactionEstaAberta)
                    {
                        transactionContext.Rollback();
                    }
                }

            }

            // Success needs at least one committed collection. An empty pending list yields
            // Resultado false, status ERRO and an empty Mensagem.
            return new ResultadoOperacao<bool?>()
            {
                Resultado = coletasProcessadas > 0,
                Status = coletasProcessadas > 0 ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = coletasProcessadas <= 0 ?
                    new ErroSistema()
                    {
                        Mensagem = log
                    }
                : null,
            };
        }

        /// <summary>
        /// Picks HistoricoRecado rows whose Validade is already past, whose Encerrado is null or 0,
        /// whose oid and ritem are above 7, and whose ritem exists in COLETA_R. The delegate is a
        /// public field, so it can be replaced on an instance.
        /// </summary>
        public Func<EnterpriseDBContext, List<HistoricoRecado>> _ObterColetasParaProcessar = (dbContext) =>
        {
            string querySelectJoconsIds = @"select *
                from HistoricoRecado h (nolock)
                Where 
                    h.Validade < getdate()
                    and isnull(Encerrado,0) = 0
                    and h.Oid > 7 and h.ritem > 7 
                    and exists( select 1 from COLETA_R c (nolock) where c.oid = h.ritem )";

            List<HistoricoRecado> coletasParaProcessar = dbContext.HistoricoRecado.FromSqlRaw(querySelectJoconsIds).ToList();
            return coletasParaProcessar;
        };

        /// <summary>
        /// TOP 1 keeps the result to at most one row, so SingleOrDefault cannot throw for multiple
        /// rows. It yields the int default 0 when no row differs from the awaiting situation.
        /// </summary>
        public Func<HistoricoRecado, EnterpriseDBContext, int> _ValidarRegistrosEstaoSituacaoAguardandoRetornoFornecedor = (HistoricoRecado coleta, EnterpriseDBContext dbContext) =>
        {

            string queryFornecedorConsulta = $@"SELECT TOP 1 FC.rCategoria  as Value
                FROM FornecedorColeta FC (nolock)
                WHERE FC.OID > 7 AND FC.rfornecedor = {coleta.FornecedorOid}
                      AND FC.rcategoria <> {Oid.SituacaoColeta.SITUACAO_COLETA_AGUARDANDORETORNO}
                      AND EXISTS (select 1 from DetalheColeta DC (nolock) where DC.oid > 7 AND FC.rdetalhecoleta = DC.oid AND DC.rcoleta = {coleta.ItemOid})";

            int situacaoEncontradaFornecedorNaoEhAguardandoRetornoFornecedor = dbContext.Database
                          .SqlQueryRaw<int>(queryFornecedorConsulta)
                          .SingleOrDefault();

            /*Retornos possíveis para ação:
                - 0: Sem registros em situação diferente de Aguardando Retorno Fornecedor
                - id da situacao diferente de 22653 (Aguardando Retorno Fornecedor)
            */
            return situacaoEncontradaFornecedorNaoEhAguardandoRetornoFornecedor;
        };

        /// <summary>
        /// Returns true as soon as any FornecedorColeta row for this supplier, under any
        /// DetalheColeta of the collection, carries the cancelled situation.
        /// </summary>
        public Func<HistoricoRecado, EnterpriseDBContext, bool> _ValidarSituacaoCancelado = (HistoricoRecado coleta, EnterpriseDBContext dbContext) =>
        {
            string queryFornecedorConsulta = $@"SELECT FC.OID FROM FornecedorColeta FC (nolock) WHERE FC.oid > 7 AND FC.rfornecedor = {coleta.FornecedorOid}
                                     AND FC.rcategoria = {Oid.SituacaoColeta.SITUACAO_COLETA_CANCELADA}
                                     AND EXISTS (select 1 from DetalheColeta DC (nolock) where DC.oid > 7 AND FC.rdetalhecoleta = DC.oid AND DC.rcoleta = {coleta.ItemOid})";

            bool situacaoCancelada = dbContext.Database
                         .SqlQueryRaw<int>(queryFornecedorConsulta)
                         .Any();

            return situacaoCancelada == true ? true : false;

        };

        /// <summary>
        /// Returns true when no draft exists for this supplier in the collection. In that case it
        /// has already set every matching FornecedorColeta row to the cancelled situation. Returns
        /// false when drafts exist, with no write made.
        /// </summary>
        public Func<HistoricoRecado, EnterpriseDBContext, bool> _CancelamentoHistoricoRecadoSemRacunhoFornecedorColeta = (HistoricoRecado coleta, EnterpriseDBContext dbContext) =>
        {
            string queryRascunho = $@"SELECT RFC.OID FROM RASCUNHOFORNECEDORCOLETA RFC (nolock)
                                        WHERE RFC.OID > 7 AND RFC.RFORNECEDOR > 7
                                            AND RFC.RFORNECEDOR = {coleta.FornecedorOid} 
                                            AND RFC.RDETALHECOLETA IN ( SELECT oid FROM DetalheColeta (nolock) Where OID > 7 AND rcoleta = {coleta.ItemOid})
                    ";

            bool TemRascunho = dbContext.Database
                         .SqlQueryRaw<int>(queryRascunho)
                         .Any();
            //atualizando para cancelado caso não tenha rascunho para fornecedor e coleta
            if (TemRascunho == false)
            {
                dbContext.Database.ExecuteSqlRaw($@"UPDATE FORNECEDORCOLETA SET RCATEGORIA = {Oid.SituacaoColeta.SITUACAO_COLETA_CANCELADA} 
                                                    WHERE OID > 7
                                                        AND RDETALHECOLETA IN (select oid from DetalheColeta (nolock) where OID > 7 AND rcoleta = {coleta.ItemOid})
                                                        AND RFORNECEDOR = {coleta.FornecedorOid}");
            }

            return !TemRascunho;

        };


        /// <summary>
        /// Returns false when either branch parameter is unset, not an integer, or not a
        /// TIPOPESQUISA_R row with the required rcalculo. It throws instead when the collection's
        /// branch cannot be read.
        /// </summary>
        public bool _ValidarParametrosTipoPesquisaFreteDespesa(HistoricoRecado coleta, EnterpriseDBContext dbContext)
        {
            var log = new Log(MethodBase.GetCurrentMethod().Name);
            // SingleOrDefault gives 0 for a missing COLETA_R row, which falls into the <= 7 branch
            // below.
            int filialDoRecado = dbContext.Database.SqlQueryRaw<int>($"select rfilial as Value from coleta_r (nolock) where oid = {coleta.ItemOid}").SingleOrDefault();

            if (filialDoRecado <= 7)
            {
                log.Error($"[_ValidarParametrosTipoPesquisaFreteDespesa] - Não foi possível obter a filial da coleta para validação dos parâmetros. Coleta: {coleta.ItemOid}");
                // Throwing here, rather than returning false, sends the reply to the loop's catch,
                // so it is counted as not processed.
                throw new Exception($"Não foi possível obter a filial da coleta para validação dos parâmetros. Coleta: {coleta.ItemOid}");
            }

            // The same (name, branch, context) tuples are requested again by the composition
            // methods for every draft, through the memoized delegate.
            string parametrosTipoPesquisaFrete = _ObterValorParametro((Parametros.GestaoDeComprasProjetos.Filial.TIPO_PESQUISA_FRETE_INCLUSO_RETORNO_COLETA_FORNECEDOR, filialDoRecado, dbContext));
            string parametrosTipoPesquisaDespesa = _ObterValorParametro((Parametros.GestaoDeComprasProjetos.Filial.TIPO_PESQUISA_DESPESA_INCLUSA_RETORNO_COLETA_FORNECEDOR, filialDoRecado, dbContext));

            if (String.IsNullOrWhiteSpace(parametrosTipoPesquisaFrete) || !int.TryParse(parametrosTipoPesquisaFrete, out int intParametroTipoPesquisaFrete)
                || !(dbContext.Database.SqlQueryRaw<int>($"select oid from TIPOPESQUISA_R (nolock) where oid > 7 AND rcalculo = {23050} and oid = {intParametroTipoPesquisaFrete}").Any()))
            {
                log.Error($@"O parâmetro 'Tipo de pesquisa Frete Incluso para registro do retorno da coleta do fornecedor' [{parametrosTipoPesquisaFrete}] deve estar CONFIGURADO na filial [{filialDoRecado}] da Coleta[{coleta.ItemOid}].");
                return false;
            }

            // Unlike the freight check there is no separate blank test. int.TryParse already fails
            // on null, empty or whitespace text.
            if (!int.TryParse(parametrosTipoPesquisaDespesa, out int intParametroTipoPesquisaDespesa)
                || !(dbContext.Database.SqlQueryRaw<int>($@"select oid from TIPOPESQUISA_R (nolock) where oid > 7 AND rcalculo = {23050} and oid = {intParametroTipoPesquisaDespesa}").Any()))
            {
                log.Error("O parâmetro 'Tipo de pesquisa Despesa Inclusa para registro do retorno da coleta do fornecedor' deve estar CONFIGURADO na filial da Coleta.");
                return false;
            }

            return true;
        }

        // REGION PRIVATES
        private (string, string, string, int) _ObterDadosProdutosColeta(int coletaOid, int fornecedorOid, int detalheColetaOid, EnterpriseDBContext dbContext)
        {
            // Reads through a separate SqlConnection built from the context's connection string,
            // so this query runs outside the context's own connection.
            string connectionString = dbContext.Database.GetDbConnection().ConnectionString;
            int rFilial;
            string codigoFilial, codigoProduto, unidadeProduto;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                var query = $@"SELECT INSUMO.CODIGOEXTERNO, UNIDADE.SIMBOLO, C.RFILIAL
                            FROM COLETA C (nolock)
                                join DETALHECOLETA DC (nolock) on C.OID = DC.RCOLETA
                                join DETALHESOLICITACAO DS (nolock) on DC.RDETALHESOLICITACAO = DS.OID
                                Join INSUMO_R INSUMO (nolock) on DS.RINSUMO = INSUMO.OID 
                                Join UNIDADE_R UNIDADE (nolock) on DS.RUNIDADE = UNIDADE.OID 
                                Join FORNECEDORCOLETA FC (nolock) on DC.OID = FC.RDETALHECOLETA
                                left join RascunhoFornecedorColeta RFC (nolock) on RFC.OID > 7 AND RFC.rFornecedor = FC.rFornecedor and RFC.rDetalheColeta =  FC.rDetalheColeta
                            WHERE C.OID > 7 AND C.OID = {coletaOid}
                                AND FC.RFORNECEDOR = {fornecedorOid}
                                AND DC.OID = {detalheColetaOid}
                            GROUP BY INSUMO.CODIGOEXTERNO, UNIDADE.SIMBOLO, C.RFILIAL";

                using (SqlCommand command = new SqlCommand(query, conn))
                {
                    // The command timeout is in seconds.
                    command.CommandTimeout = 60;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        unidadeProduto = "";
                        codigoProduto = "";
                        rFilial = 0;
                        // GROUP BY can still return several rows. The loop keeps the last row
                        // read. No rows leaves the code and unit as "" and the branch as 0.
                        while (reader.Read())
                        {
                            unidadeProduto = (string)reader["SIMBOLO"];
                            codigoProduto = (string)reader["CODIGOEXTERNO"];
                            rFilial = (int)reader["RFILIAL"];
                        }
                        reader.Close();
                    }

                    // The branch code comes from the EF context, using the branch oid read above.
                    codigoFilial = dbContext.Filiais.Where(x => x.Oid == rFilial).FirstOrDefault().CodigoFilial;
                }

            }

            return (unidadeProduto, codigoProduto, codigoFilial, rFilial);
        }
        /// <summary>
        /// Sets the supplier line to the returned situation and copies payment form, delivery date,
        /// quantity and unit price from the draft. ValorFinal is the unit cost computed with the
        /// compositions.
        /// </summary>
        private void _AtualizarFornecedorColeta(EnterpriseDBContext dbContext, RascunhoFornecedorColeta rascunhoFornecedorColeta, int fornecedorColetaOid, string codigoProduto, string codigoFilial, int filialOid, HistoricoRecado historicoRecado, List<Composicao> composicoes, Log log = null)
        {
            DateTime dataAtual = new ObterDataHoraBD().Executar(dbContext);
            // The delivery date is the database's current date and time plus the draft's delivery
            // period in days.
            DateTime dataEntrega = dataAtual.AddDays(rascunhoFornecedorColeta.PrazoEntregaEmDias);

            FornecedorColeta fornecedorColeta = dbContext.FornecedorColeta.Where(x => x.Oid > Constantes.OID_INVALIDO && x.Oid == fornecedorColetaOid).FirstOrDefault();
            log.Info($"Processando _AtualizarFornecedorColeta - fornecedorColeta[{fornecedorColeta.Oid}] - data Entrega[{dataEntrega}]");
            fornecedorColeta.CategoriaOid = Oid.SituacaoColeta.SITUACAO_COLETA_RETORNADA;
            fornecedorColeta.FormaDePagarOid = historicoRecado.FormaDePagarOid;
            fornecedorColeta.DataEntrega = dataEntrega;
            fornecedorColeta.Quantidade = rascunhoFornecedorColeta.Quantidade;
            fornecedorColeta.ValorInicial = rascunhoFornecedorColeta.PrecoUnitario;
            decimal totalUnitarioItem = _CalcularCustosItemPedido(rascunhoFornecedorColeta, codigoFilial, filialOid, codigoProduto, dbContext, composicoes, new CalcularCustos()).PrecoCusto;
            fornecedorColeta.ValorFinal = totalUnitarioItem;
            fornecedorColeta.DefinirDadosPadraoParaGravar(usuario: null, dbContext: dbContext);
            dbContext.Update(fornecedorColeta);
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Every composition in the list is inserted, both those cloned from the last price
        /// research and those created for freight or expenses. SaveChanges runs after each Add.
        /// </summary>
        private void _AtualizarComposicoes(List<Composicao> composicoes, EnterpriseDBContext dbContext)
        {
            foreach (Composicao composicao in composicoes)
            {
                composicao.DefinirDadosPadraoParaGravar(usuario: null, dbContext: dbContext);
                dbContext.Add(composicao);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Builds the cost-calculation input from the draft, the branch and the compositions, and
        /// throws when the calculation reports ERRO. The throw makes the caller roll back the whole
        /// reply.
        /// </summary>
        private CalcularCustosOutput _CalcularCustosItemPedido(RascunhoFornecedorColeta rascunhoFornecedorColeta, string codigoFilial, int filialOid, string codigoProduto, EnterpriseDBContext dbContext, List<Composicao> composicoes, ICalcularCustos calcularCustos)
        {
            // The supplier's state is the trimmed, upper-cased province abbreviation of its first
            // commercial address with a filled city and province. It stays null when no such
            // supplier or address is found.
            string? ufFornecedor = _BuscarFornecedorComEnderecoComercialComUfPreenchida((rascunhoFornecedorColeta.FornecedorOid, dbContext))?.Enderecos?.Where(x => x.Classificacoes.Any(ce => ce.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL) && x.CidadeOid > Constantes.OID_INVALIDO && x.Cidade.ProvinciaOid > Constantes.OID_INVALIDO && x.Cidade.Provincia.Sigla != String.Empty).FirstOrDefault()?.Cidade?.Provincia?.Sigla?.TrimEnd()?.ToUpper();
            string ufFilial = _ObterEnderecoComercialComSiglaUfPreenchidaDaFilial((filialOid, dbContext))?.Cidade?.Provincia?.Sigla?.TrimEnd()?.ToUpper();

            CalcularCustosInput calcularCustosInput = new CalcularCustosInput()
            {
                PrecoUnitario = rascunhoFornecedorColeta.PrecoUnitario,
                CodigoFilial = codigoFilial,
                EstadoFornecedor = ufFornecedor,
                EstadoFilial = ufFilial,
                Tpo = "NORMAL",
                CodigoProduto = codigoProduto,
                Quantidade = rascunhoFornecedorColeta.Quantidade ?? 0,
                Composicoes = new List<ComposicaoInput>()
            };

            // Every composition needs its TipoPesquisa loaded, because its SinalOid is read here.
            // The clone and create paths both set it.
            composicoes.ForEach(c => calcularCustosInput.Composicoes.Add(new ComposicaoInput()
            {
                OidTipoPesquisa = c.OidTipoPesquisa,
                OidSinal = c.TipoPesquisa.SinalOid,
                Valor = c.Valor,
                TipoCalculo = c.OidTipoCalculo
            }));

            ResultadoOperacao<CalcularCustosOutput> resultadoCalculoCustos = calcularCustos.Executar(calcularCustosInput, dbContext);

            if (resultadoCalculoCustos.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao calcular custos do item do pedido [Código Produto: {codigoProduto}]: {resultadoCalculoCustos.Erro?.Mensagem}");
            }

            return resultadoCalculoCustos.Resultado;
        }
        /// <summary>
        /// Copies every positive-valued composition of the supplier's most recent price research
        /// for this product and unit. The copies have no research link and belong to the given
        /// FornecedorColeta.
        /// </summary>
        private List<Composicao> _GerarComposicoesItemPedido(string Unidade, string CodigoProduto, int OidFornecedor, int OidFornecedorColeta, string CodigoFilial, EnterpriseDBContext dbContext)
        {
            int? oidUltimaPesquisaItem = _ObterOidUltimaPesquisaItemPedido(Unidade, CodigoProduto, OidFornecedor, CodigoFilial, dbContext);
            // An id at or below OID_INVALIDO means no previous research, so the list starts empty.
            // Including TipoPesquisa is required because the clone reads its SinalOid.
            List<Composicao>? composicoesAnteriores = (oidUltimaPesquisaItem ?? Constantes.OID_INVALIDO) <= Constantes.OID_INVALIDO ? null : dbContext.Composicoes
                .Select(x => x)
                .Include(x => x.Pesquisa)
                .Include(x => x.TipoPesquisa)
                .Where(c => c.OidPesquisa == oidUltimaPesquisaItem && c.Valor > 0)
            .ToList();

            List<Composicao>? novasComposicoes = new List<Composicao>();

            composicoesAnteriores?.ForEach(composicaoAterior =>
            {
                novasComposicoes.Add(_GerarComposicaoBaseadaEmComposicaoPreExistente(OidFornecedor, OidFornecedorColeta, dbContext, composicaoAterior));
            });

            return novasComposicoes.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Returns the oid of the newest Pesquisa for this product code, unit and supplier, newest
        /// by CriadoEm and then by Oid. When the branch parameter is "S", only research from the
        /// given branch counts. With no match it returns 0, never null.
        /// </summary>
        private int? _ObterOidUltimaPesquisaItemPedido(string Unidade, string CodigoProduto, int OidFornecedor, string CodigoFilial, EnterpriseDBContext dbContext)
        {

            Func<EnterpriseDBContext, string> obterParametro = (a) =>
            {
                var parametro = a.Aditivos
                    .Select(x => x).Include(x => x.DadoAdicional)
                    .Where(x => x.DadoAdicional.CategoriaOid == Oid.Categoria.Parametro.PESQUISA_PRECO_POR_FILIAL
                        && x.ItemOid == 1
                    ).SingleOrDefault();

                // A missing parameter row gives an empty string, which is treated like any value
                // other than "S": no branch filter.
                if (parametro == null)
                    return string.Empty;

                return parametro.ValorTexto;
            };

            string? pesquisaPrecoPorFilial = obterParametro(dbContext);
            // The unit symbol from the collection is resolved to its oid through the first
            // matching Unidade row.
            var unidadeProduto = dbContext.Unidades.Where(x => x.Simbolo == Unidade).Take(1).FirstOrDefault();

            IQueryable<Pesquisa> pesquisaQuery = dbContext.Pesquisas
                .Select(x => x)
                .Where(x => x.CodigoExterno == CodigoProduto
                    && x.Oid > 7
                    && x.UnidadeOid == unidadeProduto.Oid
                    && x.FornecedorOid == OidFornecedor);
            pesquisaQuery = pesquisaPrecoPorFilial?.Trim() != "S" ? pesquisaQuery : pesquisaQuery.Where(x => x.CodigoFilial == CodigoFilial);
            int oidPesquisa = pesquisaQuery
                .OrderByDescending(x => x.CriadoEm).ThenByDescending(x => x.Oid)
                .Take(1)
                .Select(x => x.Oid)
                .FirstOrDefault();

            return oidPesquisa;
        }

        /// <summary>
        /// A new oid is generated for every clone. The type, value, order number and product code
        /// are kept from the source composition.
        /// </summary>
        private Composicao _GerarComposicaoBaseadaEmComposicaoPreExistente(int OidFornecedor, int OidFornecedorColeta, EnterpriseDBContext dbContext, Composicao composicaoPreExistente)
        {
            return new Composicao()
            {
                Oid = (new GerarOid()).Executar<Composicao>(dbContext),
                OidPesquisa = Constantes.OID_INVALIDO,
                OidTipoPesquisa = composicaoPreExistente.OidTipoPesquisa,
                TipoPesquisa = _ObterTipoPesquisa((composicaoPreExistente.OidTipoPesquisa, dbContext)),
                OidDetalheOrdem = Constantes.OID_INVALIDO,
                OidFornecedorColeta = OidFornecedorColeta,
                OidTipoCalculo = composicaoPreExistente.OidTipoPesquisa == Oid.Categoria.TipoPesquisa.ALIQUOTA_IPI
                    ? Oid.Categoria.TipoPesquisa.TipoCalculo.PERCENTUAL
                    : composicaoPreExistente.TipoPesquisa.SinalOid == Oid.Categoria.TipoPesquisa.Sinal.FRETE
                        ? Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR
                        : composicaoPreExistente.OidTipoCalculo,
                Valor = composicaoPreExistente.Valor,
                NumeroOrdem = Constantes.OID_INVALIDO,
                Item = Constantes.OID_INVALIDO.ToString(),
                NumeroPedido = composicaoPreExistente.NumeroPedido,
                CodigoProduto = composicaoPreExistente.CodigoProduto
            };
        }

        /// <summary>
        /// Returns the item's share of the amount per unit, rounded to 4 decimals with midpoints
        /// away from zero. Example: amount 50, total 200, item 80, quantity 4 gives 80/200*50/4 =
        /// 5. A zero amount, zero total or zero quantity returns 0.
        /// </summary>
        private decimal _CalcularRateioUnitario(decimal ValorFrete, decimal Total, decimal TotalItem, decimal Quantidade)
        {
            if (Total * ValorFrete == 0) return 0;

            if (Quantidade == 0) return 0;

            return Math.Round(TotalItem / Total * ValorFrete / Quantidade, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reads a branch parameter by internal name and branch oid through ObterParametros, and
        /// throws when that reports ERRO. The wrapped function takes the whole tuple, context
        /// instance included, as its one argument.
        /// </summary>
        private Func<(string, int, EnterpriseDBContext), string> _ObterValorParametro = new MemoizeOneArgument<(string, int, EnterpriseDBContext), string>(
            input =>
            {
                var obterParametroInput = new ObterParametroInput()
                {
                    NomeInterno = input.Item1,
                    OidItem = input.Item2
                };

                ResultadoOperacao<ObterParametroOutput> output = new ObterParametros().Executar(obterParametroInput, input.Item3, true);

                if (output.Status == StatusOperacao.ERRO)
                {
                    throw new Exception($"Erro ao obter parâmetro ({input.Item1}): {output.Erro.Mensagem}");
                }

                return output.Resultado.Valor;
            }
        ).Memoize();

        /// <summary>
        /// A zero share adds no composition. Otherwise the entry whose TipoPesquisa oid, as text,
        /// equals the configured parameter gets the unit share as its Valor. With no such entry, a
        /// new fixed-value composition of that type is appended.
        /// </summary>
        private void _CriaOuAtualizaComposicaoFrete(decimal ValorFrete, int filialColeta, int oidFornecedorColeta, List<Composicao> composicoes, EnterpriseDBContext dbContext)
        {
            if (ValorFrete == 0) return;
            string parametrosTipoPesquisaFrete = _ObterValorParametro((Parametros.GestaoDeComprasProjetos.Filial.TIPO_PESQUISA_FRETE_INCLUSO_RETORNO_COLETA_FORNECEDOR, filialColeta, dbContext));
            Composicao composicaoFrete = composicoes.Where(x => x.TipoPesquisa?.Oid.ToString() == parametrosTipoPesquisaFrete).FirstOrDefault();

            if (composicaoFrete != null)
            {
                composicaoFrete.Valor = ValorFrete;
            }
            else
            {
                // int.Parse relies on _ValidarParametrosTipoPesquisaFreteDespesa having already
                // confirmed that the parameter is an integer. That check runs before this method
                // is reached.
                composicoes.Add(new Composicao()
                {
                    Oid = (new GerarOid()).Executar<Composicao>(dbContext),
                    OidPesquisa = Constantes.OID_INVALIDO,
                    OidTipoPesquisa = int.Parse(parametrosTipoPesquisaFrete!),
                    TipoPesquisa = dbContext.TiposPesquisa.Find(int.Parse(parametrosTipoPesquisaFrete)),
                    OidDetalheOrdem = Constantes.OID_INVALIDO,
                    OidFornecedorColeta = oidFornecedorColeta,
                    OidTipoCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR,
                    Valor = ValorFrete,
                    NumeroOrdem = Constantes.OID_INVALIDO,
                    Item = "",
                    NumeroPedido = 0,
                    CodigoProduto = ""
                });
            }
        }

        /// <summary>
        /// Mirrors the freight method but uses the expense-type parameter, so the same rules for
        /// zero, match and create apply.
        /// </summary>
        private void _CriaOuAtualizaComposicaoDespesa(decimal ValorOutrasDespesas, int filialColeta, int oidFornecedorColeta, List<Composicao> composicoes, EnterpriseDBContext dbContext)
        {

            if (ValorOutrasDespesas == 0) return;
            string parametrosTipoPesquisaDespesa = _ObterValorParametro((Parametros.GestaoDeComprasProjetos.Filial.TIPO_PESQUISA_DESPESA_INCLUSA_RETORNO_COLETA_FORNECEDOR, filialColeta, dbContext));
            Composicao composicaoFrete = composicoes.Where(x => x.TipoPesquisa?.Oid.ToString() == parametrosTipoPesquisaDespesa).FirstOrDefault();

            if (composicaoFrete != null)
            {
                composicaoFrete.Valor = ValorOutrasDespesas;
            }
            else
            {
                composicoes.Add(new Composicao()
                {
                    Oid = (new GerarOid()).Executar<Composicao>(dbContext),
                    OidPesquisa = Constantes.OID_INVALIDO,
                    OidTipoPesquisa = int.Parse(parametrosTipoPesquisaDespesa!),
                    TipoPesquisa = dbContext.TiposPesquisa.Find(int.Parse(parametrosTipoPesquisaDespesa)),
                    OidDetalheOrdem = Constantes.OID_INVALIDO,
                    OidFornecedorColeta = oidFornecedorColeta,
                    OidTipoCalculo = Oid.Categoria.TipoPesquisa.TipoCalculo.VALOR,
                    Valor = ValorOutrasDespesas,
                    NumeroOrdem = Constantes.OID_INVALIDO,
                    Item = "",
                    NumeroPedido = 0,
                    CodigoProduto = ""
                });
            }
        }

        /// <summary>
        /// Looks up a TipoPesquisa by oid through the given context. It returns null when the oid
        /// is absent, and throws if the query finds more than one row.
        /// </summary>
        private Func<(int, EnterpriseDBContext), TipoPesquisa> _ObterTipoPesquisa = new MemoizeOneArgument<(int, EnterpriseDBContext), TipoPesquisa>(
            input =>
            {
                return input.Item2.TiposPesquisa.Where(x => x.Oid == input.Item1).SingleOrDefault();

            }
        ).Memoize();

        /// <summary>
        /// Treats the branch oid as a PessoaOid. It returns null for an oid at or below
        /// OID_INVALIDO. Otherwise it returns the first commercial address with a non-empty
        /// province abbreviation and a province oid above OID_INVALIDO.
        /// </summary>
        Func<(int, EnterpriseDBContext), Endereco> _ObterEnderecoComercialComSiglaUfPreenchidaDaFilial = new MemoizeOneArgument<(int, EnterpriseDBContext), Endereco>(
            input =>
            {
                var queryFiliais = input.Item2.Enderecos
                    .Include(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                    .Include(x => x.Cidade).ThenInclude(x => x.Provincia)
                    .Select(x => x)
                    .Where(x => x.PessoaOid == input.Item1
                       && x.Classificacoes != null && x.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL)
                    );

                return input.Item1 <= Constantes.OID_INVALIDO ? null : queryFiliais
                        .Where(x => x.Cidade.Provincia.Sigla != string.Empty && x.Cidade.Provincia.Oid > Constantes.OID_INVALIDO)
                        .FirstOrDefault();
            }
        ).Memoize();

        /// <summary>
        /// Matches only the given Pessoa id when that person has a supplier classification, or a
        /// classification whose Oid equals OID_INVALIDO. The person also needs at least one
        /// commercial address with a city, a province and a province abbreviation. The caller then
        /// picks that address out of the loaded Enderecos.
        /// </summary>
        Func<(int, EnterpriseDBContext), Pessoa> _BuscarFornecedorComEnderecoComercialComUfPreenchida = new MemoizeOneArgument<(int, EnterpriseDBContext), Pessoa>(
           input =>
           {
               var queryFornecedores = input.Item2.Pessoas
                   .Include(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                              .Include(x => x.Enderecos).ThenInclude(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                              .Include(x => x.Enderecos).ThenInclude(x => x.Cidade).ThenInclude(x => x.Provincia)
                              .Select(x => x);

               return queryFornecedores
                   .Where(x => x.Oid == input.Item1
                       && x.Oid > Constantes.OID_INVALIDO
                       && x.Classificacoes != null && x.Classificacoes.Any(c => c.Oid == Constantes.OID_INVALIDO || c.CategoriaOid == Oid.Classificacao.FORNECEDOR)
                       && x.Enderecos != null && x.Enderecos.Any(e => e.Classificacoes != null && e.Classificacoes.Any(ce => ce.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL) && e.CidadeOid > Constantes.OID_INVALIDO && e.Cidade.ProvinciaOid > Constantes.OID_INVALIDO && e.Cidade.Provincia.Sigla != String.Empty)
                   ).SingleOrDefault();
           }
       ).Memoize();

        // FIM REGION PRIVATES
        // FIM REGION CONTINUAR COM AS OPERAÇÕES
    }
}
