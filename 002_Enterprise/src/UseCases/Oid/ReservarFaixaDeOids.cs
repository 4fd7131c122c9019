using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.OidUseCases;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases
{
    /// <summary>
    /// Efetua reserva de uma faixa de OID's de acordo com o método utilizado.
    /// ATENÇÃO: A reserva de OID's é uma computação extremamente crítica, então todo cuidado quanto a concorrência deve ser levado em consideração para que ela seja realizada de forma assertiva. 
    /// </summary>
    public class ReservarFaixaDeOids: IReservarFaixaDeOids
    {
        private Log log = new Log("ReservarFaixaDeOids");
        /// <summary>
        /// Efetua reserva de uma faixa de OID's de acordo com o tipo do método passado.
        /// </summary>
        /// <param name="ctx">Classe de acesso ao BD DB ou ao BD DBBAK</param>
        /// <param name="metodo">Método para reservar os OID's</param>
        /// <param name="delta">Total de OID's a ser reservado(Talvez se configure 2000 Registros, o programa receba 20 no delta)</param>
        /// <param name="oidAcimaDe">Se passado seleciona oids acima deste passado no parametro</param>
        /// <returns>Array de OID's reservados</returns>
        public ResultadoOperacao<IReservarFaixaDeOids.Output> Executar(EnterpriseDBContext ctx, IReservarFaixaDeOids.Metodo metodo, int delta = 0, int oidAcimaDe = 0)
        {
            // Exceptions become a failed result instead of propagating. Reuse falls back to
            // increment only when no free OID is found at all. A partial batch is returned as is:
            // with delta 20 and only 5 free OIDs, the result has 5.
            try
            {
                int[] Gerar() {
                    if (metodo == IReservarFaixaDeOids.Metodo.REUTILIZACAO)
                    {
                        var oidsReutilizados = _GerarPelaReutilizacaoDeOids(ctx, delta, oidAcimaDe);
                        if(oidsReutilizados.Length == 0){
                            var oidsGerados = _GerarPeloIncrementoDeOids(ctx, delta);
                            return oidsGerados;
                        }
                        else{
                            return oidsReutilizados;
                        }
                    } 
                    else
                    {
                        var oidsIncrementados = _GerarPeloIncrementoDeOids(ctx, delta);
                        return oidsIncrementados;
                    }
                }

                // Sorted ascending because rows returned through UPDATE ... OUTPUT come in no
                // guaranteed order.
                var oids = Gerar()
                .Pipe(oidsObtidos => 
                    oidsObtidos.OrderBy(oid => oid)
                    .ToArray()
                );

                return ResultadoOperacao<IReservarFaixaDeOids.Output>.Sucesso(new() {
                    Oids = oids
                });
            }
            catch(Exception exception)
            {
                return ObterResultadoOperacaoParaExcecao<IReservarFaixaDeOids.Output>.Obter(exception);
            }
        }

        /// <summary>
        /// Gera valores dos OID da tabela com o parâmetro delta registrado e atualiza o último valor.
        /// OBS: Criado como função pública para ser testado com o First.
        /// </summary>
        /// <returns>Array de OID's gerados</returns>
        public int[] _GerarPeloIncrementoDeOids(EnterpriseDBContext ctx, int deltaSobrescrito = 0)
        {
            // ULTIMOOID is incremented before it is read back, in the same transaction, so the
            // UPDATE's row lock keeps concurrent callers from getting overlapping ranges. With
            // deltaSobrescrito 0, the table's DELTA column is used. Example: ULTIMOOID 1000, delta
            // 20 → it becomes 1020, NOVOOID is 1001, and the range is 1001 to 1020.
            using (EnterpriseDBContext dbContext = ctx.ObterNovo())
            {
                var transactionContext = new Enterprise.DB.TransactionContext.TransactionContext();

                try
                {
                    transactionContext.BeginTransaction(dbContext);

                    string sql = deltaSobrescrito > 0 ? $"UPDATE CONTROLAOID SET ULTIMOOID = (ULTIMOOID + {deltaSobrescrito}) " : "UPDATE CONTROLAOID SET ULTIMOOID = (ULTIMOOID + DELTA) ";
                    dbContext.Database.ExecuteSqlRaw(sql);

                    sql = deltaSobrescrito > 0 ? $"SELECT (ULTIMOOID - {deltaSobrescrito} + 1) NOVOOID, {deltaSobrescrito} DELTA FROM CONTROLAOID" : "SELECT (ULTIMOOID - DELTA + 1) NOVOOID, DELTA FROM CONTROLAOID";
                    using (DataReaderMU dr = ExecutarSQL.RetornarDataReaderMU(sql, dbContext, null, true))
                    {
                        int oidInicial = 0;
                        int delta = 0;

                        // If CONTROLAOID has no row, both values stay 0 and an empty array is
                        // returned.
                        if (dr.Read())
                        {
                            oidInicial = dr.GetValue<int>("NOVOOID");
                            delta = dr.GetValue<int>("DELTA");
                        }

                        // The reader is closed before Commit so the connection has no open reader
                        // when the transaction ends. The using block disposes it again afterwards.
                        dr.Dispose();

                        transactionContext.Commit();

                        int[] oidsGerados = System.Linq.Enumerable.Range(oidInicial, delta).ToArray();

                        return oidsGerados;
                    }
                }
                catch
                {
                    transactionContext.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Gera valores dos OID a partir dos OID abandonados com o parâmetro delta registrado e atualiza o último valor.
        /// OBS: Criado como função pública para ser testado com o First.
        /// </summary>
        /// <returns>Array de OID's gerados</returns>
        public int[] _GerarPelaReutilizacaoDeOids(EnterpriseDBContext ctx, int deltaSobrescrito = 0, int oidAcimaDe = 0)
        {
            // UPDLOCK with READPAST makes concurrent callers skip rows already claimed by another
            // open transaction instead of waiting, so two callers never receive the same OID.
            // Claimed rows are marked UTILIZADO = 1 and returned through OUTPUT. The OID filter
            // applies only when oidAcimaDe > 0.
            using (EnterpriseDBContext dbContext = ctx.ObterNovo())
            {
                var transactionContext = new Enterprise.DB.TransactionContext.TransactionContext();

                try
                {
                    transactionContext.BeginTransaction(dbContext);
                    string delta = deltaSobrescrito > 0 ? "" + deltaSobrescrito : "(SELECT DELTA FROM CONTROLAOID (NOLOCK))";
                    String sql = $@"UPDATE REUTILIZAOID SET UTILIZADO = 1
                            OUTPUT inserted.OID
                            WHERE OID IN (SELECT TOP {delta} OID
                                FROM REUTILIZAOID WITH (UPDLOCK, READPAST)
                                WHERE UTILIZADO = 0 {(oidAcimaDe > 0 ? $"AND OID > {oidAcimaDe} " : "")}
                                ORDER BY OID)";
                    int[] oidsGerados = dbContext.Database
                        .SqlQueryRaw<int>(sql)
                        .AsEnumerable()
                        .ToArray();

                    transactionContext.Commit();

                    return oidsGerados;
                }
                catch
                {
                    transactionContext.Rollback();
                    throw;
                }
            }

        }
    }
}
