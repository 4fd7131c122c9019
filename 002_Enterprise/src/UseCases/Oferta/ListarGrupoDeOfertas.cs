using Enterprise.Application.ContextoOferta.Inputs;
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Lista o grupo de ofertas (Oid e Nome) cujo nome contém o texto informado (POST /api/Ofertas/listargrupo),
    /// usado para escolher ofertas em filtros (ex.: relatório de lista de ofertas).
    /// </summary>
    public class ListarGrupoDeOfertas
    {
        /// <param name="filtros">Nome (ou parte do nome) das ofertas; vazio lista todas.</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        public ResultadoOperacao<ListarGrupoDeOfertasOutput> Executar(GrupoDeOfertasInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var consulta = dbContext.Promocoes.AsNoTracking().Where(p => !p.Excluido);

                var nome = filtros?.Nome?.Trim();

                if (!string.IsNullOrEmpty(nome))
                    consulta = consulta.Where(p => p.Nome.Contains(nome));

                var grupo = consulta
                    .OrderBy(p => p.Nome)
                    .Select(p => new GrupoDeOfertasOutput { Oid = p.Oid, Nome = p.Nome })
                    .ToList();

                return ResultadoOperacao<ListarGrupoDeOfertasOutput>.Sucesso(new ListarGrupoDeOfertasOutput
                {
                    ListaGrupoDeOfertas = grupo
                });
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarGrupoDeOfertasOutput>.Obter(ex);
            }
        }
    }
}
