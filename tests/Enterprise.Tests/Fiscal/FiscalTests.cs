/*
 * Checks the CBS/IBS rate arithmetic directly, and for the tax, NF-e event, ICMS book and
 * awaiting-confirmation sales use cases it checks the validation that fails before their database
 * queries run. Each database test resets SQLite and then opens and disposes a context of its own.
 */
using Enterprise.UseCases.EventoNFe;
using Enterprise.UseCases.Fiscal;
using Enterprise.UseCases.TaxaseImpostos;
using Enterprise.UseCases.Tributacao;
using Enterprise.Utils;

namespace Enterprise.Tests.Fiscal;

/// <summary>
/// Tributos (CBS/IBS), eventos NF-e e vendas aguardando confirmação: casos de uso da parte 9 como o programa os chama.
/// As consultas desses casos de uso são T-SQL (ExecutarSQL); sobre o SQLite testa-se o que roda antes delas.
/// </summary>
[Collection("ambiente")]
public class FiscalTests
{
    // Regra de cálculo em que se apoiam GerarDadosTributosNotaFiscalEntrada/Saida/Servico
    [Theory]
    [InlineData(0.1, 60, 0, 1000, 0.04, 0.40)]   // IBS com 60% de redução de alíquota
    [InlineData(0.9, 0, 50, 200, 0.45, 0.90)]    // redutor de 50% (compras governamentais)
    public void CalculadoraCBSIBS_AliquotaEfetivaEValor(double aliquota, double reducao, double redutor, double baseCalculo, double efetivaEsperada, double valorEsperado)
    {
        // The first row fits rate × (1 − reduction/100) with no reducer: 0.1 × 0.4 = 0.04. The
        // second fits rate × (1 − reducer/100) with no reduction: 0.9 × 0.5 = 0.45. The tax is
        // base × effective rate / 100, so 1000 × 0.04 / 100 = 0.40 and 200 × 0.45 / 100 = 0.90.
        decimal efetiva = CalculadoraCBSIBS.CalcularAliquotaEfetiva((decimal)aliquota, (decimal)reducao, (decimal)redutor);
        decimal valor = CalculadoraCBSIBS.CalcularValorImposto((decimal)baseCalculo, efetiva);

        Assert.Equal((decimal)efetivaEsperada, efetiva);
        Assert.Equal((decimal)valorEsperado, valor);
    }

    [Fact]
    public void GerarDadosTributosNotaFiscalServico_SemDocumentoDeOrigem_VoltaErroComMensagem()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // An empty input leaves the origin document OID at its default, and that rule is the one
        // reported.
        var r = new GerarDadosTributosNotaFiscalServico().Executar(new GerarDadosTributosNotaFiscalServicoInput(), db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Informe o OID do Doc. de Origem do serviço.", r.Erro.Mensagem);
    }

    [Fact]
    public void SalvarDadosItemTributos_SemNumeroDeOrdem_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // Only TipoNota is set, so the missing order number is what the call reports.
        var r = new SalvarDadosItemTributos().Executar(new SalvarDadosItemTributosInput { TipoNota = TipoNota.SAIDA }, db, new Enterprise.DB.TransactionContext.TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Informe o Número de Ordem (NumOrd)", r.Erro.Mensagem);
    }

    [Fact]
    public void ObterIBS_Municipal_IdZero_ValidacaoRecusa()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        // Id 0 fails the rule before any lookup; the message must match exactly.
        var v = new ObterIBS_Municipal()._ExecutarValidacoes(new ObterIBS_MunicipalInput { Id = 0 }, db);

        Assert.False(v.DadosValidos);
        Assert.Equal("ID não pode ser nulo ou zero", v.Mensagem);
    }

    [Fact]
    public void ObterEventosNFe_SemNumeroDeOrdem_VoltaErro()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        var r = new ObterEventosNFe().Executar(new ObterEventosNFe.Input { NumeroOrdem = 0 }, db);

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.Contains("Número de ordem deve ser maior que zero.", r.Erro.Mensagem);
    }

    [Fact]
    public void NotasVendaAguardandoConfirmacao_SemFilial_ValidacaoRecusa()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        var v = new ObterNotasVendaAguardandoConfirmacao()._ExecutarValidacoes(new ParametrosListarNotasVendasAguardandoConfirmacaoInput { CodigoFilial = "" }, db);

        Assert.False(v.DadosValidos);
        Assert.Equal("Filial deve ser informada", v.Mensagem);
    }

    // Duas operações eventuais da mesma filial, mês, ano e tipo numa chamada: cada uma recebe o seu sequencial.
    [Fact]
    public void InserirOperacaoEventualICMSLivroFiscal_DuasDoMesmoMes_GravaSequenciais001E002()
    {
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();
        // The two inputs differ only in description, so they share filial, month, year, operation
        // type and tax type.
        OperacaoEventualICMSLivroFiscalInput Operacao(string descricao) => new() { Filial = "01", TipOper = "D", MesRef = "03", AnoRef = "2026", Descricao = descricao, Valor = 10m, Cod_Aj_Apur = "", TipoImposto = "ICMS" };

        // Both inputs go through one call and one TransactionContext. The sorted sequentials must
        // be 001 and 002, so numbering takes account of rows added earlier in the same call.
        var r = new InserirOperacaoEventualICMSLivroFiscal().Executar(new List<OperacaoEventualICMSLivroFiscalInput> { Operacao("A"), Operacao("B") }, db, new Enterprise.DB.TransactionContext.TransactionContext());

        Assert.True(r.Status == StatusOperacao.SUCESSO, r.Erro?.Mensagem);
        Assert.Equal(new[] { "001", "002" }, db.OperacoesEventuaisICMSLivroFiscal.Select(x => x.SequencialOperacao).OrderBy(x => x).ToArray());
    }
}
