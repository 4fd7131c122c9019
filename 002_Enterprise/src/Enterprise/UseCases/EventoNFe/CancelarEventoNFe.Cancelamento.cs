using System;
using System.Linq;
using System.Text;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;

namespace Enterprise.UseCases.EventoNFe;

/// <summary>
/// Cancelamento de um evento de NF-e já autorizado (evento 110001 "Cancelamento de Evento", NT 2025.002) pelo
/// componente NF-e da TecnoSpeed: monta o TX2 com o protocolo do evento a cancelar, transmite com EnviarEventosTX2,
/// lê o retorno da SEFAZ (nfeResultMsg) e grava no evento os dados do cancelamento (cStat 135/136) ou devolve o
/// motivo da rejeição; em ambos os casos grava o histórico (operação Cancelamento).
/// </summary>
public partial class CancelarEventoNFe : ICancelarEventoNFe
{
    private const string _CODIGO_EVENTO_CANCELAMENTO = "110001";

    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext,
        ITransactionContext transactionContext, IComponenteNFe componenteNFe,
        IGravarHistoricoEventoNFe gravarHistoricoEventoNFe, IObterDataHoraBD obterDataHoraBD)
    {
        var evento = dbContext.EventosNotaFiscalEletronica.First(p => p.Id == input.EventoId);
        var dadosNotaFiscal = _ObterDadosNotaFiscal((input.EventoId, dbContext));
        var dataHoraEvento = obterDataHoraBD.Executar(dbContext);

        var tx2 = _MontarTx2Cancelamento(evento, dadosNotaFiscal, dataHoraEvento, componenteNFe);

        var retornoComponente = componenteNFe.EnviarEventosTX2(tx2);

        var retorno = EnviarEventoNFe._LerRetornoSefaz<NfeResultMsg>(retornoComponente);
        var infEvento = retorno?.retEnvEvento?.retEvento?.infEvento;

        var codigoStatus = infEvento?.cStat ?? retorno?.retEnvEvento?.cStat;
        var motivo = infEvento?.xMotivo ?? retorno?.retEnvEvento?.xMotivo ?? retornoComponente;

        var registrado = infEvento != null && EnviarEventoNFe._STATUS_EVENTO_REGISTRADO.Contains(infEvento.cStat?.Trim());

        if (registrado)
        {
            evento.DataHoraCancelamento = EnviarEventoNFe._ConverterDataHoraSefaz(infEvento.dhRegEvento) ?? dataHoraEvento;
            evento.NumeroProtocoloCancelamento = infEvento.nProt;
            evento.CodigoStatusCancelamento = infEvento.cStat;
            evento.AtualizadoEm = dataHoraEvento;
            dbContext.SaveChanges();
        }

        _GravarHistoricoEventoNFe(input.EventoId, input.UsuarioOid, codigoStatus,
            registrado ? null : codigoStatus,
            motivo,
            dbContext, transactionContext, gravarHistoricoEventoNFe, obterDataHoraBD);

        return new Output
        {
            Sucesso = registrado,
            MotivoRejeicaoSefaz = registrado
                ? null
                : (string.IsNullOrWhiteSpace(codigoStatus) ? motivo : $"{codigoStatus} - {motivo}")
        };
    }

    /// <summary>
    /// TX2 do evento de cancelamento: referencia o protocolo (nProtEvento) e o tipo (tpEventoAut) do evento autorizado.
    /// </summary>
    private static string _MontarTx2Cancelamento(EventoNotaFiscalEletronica evento, DadosNotaFiscal dadosNotaFiscal,
        DateTime dataHoraEvento, IComponenteNFe componenteNFe)
    {
        var codigoUF = componenteNFe.PropriedadesAdicionais.CodigoIBGE.ToString().PadLeft(7, '0').Substring(0, 2);
        var fusoHorario = string.IsNullOrWhiteSpace(componenteNFe.PropriedadesAdicionais.FusoHorarioUTC)
            ? "-03:00"
            : componenteNFe.PropriedadesAdicionais.FusoHorarioUTC.Trim();

        var tx2 = new StringBuilder();
        tx2.AppendLine("Formato=TX2");
        tx2.AppendLine("INCLUIREVENTO");
        tx2.AppendLine($"cOrgao={codigoUF}");
        tx2.AppendLine($"tpAmb={(int)componenteNFe.Ambiente}");
        tx2.AppendLine($"CNPJ={componenteNFe.CNPJ}");
        tx2.AppendLine($"chNFe={dadosNotaFiscal.ChaveDeAcessoNFe?.Trim()}");
        tx2.AppendLine($"dhEvento={dataHoraEvento:yyyy-MM-ddTHH:mm:ss}{fusoHorario}");
        tx2.AppendLine($"tpEvento={_CODIGO_EVENTO_CANCELAMENTO}");
        tx2.AppendLine("nSeqEvento=1");
        tx2.AppendLine("verEvento=1.00");
        tx2.AppendLine("descEvento=Cancelamento de Evento");
        tx2.AppendLine($"cOrgaoAutor={codigoUF}");
        tx2.AppendLine($"tpAutor={(int)(evento.TipoAutor ?? TipoAutorEvento.EmpresaEmitente)}");
        tx2.AppendLine($"tpEventoAut={_ObterCodigoEvento(evento.EventoOid)}");
        tx2.AppendLine($"nProtEvento={evento.NumeroProtocoloRetorno?.Trim()}");
        tx2.AppendLine("SALVAREVENTO");

        return tx2.ToString();
    }
}
