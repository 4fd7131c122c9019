using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.ColetaPrecos;

namespace Enterprise.Tests.Produtos;

/// <summary>
/// Retorno da coleta de preços do SIGEPRO (RetornoColetaPrecoSigepro): as consultas das coletas e das situações
/// dos fornecedores são T-SQL ((nolock), getdate(), SqlConnection) e só rodam no SQL Server. Aqui o teste entrega
/// as linhas que essas consultas devolveriam e confere as regras do laço.
/// </summary>
[Collection("ambiente")]
public class ColetaPrecosTests
{
    // Coleta com fornecedor cancelado é pulada sem registro; coleta cujo fornecedor não está "aguardando retorno"
    // (22653) não é processada e entra no log; sem nenhuma processada o job volta erro com esse log.
    [Fact]
    public void RetornoColetaPrecoSigepro_PulaCanceladaERelataFornecedorForaDeAguardandoRetorno()
    {
        using var db = ContextoProdutos.Novo();
        // The job's queries are delegates, replaced here by lambdas. 801 reports as cancelled, and
        // 802 reports situation 22589 instead of 22653.
        var job = new RetornoColetaPrecoSigepro
        {
            _ObterColetasParaProcessar = _ => new List<HistoricoRecado>
            {
                new() { Oid = 801, ItemOid = 9001, FornecedorOid = 501 },
                new() { Oid = 802, ItemOid = 9002, FornecedorOid = 502 },
            },
            _ValidarSituacaoCancelado = (coleta, _) => coleta.ItemOid == 9001,
            _ValidarRegistrosEstaoSituacaoAguardandoRetornoFornecedor = (coleta, _) => coleta.ItemOid == 9002 ? 22589 : 0,
        };

        var r = job.Executar(db, new TransactionContext());

        Assert.Equal(StatusOperacao.ERRO, r.Status);
        Assert.False(r.Resultado);
        // One entry per unprocessed collection, each ending in "; ". The cancelled 801 adds
        // nothing.
        Assert.Equal("Não Processado coleta (9002) com fornecedor (502). Situação na tabela FornecedorColeta != (22653) Aguardando Retorno Fornecedor. Situação Encontrada[22589]; ",
            r.Erro.Mensagem);
    }
}
