/*
 * Returns the write-off document types of the chosen segment by running ObterCategoriasPorTipo for
 * type 2331 in that segment's database. _ExecutarBase runs first; only after it succeeds are the
 * context and user picked from the base class by segment. A failure in either step is copied into
 * a result still marked ERRO, and an exception is returned as a result built by Utils.
 */
using Enterprise.Web;
using System;
using Enterprise.UseCases.Categoria;

namespace Enterprise.UseCases.InterCompany
{
    /// <summary>
    /// Tipos de documento de baixa (categorias do tipo 2331, como em TiposDeDocumento/TipoDeDocumentoDeBaixa) no banco do segmento.
    /// </summary>
    public class ObterTipoDeDocumentoDeBaixaIntercompany : BaseCasoUsoIntercompany<ObterCategoriasPorTipoOutput>
    {
        public ResultadoOperacao<ObterCategoriasPorTipoOutput> Executar(SegmentoAtuacao segmentoAtuacao, UsuarioLogado usuarioLogado, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoOperacao<ObterCategoriasPorTipoOutput> resultado = new ResultadoOperacao<ObterCategoriasPorTipoOutput>()
                {
                    Erro = null,
                    Resultado = null,
                    Status = StatusOperacao.ERRO
                };

                var resultadoBase = _ExecutarBase(usuarioLogado, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoBase.Erro;
                    return resultado;
                }

                // Any value but Atacado falls to the retail pair.
                var dbContextNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _dbContextAtacado : _dbContextVarejo;
                var usuarioLogadoNoSegmento = segmentoAtuacao == SegmentoAtuacao.Atacado ? _usuarioLogadoAtacado : _usuarioLogadoVarejo;

                // The literal type and the false flag are passed unchanged, so every segment is
                // queried with the same arguments.
                var resultadoNoSegmento = new ObterCategoriasPorTipo().Executar(2331, false, usuarioLogadoNoSegmento, dbContextNoSegmento);

                if (resultadoNoSegmento.Status == StatusOperacao.ERRO)
                {
                    resultado.Erro = resultadoNoSegmento.Erro;
                    return resultado;
                }

                resultado.Status = StatusOperacao.SUCESSO;
                resultado.Resultado = resultadoNoSegmento.Resultado;

                return resultado;
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<ObterCategoriasPorTipoOutput>.Obter(ex, ex.Message);
            }
        }
    }
}
