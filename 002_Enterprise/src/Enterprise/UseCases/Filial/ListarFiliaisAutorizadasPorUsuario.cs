/*
 * Returns each branch that a user is linked to through UTILIZACAO, with its code, name, CNPJ,
 * company data and a Padrao flag, and can be narrowed by empresaOid. Executar wraps the query so
 * that an exception becomes a ResultadoOperacao from the shared helper instead of propagating.
 * _ObterNoBanco builds the SQL with SqlTextBuilder, binds the user as @usuarioOid and returns
 * SUCESSO with the list.
 */
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System.Collections.Generic;
using Enterprise.UseCases.Filial;
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace Enterprise.UseCases.Filial
{
    public class ListarFiliaisAutorizadasPorUsuario
    {
        public ResultadoOperacao<ListarFiliaisAutorizadasOutput> Executar(int usuarioOid, EnterpriseDBContext dbContext, int empresaOid = 0)
        {
            try
            {
                return _ObterNoBanco(usuarioOid, empresaOid, dbContext);
            }
            catch (Exception excecao)
            {
                // Connection, query or mapping errors come back as a result here, so callers check
                // Status rather than catching.
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<ListarFiliaisAutorizadasOutput>.Obter(excecao);
            }
        }

        public ResultadoOperacao<ListarFiliaisAutorizadasOutput> _ObterNoBanco(int usuarioOid, int empresaOid, EnterpriseDBContext dbContext)
        {
            SqlTextBuilder sqlTextBuilder = new SqlTextBuilder();
            sqlTextBuilder.ParametrosSql.Add("@usuarioOid", usuarioOid);
            // COALESCE turns a NULL FILIAL or CODEMPRESA into an empty string, and the aliases
            // give the output column names.
            sqlTextBuilder.Adicionar("SELECT F.Oid, COALESCE(F.FILIAL,'') Codigo, F.Nome, F.CGC Cnpj, ");
            sqlTextBuilder.Adicionar("COALESCE(F.CODEMPRESA,'') CodigoEmpresa, F.OIDEMPRESA EmpresaOid, ");
            // Padrao is 1 for a UTILIZACAO row whose RUNIDADE is 10449 and 0 otherwise.
            sqlTextBuilder.Adicionar("(CASE WHEN U.RUNIDADE = 10449 THEN 1 ELSE 0 END) AS Padrao");
            sqlTextBuilder.Adicionar("FROM UTILIZACAO U  (NOLOCK)");
            sqlTextBuilder.Adicionar(" JOIN FILIALCAD F (NOLOCK) ON U.RUTILIZADO = F.OID");
            sqlTextBuilder.Adicionar("WHERE U.RITEM = @usuarioOid");
            sqlTextBuilder.AdicionarAndCondicaoOID("F.OIDEMPRESA", empresaOid);
            sqlTextBuilder.Adicionar("ORDER BY F.FILIAL, F.OID");

            List<FilialAutorizadaOutput> filiais = sqlTextBuilder.BuscarDados<FilialAutorizadaOutput>(dbContext, false, false);

            ResultadoOperacao<ListarFiliaisAutorizadasOutput> resultado = new ResultadoOperacao<ListarFiliaisAutorizadasOutput>();

            resultado.Resultado = new ListarFiliaisAutorizadasOutput { Filiais = filiais };
            resultado.Erro = null;
            resultado.Status = StatusOperacao.SUCESSO;

            return resultado;
        }
    }
}
