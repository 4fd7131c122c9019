/*
 * Lists the segment categories as name/oid pairs, sorted by name. Executar requires a positive
 * UsuarioOid and returns an error result if validation fails. On success it runs raw SQL on a new
 * SqlConnection built from the EF context's connection string. The user oid is only validated and
 * plays no part in the query.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Segmento
{
  #region 

  public class ListarSegmentos
  {
    public ResultadoOperacao<ListarSegmentosOutput> Executar(ListarSegmentosInput filtros, EnterpriseDBContext dbContext)
    {
      try
      {
        // A null input becomes an empty one whose UsuarioOid is 0, so it fails validation instead
        // of throwing.
        filtros = filtros ?? new ListarSegmentosInput();

        var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

        return resultadoValidacao.DadosValidos
          ? _ContinuarAposValidacoes(filtros, dbContext)
          : new ResultadoOperacao<ListarSegmentosOutput>
          {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
              CodigoErro = "E000A",
              Mensagem = new ObterMensagemErro()
                      .Executar(
                        "E000A",
                        new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        }
                      ),
            }
          };

      }
      catch (Exception excecao)
      {
        // Exceptions, including failed casts while reading rows, end up as an error result here.
        return ObterResultadoOperacaoParaExcecao<ListarSegmentosOutput>.Obter(excecao);
      }
    }

    #region validacoes
    /// <summary>
    /// Only rule: UsuarioOid must be above zero. For example, 0 or -3 returns the message "Informe
    /// oid do usuário".
    /// </summary>
    public ResultadoValidacao<ListarSegmentosInput> _ExecutarValidacoes(ListarSegmentosInput filtros, EnterpriseDBContext dbContext)
    {
      return new PipelineValidacoes<ListarSegmentosInput>(filtros)
          .Adicionar(r => r.UsuarioOid > 0, "Informe oid do usuário")
          .Executar();
    }
    #endregion

    #region  Continuar Operações
    private ResultadoOperacao<ListarSegmentosOutput> _ContinuarAposValidacoes(ListarSegmentosInput input, EnterpriseDBContext dbContext)
    {
      var segmentos = _ObterNoBanco(dbContext);

      return new ResultadoOperacao<ListarSegmentosOutput>
      {
        Resultado = new ListarSegmentosOutput
        {
          Segmentos = segmentos,
        },
        Erro = null,
        Status = StatusOperacao.SUCESSO,
      };
    }
    #endregion

    #region Obter no Banco

    private string _ObterSqlConsulta(){
      return
           $@"SELECT NOME , OID
                FROM CATEGORIA_R WHERE RSUPER IN 
                (SELECT RSUB FROM DESCENDENCIA WHERE RSUPER = {Oids.Oid.Categoria.SEGMENTO})
                ORDER BY NOME";
    }

    private List<SegmentoOutput> _ObterNoBanco(EnterpriseDBContext dbContext)
    {
      // A separate connection, not the context's own, is opened from the same connection string.
      // The using declarations close the reader, command and connection when the method returns.
      using var conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString);
      conn.Open();

      using var cmd = new SqlCommand(_ObterSqlConsulta(), conn);
      using var reader = cmd.ExecuteReader();
      var lista = new List<SegmentoOutput>();
      while (reader.Read())
      {
        // The direct casts require NOME to be a non-null string and OID an int. A database NULL
        // throws, and Executar catches it.
        lista.Add(new SegmentoOutput { 
                                        Nome = (string)reader["NOME"], 
                                        SegmentoOid = (int)reader["OID"]
                                      });
      }
      return lista;
    }
    #endregion

  }

  /// <summary>
  /// Only UsuarioOid is read, and only by the validation step.
  /// </summary>
  public class ListarSegmentosInput
  {
    public int UsuarioOid { get; set; }
  }

  public class SegmentoOutput
  {
    public int SegmentoOid { get; set; }
    public string Nome { get; set; }
  }

  public class ListarSegmentosOutput
  {
    public List<SegmentoOutput> Segmentos { get; set; }
  }
  #endregion
}
