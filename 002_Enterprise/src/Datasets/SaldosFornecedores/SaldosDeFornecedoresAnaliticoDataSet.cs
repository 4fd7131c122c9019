/*
 * Takes the records returned by the base class's _CarregarSaldos, copies each one field by field
 * into an ObjetoFinalSaldosDeFornecedoresAnalitico row, and publishes that list as Dados before
 * returning itself wrapped in a success result.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Financeiro.Pagar;
using System.Collections.Generic;

namespace Enterprise.Datasets.ContaPagar
{
    [Relatorio("R004F")]
	public class SaldosDeFornecedoresAnaliticoDataSet : SaldosDeFornecedoresDataSetBase
	{
        public SaldosDeFornecedoresAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosSaldosDeFornecedores filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
        }
        public override ResultadoOperacao<SaldosDeFornecedoresDataSetBase> _Carregar()
		{
            List<ConsultarSaldosDeFornecedoresOutput> saldos = _CarregarSaldos();
            var organizado = new List<ObjetoFinalSaldosDeFornecedoresAnalitico>();

            // One row is added per input in the same order, so an empty input leaves Dados as an
            // empty list rather than null.
            foreach (var s in saldos)
            {
                organizado.Add(new ObjetoFinalSaldosDeFornecedoresAnalitico()
                {
                    DocumentoOid = s.DocumentoOid,
                    Documento = s.Documento,
                    Fornecedor = s.Fornecedor,
                    Filial = s.Filial,
                    FilialCodigo = s.FilialCodigo,
                    DataDocumento = s.DataDocumento,
                    Vencimento = s.Vencimento,
                    Situacao = s.Situacao,
                    DataSituacao = s.DataSituacao,
                    Valor = s.Valor,
                    TpO = s.TpO,
                    FornecedorOid = s.FornecedorOid
                });
            }

            // Dados is replaced only after the whole mapping finishes, so an exception while
            // copying leaves its previous value in place.
            Dados = organizado;
            return ResultadoOperacao<SaldosDeFornecedoresDataSetBase>.Sucesso(this);
        }
	}
}
