/*
 * Holds the per-item values of an incoming invoice line and runs an uncached query for the TPO
 * integration values used in asset registration. The query reads the single integration for
 * per-unit registration. On success it returns the values keyed by their CodigosTpoIntegracao
 * code, with whitespace trimmed. On failure it passes on the status and error and returns no
 * dictionary.
 */
using Enterprise.DB;
using Enterprise.UseCases.TPO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq;
using System.Reflection.Metadata;
using System.Text.Json;

namespace Enterprise.UseCases.AtivoFixo
{
    public partial class CadastrarPatrimonioPendente : ICadastrarPatrimonioPendente
    {
        private partial record ItemNotaFiscalEntrada
        {
            public decimal Quantidade { get; set; }
            /// <summary>
            /// Nullable, unlike every other field here, so a missing conversion factor is kept as
            /// null rather than zero.
            /// </summary>
            public decimal? FatorConversao { get; set; }
            public decimal PrecoTotal { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal ValorDespesasInclusas { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSubstituicaoTributaria { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal BaseIcms { get; set; }
            public decimal AliquotaIcms { get; set; }
            /// <summary>
            /// QuantidadePatrimonio and QuantidadeRestante sit beside the invoice quantity, so an
            /// item's asset count and remaining count are kept apart from what was invoiced.
            /// </summary>
            public decimal QuantidadePatrimonio { get; set; }
            public decimal QuantidadeRestante { get; set; }
        }

        // Consulta sem cache; _ObterIntegracoesTpo (em CadastrarPatrimonioPendente.cs) é a versão memoizada desta.
        private static ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>> _ConsultarIntegracoesTpo((int TpOOid, EnterpriseDBContext dBContext) p)
        {
            // The single tuple parameter is unpacked into the TPO id and the context used for the
            // lookup.
            var (tpOOid, dbContext) = p;
            ObterValorIntegracoesTpO obterValorIntegracoesTpO = new();

            // Only one integration OID is requested, so a successful result holds at most the
            // per-unit registration entry, plus whatever else the service might return.
            var resultado = obterValorIntegracoesTpO.Executar(new()
            {
                TpOOid = tpOOid,
                TpOIntegracaoOid = new[]
                {
                     // Integrações do recibo de patrimônio: não existem em CodigosTpoIntegracao (OIDs desconhecidos)
                     // e ninguém as lê aqui; só ATIVO_FIXO_CADASTRO_PATRIMONIO_POR_UNIDADE é usada.
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_CONCLUIDA,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_FORMA_ENTREGA,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_PROCESSO_CADASTRO,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_OPERACAO,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_FILTRAR_GRUPO_USUARIO_LOGADO,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_ASSINATURA_NAVE,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_CADASTROS_COMPLEMENTARES,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_CADASTRO_PATRIMONIO,
                     // (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_RELATORIO_BEM_DEFINIDO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_CADASTRO_PATRIMONIO_POR_UNIDADE
                }
            }, dbContext, true);

            // The integer OID is cast back to the enum to form each key. ToDictionary throws if
            // the result repeats an OID. A non-success status leaves Resultado null, so callers
            // must check Status first.
            return new()
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Resultado = resultado.Status == StatusOperacao.SUCESSO ? resultado.Resultado.ToDictionary(p => (CodigosTpoIntegracao)p.TpOIntegracaoOid, p => p.Valor.Trim()) : null,
            };
        }
    }
}
