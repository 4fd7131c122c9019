/*
 * Lists every province as an Oid and Sigla pair, ordered by Sigla. Executar delegates to
 * _ObterNoBanco and returns its result unchanged on success. Any other status is rewrapped as
 * error code E000B, whose text is built from the inner error message. Exceptions are turned into a
 * result instead of propagating.
 */
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;

namespace Enterprise.UseCases.UF {

  public class ListarSiglasUF {

    public ResultadoOperacao<ListarSiglasUFOutput> Executar(EnterpriseDBContext dbContext) {
      try
      {
        ResultadoOperacao<ListarSiglasUFOutput> response = _ObterNoBanco(dbContext);

        // Only a SUCESSO result passes through as is; the ERRO from an empty table is replaced
        // here, and its message fills the %mensagem slot of E000B.
        if(response.Status==StatusOperacao.SUCESSO){
          return response;
        }
         
         return new ResultadoOperacao<ListarSiglasUFOutput>() 
            { 
              Resultado = null,
              Status = StatusOperacao.ERRO,
              Erro = new ErroSistema(){
                CodigoErro = "E000B",
                Mensagem = new ObterMensagemErro().Executar("E000B", new() { { "%mensagem", response.Erro.Mensagem } }),
              }
            };  

      }
      catch (Exception e)
      {
        // Covers failures in the database query as well as in building the error message.
        return ObterResultadoOperacaoParaExcecao<ListarSiglasUFOutput>.Obter(e);
      }
    }

      /// <summary>
      /// Public despite the underscore. It loads the whole Provincias set sorted by Sigla and
      /// copies each row's Oid and Sigla. An empty table gives an ERRO result with a null
      /// SiglasUFs, not an empty successful list.
      /// </summary>
      public ResultadoOperacao<ListarSiglasUFOutput> _ObterNoBanco(EnterpriseDBContext dbContext)
      {

        var listaProvincias = dbContext.Provincias
            .OrderBy(x=>x.Sigla)
            .ToList();


        List <SiglaUFOutput> siglasUFs = new();


        listaProvincias?.ForEach(x => {

            siglasUFs.Add(new SiglaUFOutput
            {
                Oid = x.Oid,
                Sigla = x.Sigla
            });

        });

        if (siglasUFs == null || siglasUFs.Count <= 0)
        {
            return new ResultadoOperacao<ListarSiglasUFOutput>
            {
                Resultado = new ()
                {
                    SiglasUFs = null
                },
                Erro = new ErroSistema 
                {
                    Mensagem = "Consulta sem filtros." 
                },
                Status = StatusOperacao.ERRO
            };
        }

        return new ResultadoOperacao<ListarSiglasUFOutput>
        {
            Resultado = new ()
            {
              SiglasUFs = siglasUFs,  
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
  }
}
