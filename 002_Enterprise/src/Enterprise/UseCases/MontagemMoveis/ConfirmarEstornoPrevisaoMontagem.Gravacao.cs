using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using System;
using System.Linq;

namespace Enterprise.UseCases.MontagemMoveis;

public partial class ConfirmarEstornoPrevisaoMontagem
{
    /// <summary>
    /// Estorna a previsão de montagem da nota fiscal (última situação "5" - Montagem prevista):
    /// grava o histórico "4" (Já entregue / sem previsão de montagem) com os dados de entrega informados
    /// e volta a situação da expedição para "4".
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        var dataOperacao = obterDataHoraBD.Executar(dbContext);
        var nomeUsuario = _ObterNomeUsuario((input.UsuarioOid, dbContext)) ?? string.Empty;
        var notaFiscal = _ObterDadosNotaFiscal((input.NumeroOrdem, dbContext));
        var ultimoHistorico = _ObterDadosUltimoHistorico((input.NumeroOrdem, dbContext));

        var historico = new HistoricoAtendimentoExpedicao()
        {
            NumeroOrdem = notaFiscal.NumeroOrdem,
            NumeroNota = notaFiscal.NumeroNota,
            Serie = notaFiscal.Serie,
            CodigoFilial = notaFiscal.CodigoFilial,
            DataHistorico = dataOperacao,
            Usuario = nomeUsuario[..Math.Min(8, nomeUsuario.Length)].TrimEnd(),
            DataPrevisaoEntrega = input.DataEntrega,
            CodigoTransportadora = ultimoHistorico.CodigoTransportadora,
            TextoLivre = input.Historico,
            ResponsavelEntrega = input.ResponsavelEntrega,
            TipoHistorico = "4",
        };

        dbContext.HistoricosAtendimentosExpedicao.Add(historico);

        var expedicao = dbContext.Expedicoes.First(p => p.NumeroOrdemNota == notaFiscal.NumeroOrdem);
        expedicao.TipoHistorico = historico.TipoHistorico;

        dbContext.SaveChanges();

        return new Output
        {
            EstornoConfirmado = true
        };
    }
}
