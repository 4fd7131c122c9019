/*
 * Produces the client-balance analytic report tagged R004D. It takes the
 * ConsultarSaldosDeClientesOutput list from the base class's _CarregarSaldos and copies each item,
 * in order, into an ObjetoFinalSaldosDeClientesAnalitico. The result is stored as Dados.
 */
using Enterprise.UseCases.Financeiro.Receber;

using Enterprise.DB;
using System.Collections.Generic;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaReceber
{
    [Relatorio("R004D")]
    public class SaldosDeClientesAnaliticoDataSet : SaldosDeClientesDataSetBase
    {
     public SaldosDeClientesAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosSaldosDeClientes filtros, ParametrosImutaveis parametrosImutaveis)
     :base(dbContext,filtros,parametrosImutaveis)
     {}
     public override ResultadoOperacao<SaldosDeClientesDataSetBase> _Carregar()
     {
       List<ConsultarSaldosDeClientesOutput> saldos = this._CarregarSaldos();
       
       List<ObjetoFinalSaldosDeClientesAnalitico> listDados = new List<ObjetoFinalSaldosDeClientesAnalitico>();

       // When no balances come back, Dados becomes an empty list rather than null.
       foreach (ConsultarSaldosDeClientesOutput x in saldos)
       {
         // This copies twelve fields one to one, with no conversion, so a new column must be added
         // here as well as to the output row.
         listDados.Add(new ObjetoFinalSaldosDeClientesAnalitico(){  DocumentoOid = x.DocumentoOid,  Documento = x.Documento,  Cliente = x.Cliente,  Filial = x.Filial,FilialCodigo = x.FilialCodigo,  Emissao = x.Emissao,  Vencimento = x.Vencimento,  Situacao = x.Situacao,  DataSituacao = x.DataSituacao,  Valor = x.Valor,  TpO = x.TpO,  ClienteOid = x.ClienteOid });
       }
       this.Dados = listDados;
       
       return ResultadoOperacao<SaldosDeClientesDataSetBase>.Sucesso(this);
     }
    }
}
