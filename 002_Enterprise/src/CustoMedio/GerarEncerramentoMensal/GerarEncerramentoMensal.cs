using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio;

/// <summary>
/// Realiza o encerramento mensal do custo médio:
/// Grava registros de custos dos itens por depósito e filial com o último custo e
/// atualiza os acumuladores iniciais para o próximo mês.
/// </summary>
public class GerarEncerramentoMensal
{
    private readonly Log log = new("GerarEncerramentoMensal");

    /// <summary>
    /// Ponto de entrada da classe, realiza uma cascata de procedimentos de encerramento mensal.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="oidEmpresa">id da empresa</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    /// <returns>Falso se o mês ou o ano informado para encerramento for inválido</returns>
    public ResultadoOperacao<bool> Executar(
        EncerramentoMensalInput input,
        int oidEmpresa,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext
    )
    {
        try
        {
            log.Debug(
                $"Gerando Encerramento Mensal Geral. Mes Encerramento: [{input.MesEncerramento}] || Ano Encerramento: [{input.AnoEncerramento}]"
            );

            ResultadoValidacao<EncerramentoMensalInput> validacoesResult = _ExecutarValidacoes(
                input,
                dbContext
            );

            if (!validacoesResult.DadosValidos)
                return new ResultadoOperacao<bool>()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                { "%mensagem", validacoesResult.Mensagem }
                            }
                        )
                    }
                };

            transactionContext.BeginTransaction(dbContext);
            var resultado = _ContinuarAposValidacao(input, oidEmpresa, dbContext);
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    /// <summary>
    /// Efetua as validacoes pertinentes antes de continuar com o processamento do caso de uso.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    /// <returns>Resultado das validações do mês e do ano informados</returns>
    public ResultadoValidacao<EncerramentoMensalInput> _ExecutarValidacoes(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        return new PipelineValidacoes<EncerramentoMensalInput>(input)
            .Adicionar(
                _ =>
                    input.MesEncerramento is > 0 and <= 12,
                _ =>
                    $"MesEncerramento informado [{input.MesEncerramento}] inválido. São aceitos valores de 1 a 12."
            )
            .Adicionar(
                _ =>
                    input.AnoEncerramento > 1900
                    && input.AnoEncerramento <= Convert.ToInt32(DateTime.Now.Year),
                _ => $"AnoEncerramento informado [{input.AnoEncerramento}] inválido."
            )
            .Executar();
    }

    /// <summary>
    /// Continua com o processamento do caso de uso quando as validações passaram
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="oidEmpresa">id da empresa</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    /// <returns>Verdadeiro ao concluir o encerramento</returns>
    public ResultadoOperacao<bool> _ContinuarAposValidacao(
        EncerramentoMensalInput input,
        int oidEmpresa,
        EnterpriseDBContext dbContext
    )
    {
        log.Debug("_InserirRegistrosEncerramentoMensalDeposito");
        _InserirRegistrosEncerramentoMensalDeposito(input, dbContext);

        log.Debug("_AtualizarAcumuladoresIniciaisDeposito");
        _AtualizarAcumuladoresIniciaisDeposito(input, dbContext);

        log.Debug("_InserirRegistrosEncerramentoMensalEstoque");
        _InserirRegistrosEncerramentoMensalEstoque(input, dbContext);

        log.Debug("_AtualizarAcumuladoresIniciaisEstoque");
        _AtualizarAcumuladoresIniciaisEstoque(input, dbContext);

        log.Debug("_AtualizarParametrosEncerramentoCustoMedioMensal");
        _AtualizarParametrosEncerramentoCustoMedioMensal(input, dbContext);

        log.Debug("_InserirRegistrosEncerramentoDiarioEstoque");
        _ExcluirRegistrosCustoDiario(input, oidEmpresa, dbContext);

        log.Debug("_RegistrarLogOcorrenciaSistema");
        _RegistrarLogOcorrenciaSistema(input, dbContext);

        log.Debug("ncerramento Mensal Geral concluído com sucesso!");

        return new ResultadoOperacao<bool>()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = true
        };
    }

    /// <summary>
    /// Exclui os registros de encerramento mensal gerados pela rotina do custo médio online.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="oidEmpresa">id da empresa</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    private void _ExcluirRegistrosCustoDiario(EncerramentoMensalInput input, int oidEmpresa, EnterpriseDBContext dbContext)
    {
        ObterParametroOutput? parametro = new ObterParametros()
            .Executar(
                new ObterParametroInput
                {
                    NomeInterno = Parametros.NucleoComercial.Empresa.CUSTO_MEDIO_NUM_MESES_MANTER_CUSTO_DIARIO,
                    OidItem = oidEmpresa
                },
                dbContext,
                true
            )
            .RBang();

        if (!string.IsNullOrWhiteSpace(parametro?.Valor))
        {
            var meses = Convert.ToInt32(parametro.Valor);

            var dataMinima = new DateTime(input.AnoEncerramento, input.MesEncerramento, 1).AddMonths(-(meses - 1));

            ExecutarSQL.Executar(
                dbContext,
                $@"DELETE FROM ITFILCMEST_DIA
                                                WHERE DATA < CONVERT(DATETIME, '{dataMinima:yyyy/MM/dd HH:mm:ss.fff}', 121)"
            );

            ExecutarSQL.Executar(
                dbContext,
                $@"DELETE FROM ITDEPCMEST_DIA
                                                WHERE DATA < CONVERT(DATETIME, '{dataMinima:yyyy/MM/dd HH:mm:ss.fff}', 121)"
            );


            ExecutarSQL.Executar(
                dbContext,
                $@"DELETE FROM ENCERRAMENTO_CMEDIODIARIO
                                                WHERE dataEnc < CONVERT(DATETIME, '{dataMinima:yyyy/MM/dd HH:mm:ss.fff}', 121)"
            );
        }
    }

    /// <summary>
    /// Inseri os registros do último custo médio processado na tabela de encerramentos mensal.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    private void _InserirRegistrosEncerramentoMensalDeposito(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        // Exclui antes de inserir para evitar problemas de duplicidade
        ExecutarSQL.Executar(
            dbContext,
            $@"DELETE FROM ITDEPCMEST
                                            WHERE MES = '{input.MesEncerramento}'
                                            AND ANO = '{input.AnoEncerramento}'"
        );

        ExecutarSQL.Executar(
            dbContext,
            $@"INSERT into ITDEPCMEST (mes,ano, Filial, Deposito, codpro, saldocust)
                                               SELECT {input.MesEncerramento},{input.AnoEncerramento}, Filial, deposito, codpro, saldocust
                                               FROM ITEMDEPEST"
        );
    }

    /// <summary>
    /// Atualiza os saldos iniciais da tabela de itemdepest com os registros da tabela ItDepCMEst que são gerados na rotina do online.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    private void _AtualizarAcumuladoresIniciaisDeposito(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        var strSql =
            $@"
                UPDATE ItemDepEst
                SET SaldoInic = i.SaldoCust
                FROM ItemDepEst d
                    INNER JOIN ItDepCMEst i ON d.Filial = i.Filial AND d.Deposito = i.Deposito AND d.CodPro = i.CodPro
                WHERE i.Mes = {input.MesEncerramento}
                    AND i.Ano = {input.AnoEncerramento}";

        ExecutarSQL.Executar(dbContext, strSql);
    }

    /// <summary>
    /// Inseri os registros do último custo médio processado na tabela de encerramentos mensal, por filial.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    private void _InserirRegistrosEncerramentoMensalEstoque(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        // Exclui antes de inserir para evitar problemas de duplicidade
        ExecutarSQL.Executar(
            dbContext,
            $@"DELETE FROM ITFILCMEST
                                            WHERE MES = '{input.MesEncerramento}'
                                            AND ANO = '{input.AnoEncerramento}'"
        );

        // Exclui o total das filiais que controlam estoque de terceiro.
        ExecutarSQL.Executar(
            dbContext,
            $@"INSERT into ITFILCMEST (mes,ano,filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO)
                                               SELECT {input.MesEncerramento},{input.AnoEncerramento},filial,codpro,custmedio,icmmedio,CMED2MOE,SALDOCUST,CREDICMSMEDIO,STMEDIA,PISMEDIO,COFINSMEDIO,BASESTMEDIA,ICMSOPMEDIO
                                               FROM ITEMFILEST
                                               WHERE filial NOT in (SELECT F.FILIAL
                                                                    FROM aditivo ad
                                                                    JOIN FILIALCAD F on F.OID = ad.ritem
                                                                    WHERE  ad.rdefinicao in(  39151,38838 ) AND rtrim(upper(ad.svalor))='S')"
        );
    }

    /// <summary>
    /// Atualiza os saldos iniciais da tabela de ItemFilEst com os registros da tabela ItFilCMEst que são gerados na rotina do online.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    private void _AtualizarAcumuladoresIniciaisEstoque(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        var strSql =
            $@"
                UPDATE ItemFilEst
                SET CustoInic = i.CustMedio, SaldoInic = i.SaldoCust, IcmInic = i.IcmMedio, StMediaInic = i.StMedia, CredIcmsInic = i.CredIcmsMedio, PisMedioInic = i.PisMedio, CofinsMedioInic = i.CofinsMedio
                FROM ItemFilEst e
                    INNER JOIN ItFilCMEst i ON e.Filial = i.Filial AND e.CodPro = i.CodPro
                WHERE i.Mes = {input.MesEncerramento}
                    AND i.Ano = {input.AnoEncerramento}
                    AND i.Filial NOT IN (SELECT f.Filial
                                         FROM Aditivo a
                                         INNER JOIN FilialCad f ON f.Oid = a.RItem
                                         WHERE a.RDefinicao IN (39151, 38838) AND a.SValor = 'S')";

        ExecutarSQL.Executar(dbContext, strSql);
    }

    /// <summary>
    /// Atualiza os parâmetros USU_ULT_MES e USU_ANO_EST para gerar o encerramento angecipado mensal/anual na próxima execução do programa de rotina de atividades
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    public void _AtualizarParametrosEncerramentoCustoMedioMensal(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        ExecutarSQL.Executar(
            dbContext,
            $@"UPDATE ADITIVO SET SVALOR = '{input.MesEncerramento}' WHERE RDEFINICAO = {Oid.DadoAdicional.CustoMedio.ULTIMO_MES_CUSTO_MEDIO}"
        );

        ExecutarSQL.Executar(
            dbContext,
            $@"UPDATE ADITIVO SET SVALOR = '{input.AnoEncerramento}' WHERE RDEFINICAO = {Oid.DadoAdicional.CustoMedio.ANO_PROCESSAMENTO_ESTOQUE}"
        );
    }

    /// <summary>
    /// Registra a ocorrência de sistema do encerramento mensal processado.
    /// </summary>
    /// <param name="input">mês e ano de encerramento do custo médio</param>
    /// <param name="dbContext">conexão do banco de dados</param>
    public ResultadoOperacao<bool> _RegistrarLogOcorrenciaSistema(
        EncerramentoMensalInput input,
        EnterpriseDBContext dbContext
    )
    {
        var ocorrenciaSistema = new OcorrenciaSistema
        {
            Sistema = "API Enterprise - Custo Médio - Encerramento Mensal.",
            Versao = "Teste",
            Texto =
                $"Processado encerramento mensal automático do custo médio geral. Mês/Ano encerramento: [{input.MesEncerramento}/{input.AnoEncerramento}].",
            DataHora = new ObterDataHoraBD().Executar(dbContext)
        };

        ExecutarSQL.Executar(
            dbContext,
            $@"INSERT into OcorrenciaSistema (Sistema,Versao,Texto,DataHora)
                                            VALUES('{ocorrenciaSistema.Sistema}', '{ocorrenciaSistema.Versao}', '{ocorrenciaSistema.Texto}', CONVERT(DATETIME, '{ocorrenciaSistema.DataHora:yyyy/MM/dd HH:mm:ss.fff}', 121))"
        );

        return new ResultadoOperacao<bool>()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = true
        };
    }
}

public record EncerramentoMensalInput
{
    public int MesEncerramento { get; set; }

    public int AnoEncerramento { get; set; }
}
