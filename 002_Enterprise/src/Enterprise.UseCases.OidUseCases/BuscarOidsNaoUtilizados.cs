/*
 * Returns a success result that wraps a new Output with no data; the input and the database
 * context are never read. Any exception is converted through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Reflection.Metadata;

namespace Enterprise.UseCases.OidUseCases
{
    public class BuscarOidsNaoUtilizados
    {
        /// <summary>
        /// The method is named with a single underscore, so callers invoke it as `_`.
        /// </summary>
        public  ResultadoOperacao<Output> _(Input input, EnterpriseDBContext enterpriseDBContext)
        {
            try
            {
                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception err)
            {

                return ObterResultadoOperacaoParaExcecao<Output>.Obter(err);
            }
        }


        public record Input
        {
            public String Quantidade { get; set; }
        }

        public record Output
        {
            public record OidNaoUtilizado
            {
                public Int32 Oid { get; set; }
                public String NomeTabela { get; set; }
            }
        }


    }
}
