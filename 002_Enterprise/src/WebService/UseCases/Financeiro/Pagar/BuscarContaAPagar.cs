/*
 * Looks up accounts payable through _ObterNoBanco and wraps the outcome in a ResultadoOperacao. A
 * database error is passed through as is, an empty or missing list becomes error E000D, and a
 * thrown exception is turned into a result by the shared helper. Two helpers read the latest
 * contract linked to an item with raw SQL and map an integer code to an enum description.
 */
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Pagar;

public partial class BuscarContaAPagar {
    public ResultadoOperacao<BuscarContaAPagarOutput> Executar(
        BuscarContaAPagarInput filtros,
        int? pagina,
        int? tamanhoPagina,
        Enterprise.Web.UsuarioLogado usuario,
        DB.EnterpriseDBContext dbContext) {
        try {
            var resultado = new ResultadoOperacao<BuscarContaAPagarOutput> {
                Resultado = null,
                Erro = null
            };


            var resultadoBanco = _ObterNoBanco(filtros, pagina, tamanhoPagina, usuario, dbContext);

            if (resultadoBanco.Status == StatusOperacao.ERRO) {
                resultado.Status = StatusOperacao.ERRO;
                resultado.Erro = resultadoBanco.Erro;

                return resultado;
            }

            // Null at any level of the chain makes the comparison false, so a null list and an
            // empty list both fall to the not-found branch.
            if (resultadoBanco?.Resultado?.ContasAPagar?.Count > 0) {
                resultado.Resultado = resultadoBanco.Resultado;
                resultado.Status = StatusOperacao.SUCESSO;
            } else {
                resultado.Status = StatusOperacao.ERRO;
                // The message depends on the filter: Oid 15 gives "Conta a Pagar [15] não
                // encontrada", while a null or zero Oid gives the generic text.
                resultado.Erro = new ErroSistema {
                    CodigoErro = "E000D",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000D", new() {{"%mensagem", filtros.Oid != null && filtros.Oid != 0 ? $"Conta a Pagar [{filtros.Oid}] não encontrada" : "Nenhum registro encontrado"}})
                };
            }

            return resultado;
        } catch (Exception ex) {
            return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<BuscarContaAPagarOutput>.Obter(ex, ex.Message); ;
        }
    }

    private static string? ObterDescricaoEnum<TEnum>(int? codigo) where TEnum : struct, Enum {
        // Enum.ToObject would accept any integer, so undefined codes are filtered first rather
        // than producing a value with no description.
        if (!codigo.HasValue || !Enum.IsDefined(typeof(TEnum), codigo.Value)) {
            return null; // Retorna nulo se o código for inválido
        }

        var valorEnum = (TEnum)Enum.ToObject(typeof(TEnum), codigo.Value);
        return EnumHelper.GetItemDescription(typeof(TEnum), valorEnum.ToString());
    }

    /// <summary>
    /// Returns (0, "") when no row matches; otherwise the OID and trimmed name from the row with
    /// the highest IDENT, because of TOP 1 with descending order.
    /// </summary>
    public (int ContratoOid, string ContratoNome) ObterContato(int oidItem, DB.EnterpriseDBContext dbContext) {
        var ContratoOid = 0;
        var ContratoNome = "";
        string sql = @$"SELECT TOP 1 I.OID, RTRIM( I.NOME ) CONTRATO
                FROM AGRUPAMENTO A (NOLOCK)
	                JOIN ITEM I (NOLOCK) ON A.RITEM = I.OID
                WHERE I.OID > 7 AND I.EXCLUIDO = 0
	                AND A.RPAPEL =  36646  -- PAPEL_CONTRATOGERAL_UTILIZADO
	                AND A.RITEM = {oidItem}
                ORDER BY A.IDENT DESC";
        var r = DB.ExecutarSQL.Dict(sql, dbContext, null);
        if (r != null && r.Count > 0) {
            ContratoOid = r[0]["OID"].ToInt32();
            ContratoNome = $"{r[0]["CONTRATO"]}";
        }

        return (ContratoOid, ContratoNome);
    }


}

public record BuscarContaAPagarInput {
    public int? Oid { get; set; }
    /// <summary>
    /// Newtonsoft skips Oids in both directions, so it is never filled from a request body and can
    /// only be set in code.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IList<int>? Oids { get; set; }
}

public record BuscarContaAPagarOutput {
    public IList<Contratos.ContaAPagarOutput>? ContasAPagar { get; set; }
}
