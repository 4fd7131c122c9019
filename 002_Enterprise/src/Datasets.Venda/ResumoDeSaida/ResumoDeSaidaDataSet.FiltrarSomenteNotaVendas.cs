/*
 * When ExcluirNotaDeServico is "S", keeps only entries whose NumOrd appears in VENDASSCAD,
 * checking each distinct NumOrd with its own query. Any other value returns the list unchanged.
 */
using Enterprise.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet
{
    private List<ObjetoNfSai> FiltrarSomenteNotaVendas(List<ObjetoNfSai> notaFiscalSaida, EnterpriseDBContext dbContext)
    {

        if (ExcluirNotaDeServico.Valor == "S")
        {
            var numerosOrd = notaFiscalSaida.Select(x => x.NumOrd).Distinct().ToList();

            var numOrdsComVenda = new HashSet<int>();

            foreach (var item in numerosOrd)
            {
                var dados = ExecutarSQL.Dict($"SELECT NUMORD FROM VENDASSCAD WHERE NUMORD = {item}", dbContext);

                if (dados.Any())
                {
                    numOrdsComVenda.Add(item);
                }
            }

            // Entries that share a NumOrd are kept or dropped together.
            notaFiscalSaida = notaFiscalSaida.Where(x => numOrdsComVenda.Contains(x.NumOrd)).ToList();
        }
        return notaFiscalSaida;
    }
}
