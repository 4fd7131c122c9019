using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Financeiro.Pagar;
using Enterprise.UseCases.Seguranca;
using System;
using System.Collections.Generic;

namespace Enterprise.Datasets.ContaPagar
{
    /// <summary>
    /// Filtros do relatório de saldos de fornecedores: os mesmos da consulta de saldos (ConsultarSaldosDeFornecedores).
    /// </summary>
    public record FiltrosSaldosDeFornecedores : ConsultarSaldosDeFornecedoresInput
    {
    }

    /// <summary>
    /// Linha do relatório analítico de saldos de fornecedores: um documento em aberto na data de referência (os campos da consulta de saldos).
    /// </summary>
    public record ObjetoFinalSaldosDeFornecedoresAnalitico : ConsultarSaldosDeFornecedoresOutput
    {
    }

    /// <summary>
    /// Base dos relatórios de saldos de fornecedores: carrega os saldos pela consulta ConsultarSaldosDeFornecedores,
    /// com as filiais autorizadas ao usuário que emite o relatório.
    /// </summary>
    public abstract class SaldosDeFornecedoresDataSetBase : Dataset<SaldosDeFornecedoresDataSetBase>
    {
        [Parametro]
        public string ParametroDataReferencia { get; set; }

        [Parametro]
        public string ParametroPeriodo { get; set; }

        [Parametro]
        public string ParametroVencimento { get; set; }

        protected SaldosDeFornecedoresDataSetBase(EnterpriseDBContext dbContext, FiltrosSaldosDeFornecedores filtros, ParametrosImutaveis parametrosImutaveis)
            : base(dbContext, filtros, parametrosImutaveis)
        {
            CodigoMenuAcesso = "30";
            SerializarFormato = FormatoSerializacao.Json;
        }

        protected FiltrosSaldosDeFornecedores FiltrosSaldos => (FiltrosSaldosDeFornecedores)Filtros;

        protected override bool _ExecutarValidacoes(out ErroSistema erroSistema)
        {
            erroSistema = null;
            if (Filtros is not FiltrosSaldosDeFornecedores)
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
            ParametroPeriodo = _MontarParametroPeriodo(FiltrosSaldos.DataInicial, FiltrosSaldos.DataFinal);
            ParametroVencimento = _MontarParametroPeriodo(FiltrosSaldos.VencimentoInicial, FiltrosSaldos.VencimentoFinal);
        }

        /// <summary>
        /// Saldos em aberto dos documentos dos fornecedores conforme os filtros.
        /// </summary>
        protected List<ConsultarSaldosDeFornecedoresOutput> _CarregarSaldos()
        {
            var autorizacao = new AutorizacaoUsuarioServices(ParamOidUsuario, ParamOidFilial, ParamOidEmpresa, dbContext);
            return new ConsultarSaldosDeFornecedores(autorizacao).Executar(FiltrosSaldos, dbContext).RBang();
        }
    }
}
