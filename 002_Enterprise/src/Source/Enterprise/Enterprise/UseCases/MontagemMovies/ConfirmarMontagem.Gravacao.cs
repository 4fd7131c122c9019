using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.MontagemMoveis;

public partial class ConfirmarMontagem
{
    /// <summary>
    /// Confirma a montagem prevista da nota fiscal: grava o histórico "6" (Montagem confirmada)
    /// com a mesma montadora e número de ordem de montagem da previsão, atualiza a situação da expedição
    /// e, se a filial tiver o parâmetro DEL_EXPEDICCAD_ENTREGA_MONTAGEM = "M", encerra o processo de expedição
    /// (remove o registro da expedição).
    /// </summary>
    private static Output _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDataHoraBD obterDataHoraBD,
        Usuario.IObterDadosUsuario obterDadosUsuario)
    {
        var dataOperacao = obterDataHoraBD.Executar(dbContext);
        var dadosUsuario = obterDadosUsuario.Executar(input.UsuarioOid, dbContext).RBang()!;
        var nomeUsuario = (dadosUsuario.Nome ?? string.Empty).TrimEnd();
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
            DataPrevisaoEntrega = input.DataPrevisaoEntrega,
            CodigoTransportadora = ultimoHistorico.CodigoTransportadora,
            TextoLivre = input.Historico,
            ResponsavelEntrega = input.Responsavel,
            TipoHistorico = "6",
            NumeroOrdemMontagem = ultimoHistorico.NumeroOrdemMontagem.GetValueOrDefault(),
        };

        dbContext.HistoricosAtendimentosExpedicao.Add(historico);

        var expedicao = dbContext.Expedicoes.FirstOrDefault(p => p.NumeroOrdemNota == notaFiscal.NumeroOrdem);

        if (expedicao != null)
        {
            var filialOid = dbContext.Filiais
                .Where(p => p.CodigoFilial == notaFiscal.CodigoFilial)
                .Select(p => p.Oid)
                .FirstOrDefault();

            if (_ObterParametroEncerrarProcessoExpedicaoConfirmacaoMontagem(filialOid, dbContext))
            {
                dbContext.Expedicoes.Remove(expedicao);
            }
            else
            {
                expedicao.TipoHistorico = historico.TipoHistorico;
            }
        }

        dbContext.SaveChanges();

        return new Output
        {
            MontagemConfirmada = true
        };
    }
}
