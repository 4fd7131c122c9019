using System;
using System.Linq;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.TipoDocumento.Utils
{
  /// <summary>
  /// Informa se a base usa a tabela auxiliar de tipos de documento (TiposDocumentosAuxiliar):
  /// verdadeiro quando ela existe e tem registros. Quando falso, os tipos são lidos
  /// das tabelas de tipos de documento e de descendência.
  /// </summary>
  public class VerificarExisteDocumentoAux
  {
    public ResultadoOperacao<bool> Executar(EnterpriseDBContext dbContext)
    {
      try
      {
        return ResultadoOperacao<bool>.Sucesso(dbContext.TiposDocumentosAuxiliar.AsNoTracking().Any());
      }
      catch (Exception)
      {
        // Base sem a tabela auxiliar.
        return ResultadoOperacao<bool>.Sucesso(false);
      }
    }
  }
}
