/*
 * Produces one integer OID for a table or entity class. It takes the table name from NomeTabela
 * or, failing that, from the EF mapping of Classe; Item types get no name. It then tries a SQL
 * Server sequence named SEQ_<table>. When that yields 0 or there is no table name, it reserves a
 * single OID through the input's ReservarFaixaDeOids strategy, using reuse or increment as
 * reported by ObterMetodoParaReservaDeOids.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.OidUseCases;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

#pragma warning disable 0162
namespace Enterprise.UseCases
{
    public class GerarOid
    {
        /// <summary>
        /// Convenience overload that identifies the table by the entity type T.
        /// </summary>
        public int Executar<T>(EnterpriseDBContext ctx)
        {
            var input = new GerarOidInput
            {
                Classe = typeof(T),
            };
            return Executar(
                ctx,
                input
            ); 
        }

        public int Executar(EnterpriseDBContext ctx, GerarOidInput input)
        {
            // At least a class or a non-blank table name must be given; otherwise this throws
            // before touching the database.
            if(input is null || (input.Classe is null && String.IsNullOrWhiteSpace(input.NomeTabela))){
                throw new Exception("Não foi definido para qual tabela ou classe será gerado OID.");
            }
            int oid = 0;

            //------------------------------------------------
            //  Obter nome da tabela
            //------------------------------------------------
            var tabela = !String.IsNullOrWhiteSpace(input.NomeTabela) ? input.NomeTabela : ObterNomeTabelaParaSequence(input.Classe!, ctx);

            // An empty name, as returned for Item types, skips the sequence attempt entirely.
            if(!String.IsNullOrWhiteSpace(tabela)){
                oid = ObterViaSequenceSeConfigurado(tabela, ctx);
                // A result of 0 means the sequence doesn't exist or the server failed the version
                // check, so the reservation path is used instead.
                if(oid == 0) oid = GerarNovoOID(ctx, input);
            }
            else
            {
                oid = GerarNovoOID(ctx, input);
            }

            
            return oid;
        }

        /// <summary>
        /// Item and its subclasses return "" so that Executar goes straight to OID reservation.
        /// </summary>
        private string ObterNomeTabelaParaSequence(Type classe, EnterpriseDBContext ctx){

            //------------------------------------------------
            //  Caso seja Item, nao sera possivel pegar por 
            //  aqui
            //------------------------------------------------
            if(classe.IsSubclassOf(typeof(Item)) || classe == typeof(Item))
            {
                return "";
            }
            else
            {
                var tabela = ctx.Model.FindEntityType(classe).GetTableName();
                return tabela!;
            }
        }

        /// <summary>
        /// Missing strategies are filled with the default implementations directly on the caller's
        /// input object, so a reused input keeps them afterwards.
        /// </summary>
        private int GerarNovoOID(EnterpriseDBContext ctx, GerarOidInput input){

            //Definindo valores padroes
            input.ReservarFaixaDeOids = input.ReservarFaixaDeOids ?? new Enterprise.UseCases.ReservarFaixaDeOids();
            input.ObterMetodoParaReservaDeOids = input.ObterMetodoParaReservaDeOids ?? new Enterprise.UseCases.OidUseCases.ObterMetodoParaReservaDeOids();

            // Only REUTILIZACAO selects the reuse method; any other value maps to increment. The
            // call below asks for delta 1 with no lower bound (oidAcimaDe 0) and takes the first
            // OID returned.
            var metodo = input.ObterMetodoParaReservaDeOids.Executar(ctx).RBang().Metodo;

            //------------------------------------------------
            //  Gerar chave(OID) para item sendo criado
            //------------------------------------------------
            var oid = input.ReservarFaixaDeOids.Executar(
                ctx,
                metodo == IObterMetodoParaReservaDeOids.Metodo.REUTILIZACAO ? IReservarFaixaDeOids.Metodo.REUTILIZACAO : IReservarFaixaDeOids.Metodo.INCREMENTO,
                1,
                0
            ).RBang().Oids[0];
            return oid;
        }

        /// <summary>
        /// The table name is interpolated into the SQL text, so only letters, digits and _ @ $ #
        /// are accepted. Any other name returns 0, and the caller falls back to reservation.
        /// </summary>
        private int ObterViaSequenceSeConfigurado(string tabela, EnterpriseDBContext ctx){
            long proximoValor = 0;
            if (!Regex.IsMatch(tabela, @"^[A-Za-z0-9_@$#]+$"))
            {
                return 0;
            }
            // The query runs on a separate context from ObterNovo, which is disposed right after
            // it.
            using (
                var newCtx = ctx.ObterNovo()
            )
            {
                // Selects the next sequence value only when the server's major version is above 11
                // and a sequence named SEQ_<table> exists (name compared case-insensitively);
                // otherwise it selects 0. The sequence access is inside EXEC, so that text is only
                // compiled when the version check passes.
                var sql = $@"
                    IF CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR), 4) AS INT) > 11
                    BEGIN
                        EXEC('IF EXISTS (SELECT 1 FROM SYS.SEQUENCES (NOLOCK) WHERE UPPER(NAME) = UPPER(''SEQ_{tabela}''))
                            BEGIN
                                SELECT CAST(NEXT VALUE FOR [dbo].[SEQ_{tabela}] AS BIGINT) AS ProximoValor;
                            END
                            ELSE
                            BEGIN
                                SELECT CAST(0 AS BIGINT) AS ProximoValor;
                            END')
                    END
                    ELSE
                    BEGIN
                        SELECT CAST(0 AS BIGINT) AS ProximoValor;
                    END
                ";
                // FormattableStringFactory.Create gets no arguments, so the text is sent as
                // written. FirstOrDefault yields 0 if no row comes back.
                proximoValor = (
                    newCtx.Database
                    .SqlQuery<long>(
                        FormattableStringFactory.Create(sql)
                    )
                    .AsEnumerable()
                    .FirstOrDefault()
                );
            }
            // The cast is unchecked: a sequence value above int.MaxValue keeps only its low 32
            // bits.
            return (int) proximoValor;
        }
    }

    /// <summary>
    /// NomeTabela takes precedence over Classe. Null strategy fields are replaced with defaults by
    /// GerarNovoOID.
    /// </summary>
    public record GerarOidInput
    {
        public string? NomeTabela {get; set;}
        public Type? Classe {get; set;}
        public IReservarFaixaDeOids? ReservarFaixaDeOids {get; set;}
        public IObterMetodoParaReservaDeOids? ObterMetodoParaReservaDeOids {get; set;}
    }
}
#pragma warning restore 0162
