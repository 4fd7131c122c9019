/*
 * Looks up one representative by Oid, reading it without change tracking and projecting only code,
 * name, Cgc and Oid into the output. A missing row becomes a validation error that names the Oid,
 * not a success with a null value.
 */
using System.Linq;
using Enterprise.Application.ContextoRepresentante.Inputs;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Representante
{
    public partial class ObterRepresentantePorOid
    {
        /// <summary>
        /// Busca o representante (REPRESECAD) com o Oid informado
        /// </summary>
        private ResultadoOperacao<RepresentanteOidOutput> _ContinuarAposValidacoes(int oid, EnterpriseDBContext dbContext)
        {
            var representante = dbContext.Representantes
                .AsNoTracking()
                .Where(r => r.Oid == oid)
                .Select(r => new RepresentanteOidOutput
                {
                    Codrep = r.Codigo,
                    Nome = r.Nome,
                    Cgc = r.Cgc,
                    Oid = r.Oid
                })
                .FirstOrDefault();

            // FirstOrDefault gives null when no row matches, so an Oid of 42 with no match returns
            // "Representante de Oid (42) não encontrado."
            return representante is null
                ? ResultadoOperacao<RepresentanteOidOutput>.ErroValidacao($"Representante de Oid ({oid}) não encontrado.")
                : ResultadoOperacao<RepresentanteOidOutput>.Sucesso(representante);
        }
    }
}
