using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using Enterprise.Oids;
using Enterprise.Utils;

namespace Enterprise.UseCases.Recebimento
{
    // Categorias e dados adicionais do recebimento cujo OID não está escrito em nenhum lugar deste repositório:
    // são achados pelo NomeInterno da categoria (CATEGORIA_R), como os parâmetros (ObterParametros) e os aditivos
    // (DadoAdicional.Categoria.NomeInterno) do resto do código. Sem a categoria na base, vale o OID indeterminado (7).
    public partial class GravarDocumentoRecebido
    {
        /// <summary>Tipo de documento usado no lançamento do troco (valor negativo) do recebimento à vista.</summary>
        private const string TROCO_DEVEDOR = "TROCO_DEVEDOR";

        /// <summary>Tipo (categoria superior) dos documentos de apoio, que não geram lançamento nem fato financeiro.</summary>
        private const string DOCUMENTO_APOIO = "DOCUMENTO_APOIO";

        /// <summary>Aditivo da administradora de cartões: "S" quando a administradora tem integração (TEF) MUNDIDE.</summary>
        private const string ADMINISTRADORA_TEM_INTEGRACAO_MUNDIDE = "ADMINISTRADORA_TEM_INTEGRACAO_MUNDIDE";

        /// <summary>Aditivo do tipo de documento: "S" quando a fonte pagadora é o local portador da administradora.</summary>
        private const string CONSIDERAR_LOCAL_PORTADOR_ADMINSTRADORA_MUNDIDE = "CONSIDERAR_LOCAL_PORTADOR_ADMINSTRADORA_MUNDIDE";

        /// <summary>
        /// There is one cache per context instance. The weak table lets each cache be collected
        /// together with its context.
        /// </summary>
        private static readonly ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<string, int>> _oidCategoriaPorContexto = new ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<string, int>>();

        /// <summary>
        /// A missing category is cached as INDETERMINADO too, so a category added later is seen
        /// only by a new context. Concurrent first calls may run the query more than once, but only
        /// one value is kept.
        /// </summary>
        private static int _ObterOidCategoria(string nomeInterno, DB.EnterpriseDBContext dbContext) =>
            _oidCategoriaPorContexto.GetOrCreateValue(dbContext).GetOrAdd(nomeInterno, _ => _ObterOidCategoriaMemoize((nomeInterno, dbContext)));

        /// <summary>
        /// Casting to int? makes an absent row null, so it maps to INDETERMINADO instead of 0.
        /// </summary>
        private static readonly Func<(string nomeInterno, DB.EnterpriseDBContext dbContext), int> _ObterOidCategoriaMemoize
            = input =>
                input.dbContext.Categorias
                    .Where(c => c.NomeInterno == input.nomeInterno)
                    .Select(c => (int?)c.Oid)
                    .FirstOrDefault() ?? Oid.INDETERMINADO;
    }
}
