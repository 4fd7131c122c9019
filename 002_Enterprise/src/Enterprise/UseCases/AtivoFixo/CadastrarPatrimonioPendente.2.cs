using Aspose.Words;
using Enterprise.Core.Uteis;
using Enterprise.DB;
using Enterprise.DTO.AtivoFixo;
using Enterprise.DTO.Compras;
using Enterprise.DTO.Faturamento;
using Enterprise.UseCases.Alocacao;
using Enterprise.UseCases.Alocacao.INT;
using Enterprise.UseCases.AtivoFixo.ART;
using Enterprise.UseCases.AtivoFixo.Espelho;
using Enterprise.UseCases.AtivoFixo.Nimbi;
using Enterprise.UseCases.AtivoFixo.PSM;
using Enterprise.UseCases.AtivoFixo.TAF;
using Enterprise.UseCases.AtivoFixo.TSC;
using Enterprise.UseCases.Auditoria;
using Enterprise.UseCases.CentroCusto;
using Enterprise.UseCases.CentroCustoPatrimonioHist;
using Enterprise.UseCases.Compra;
using Enterprise.UseCases.Compra.FOR;
using Enterprise.UseCases.Compra.ORC;
using Enterprise.UseCases.Faturamento;
using Enterprise.UseCases.FreelockFiscal.NF;
using Enterprise.UseCases.GrupoPatrimonio;
using Enterprise.UseCases.Interface;
using Enterprise.UseCases.LI;
using Enterprise.UseCases.PatrimonioBoo;
using Enterprise.UseCases.PatrimonioDsint;
using Enterprise.UseCases.PatrimonioHist;
using Enterprise.UseCases.PatrimonioHist.AUX;
using Enterprise.UseCases.PatrimonioLocalFisico;
using Enterprise.UseCases.PatrimonioMovimento;
using Enterprise.UseCases.PatrimonioTipo;
using Enterprise.UseCases.PatrimonioVei;
using Enterprise.UseCases.PatrimonioVeiHist;
using Enterprise.UseCases.Pessoa.CPFCNPJ;
using Enterprise.UseCases.Pessoa.INT;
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
using static Enterprise.UseCases.AtivoFixo.ART.CadastrarPatrimonioPendenteArt;

namespace Enterprise.UseCases.AtivoFixo
{
    public partial class CadastrarPatrimonioPendente : ICadastrarPatrimonioPendente
    {
        private partial record ItemNotaFiscalEntrada
        {
            public decimal Quantidade { get; set; }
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
            public decimal QuantidadePatrimonio { get; set; }
            public decimal QuantidadeRestante { get; set; }
        }

        private static readonly Func<(int TpOOid, EnterpriseDBContext dBContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>> _ObterIntegracoesTpo = (p) =>
        {
            var (tpOOid, dbContext) = p;
            ObterValorIntegracoesTpO obterValorIntegracoesTpO = new();

            var resultado = obterValorIntegracoesTpO.Executar(new()
            {
                TpOOid = tpOOid,
                TpOIntegracaoOid = new[]
                {
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_CONCLUIDA,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_FORMA_ENTREGA,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_PROCESSO_CADASTRO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_OPERACAO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_FILTRAR_GRUPO_USUARIO_LOGADO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_ASSINATURA_NAVE,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_CADASTROS_COMPLEMENTARES,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_PATRIMONIO_EM_CADASTRO_PATRIMONIO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_PATRIMONIO_RECIBO_RELATORIO_BEM_DEFINIDO,
                     (int)CodigosTpoIntegracao.ATIVO_FIXO_CADASTRO_PATRIMONIO_POR_UNIDADE
                }
            }, dbContext, true);

            return new()
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Resultado = resultado.Status == EnumStatus.Sucesso ? resultado.Resultado.ToDictionary(p => (CodigosTpoIntegracao)p.TpOIntegracaoOid, p => p.Valor.Trim()) : null,
            };
        };
    }
}
