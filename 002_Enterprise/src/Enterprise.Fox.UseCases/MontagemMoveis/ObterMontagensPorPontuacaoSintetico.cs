/*
 * Adapts a scoring summary query for a Fox caller. Loosely typed arguments become the use case's
 * Input, ObterMontagensPorPontuacao runs against a database context opened for this call, and on
 * success the returned rows are totalled per assembler into a cursor sorted by assembler name. Any
 * exception, including one from opening the context, is turned into the returned
 * ResultadoOperacaoFox by the handler.
 */
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.UseCases.Usuario;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ObterMontagensPorPontuacaoSintetico
    {
        public ResultadoOperacaoFox Executar(
            object codigoFilial,
            object dataInicial,
            object dataFinal,
            ref object montadoras,
            ref object situacao,
            bool montadoraPorPagina,
            int usuarioOid,
            bool testeUnitario
        )
        {
            ResultadoOperacaoFox resposta;
            try
            {
                using EnterpriseDBContext bd = new ObterDBContext().Obter(testeUnitario);

                ObterMontagensPorPontuacao useCase = new();

                // DBNull stands for a missing value and becomes null. Any other value must already
                // be of the target type, otherwise the cast throws and the catch below reports it.
                ObterMontagensPorPontuacao.Input parametros =
                    new()
                    {
                        CodigoFilial = codigoFilial is System.DBNull ? null : (string)codigoFilial,
                        DataInicial = dataInicial is System.DBNull ? null : (System.DateTime?)dataInicial,
                        DataFinal = dataFinal is System.DBNull ? null : (System.DateTime?)dataFinal,
                        CodigosMontadoras = CursorFox.ConverterArrayFoxParaLista<string>(montadoras).ToList(),
                        Situacao = situacao is System.DBNull ? null : (ObterMontagensPorPontuacao.Situacao?)situacao,
                        UsuarioOid = usuarioOid
                    };

                var resultado = useCase.Executar(parametros, bd, new ObterDadosUsuario());

                resposta = new ResultadoOperacaoFox { Status = resultado.Status, Erro = resultado.Erro };

                // Resultado is only filled on success, so on any other status the caller gets just
                // Status and Erro.
                if (resultado.Status == StatusOperacao.SUCESSO)
                {
                    // Rows are grouped on code and name together, so one code with two different
                    // names yields two lines. Example: rows with Quantidade 2 and 3 and Pontuacao
                    // 1.5 and null sum to 5 and 1.5, because a nullable Sum skips nulls.
                    var montagens = resultado
                        .Resultado.Montagens.GroupBy(p => new { p.CodigoMontadora, p.Montadora })
                        .Select(p =>
                            new CursorMontagens
                            {
                                CodigoMontadora = p.Key.CodigoMontadora,
                                Montadora = p.Key.Montadora,
                                Quantidade = p.Sum(x => x.Quantidade),
                                Pontuacao = p.Sum(x => x.Pontuacao),
                                CodigoMontadora2 = montadoraPorPagina ? p.Key.CodigoMontadora : string.Empty
                            }
                        )
                        .OrderBy(p => p.Montadora);

                    resposta.Resultado = CursorFox.ConverterListaParaCursorFox(montagens);
                }
            }
            catch (System.Exception ex)
            {
                resposta = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return resposta;
        }

        /// <summary>
        /// CodigoMontadora2 repeats the code only when montadoraPorPagina is set; otherwise it is
        /// empty on every row.
        /// </summary>
        private record CursorMontagens
        {
            public string CodigoMontadora { get; set; }
            public string Montadora { get; set; }
            public decimal Quantidade { get; set; }
            public decimal? Pontuacao { get; set; }
            public string CodigoMontadora2 { get; set; }
        }
    }
}
