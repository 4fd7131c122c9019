using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Financeiro.Receber;
using Enterprise.UseCases.Seguranca;
using System;
using System.Collections.Generic;

namespace Enterprise.Datasets.ContaReceber
{
    /// <summary>
    /// Filtros do relatório de saldos de clientes: os mesmos da consulta de saldos (ConsultarSaldosDeClientes).
    /// </summary>
    public record FiltrosSaldosDeClientes : ConsultarSaldosDeClientesInput
    {
    }

    /// <summary>
    /// Linha do relatório analítico de saldos de clientes: um documento em aberto na data de referência (os campos da consulta de saldos).
    /// </summary>
    public record ObjetoFinalSaldosDeClientesAnalitico : ConsultarSaldosDeClientesOutput
    {
    }

    /// <summary>
    /// Base dos relatórios de saldos de clientes: carrega os saldos pela consulta ConsultarSaldosDeClientes,
    /// com as filiais autorizadas ao usuário que emite o relatório.
    /// </summary>
    public abstract class SaldosDeClientesDataSetBase : Dataset<SaldosDeClientesDataSetBase>
    {
        [Parametro]
        public string ParametroDataReferencia { get; set; }

        [Parametro]
        public string ParametroEmissao { get; set; }

        [Parametro]
        public string ParametroVencimento { get; set; }

        protected SaldosDeClientesDataSetBase(EnterpriseDBContext dbContext, FiltrosSaldosDeClientes filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "29";
            SerializarFormato = FormatoSerializacao.Json;
        }

        protected FiltrosSaldosDeClientes FiltrosSaldos => (FiltrosSaldosDeClientes)Filtros;

        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            if (Filtros is not FiltrosSaldosDeClientes)
            {
                erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = "Filtros de entrada inválidos." };
                return false;
            }
            return true;
        }

        protected override void _InicializaFiltros()
        {
        }

        protected override void _InicializaParametros()
        {
            ParametroDataReferencia = (FiltrosSaldos.DataReferencia ?? DateTime.Today).ToString("dd/MM/yyyy");
            ParametroEmissao = _MontarParametroPeriodo(FiltrosSaldos.EmissaoInicial, FiltrosSaldos.EmissaoFinal);
            ParametroVencimento = _MontarParametroPeriodo(FiltrosSaldos.VencimentoInicial, FiltrosSaldos.VencimentoFinal);
        }

        /// <summary>
        /// Saldos em aberto dos documentos dos clientes conforme os filtros.
        /// </summary>
        protected List<ConsultarSaldosDeClientesOutput> _CarregarSaldos()
        {
            var autorizacao = new AutorizacaoUsuarioServices(ParamOidUsuario, ParamOidFilial, ParamOidEmpresa, dbContext);
            return new ConsultarSaldosDeClientes(autorizacao).Executar(FiltrosSaldos, dbContext).RBang();
        }
    }
}
