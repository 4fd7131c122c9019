/*
 * Searches users by Oid and name with raw SQL and returns Oid and name pairs sorted by name.
 * Executar stores the context in a field, then hands the input to
 * ExecutarParaObterResultadoOperacao with a validation delegate and a query delegate. The query
 * filters by Oid and name, plus one of three activity modes chosen by the two input flags.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Usuario
{
    public record PesquisarNomesUsuariosInput
    {
        public int UsuarioOid { get; set; }

        public string Nome { get; set; }

        public bool ConsiderarInativos { get; set; }

        public bool ApenasInativos { get; set; }
    }

    public record PesquisarNomesUsuariosOutput
    {
        public int Oid { get; set; }

        public string Nome { get; set; }
    }

    public class PesquisarNomesUsuarios
    {
        /// <summary>
        /// Executar sets this before delegating, because _ContinuarAposValidacoes receives only the
        /// input and reads the context from here. Calling that method directly, without Executar,
        /// leaves the field unset or holding an earlier context.
        /// </summary>
        protected EnterpriseDBContext _dbContext;

        public ResultadoOperacao<List<PesquisarNomesUsuariosOutput>> Executar(
            PesquisarNomesUsuariosInput input,
            EnterpriseDBContext dbContext
        )
        {
            _dbContext = dbContext;

            return
                ExecutarParaObterResultadoOperacao
                    .Executar<PesquisarNomesUsuariosInput, List<PesquisarNomesUsuariosOutput>>
                    (
                        input,
                        _ => _ExecutarValidacoes(input),
                        _ => _ContinuarAposValidacoes(input)
                    );
        }

        /// <summary>
        /// The pipeline value true is only a seed. The single rule rejects a null input.
        /// </summary>
        public ResultadoValidacao<bool> _ExecutarValidacoes(PesquisarNomesUsuariosInput input)
        {
            return new PipelineValidacoes<bool>(true).Adicionar(
                    _ => input != null,
                    "Input não foi informado."
                )
                .Executar();
        }

        public List<PesquisarNomesUsuariosOutput> _ContinuarAposValidacoes(
            PesquisarNomesUsuariosInput input
        )
        {
            // NOLOCK hints make SQL Server read without taking shared locks, so uncommitted rows
            // can appear. The row with Oid 7 is always left out.
            SqlTextBuilder query = new();

            query.Adicionar("SELECT U.Oid, I.Nome ");
            query.Adicionar("FROM USUARIO U (NOLOCK) ");
            query.Adicionar(" JOIN ITEM I (NOLOCK) ON I.OID = U.OID ");
            query.Adicionar("WHERE U.OID != 7 ");
            query.AdicionarAndCondicaoOID("U.Oid", input.UsuarioOid);
            query.AdicionarAndCondicao("I.Nome", input.Nome, "LIKE");

            // ApenasInativos wins over ConsiderarInativos, so with both true only the first branch
            // runs. ApenasInativos returns flagged items with no EXCLUIDO row. ConsiderarInativos
            // returns flagged and unflagged items with no EXCLUIDO row. With neither flag, only
            // items with EXCLUIDO = 0 are returned.
            if (input.ApenasInativos)
                query.Adicionar(
                    "AND I.EXCLUIDO = 1 AND NOT EXISTS (SELECT 1 FROM EXCLUIDO E WHERE E.OID = U.OID)"
                );
            else if (input.ConsiderarInativos)
                query.Adicionar(
                    "AND NOT EXISTS (SELECT 1 FROM EXCLUIDO E WHERE E.OID = U.OID)"
                );
            else
                query.Adicionar("AND I.EXCLUIDO = 0 ");

            query.Adicionar("ORDER BY I.Nome ");

            var dadosBanco =
                query.BuscarDados<PesquisarNomesUsuariosOutput>(_dbContext, false, false);

            return dadosBanco;
        }
    }
}
