using System.Text;

namespace DradeLia.Wpf.Servicos;

/// <summary>
/// Serviços falsos do modo de teste (<c>--servicos-falsos</c>): a fila fica na memória, a base
/// está sempre pronta e o preparo devolve um PDF de uma página. Reservar, concluir e o histórico
/// se comportam como no banco: a linha reservada não é entregue de novo e a concluída sai da fila.
/// </summary>
public sealed class ServicosDoMonitorFalso : IServicosDoMonitor
{
    /// <summary>Impressora usada quando nem a nota nem a configuração trazem uma.</summary>
    public const string ImpressoraFalsa = "Impressora do modo de teste";

    private readonly object _trava = new();
    private readonly HashSet<long> _reservadas = new();
    private readonly List<PedidoDeHistoricoDeImpressao> _historico = new();
    private long _proximaSessao = 1;

    /// <summary>A fila; o modo de teste começa com três itens.</summary>
    public List<ItemDaFila> Fila { get; } = new();

    /// <summary>
    /// O modo de teste do programa: três itens da filial 01 na fila (NumOrd 1001 a 1003, notas
    /// 501 a 503), sem impressora de destino — vale a da configuração.
    /// </summary>
    public static ServicosDoMonitorFalso ComTresItensNaFila()
    {
        var falsos = new ServicosDoMonitorFalso();
        for (int c = 1; c <= 3; c++)
        {
            falsos.Fila.Add(new ItemDaFila("01", 1000 + c, "1", "", "M", (500 + c).ToString(), "1", "Retrato", "Monitor"));
        }
        return falsos;
    }

    /// <summary>O que o ciclo gravou no histórico.</summary>
    public IReadOnlyList<PedidoDeHistoricoDeImpressao> Historico
    {
        get { lock (_trava) return _historico.ToList(); }
    }

    public ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase() =>
        ResultadoServico<ProntidaoDaBase>.Ok(new ProntidaoDaBase(true, ""));

    public ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido)
    {
        lock (_trava) return ResultadoServico<SessaoAberta>.Ok(new SessaoAberta(_proximaSessao++));
    }

    public ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido) => ResultadoServico<bool>.Ok(true);

    /// <summary>As linhas pendentes das filiais pedidas, filtradas pelo último dígito do NumOrd.</summary>
    public ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta)
    {
        lock (_trava)
        {
            IReadOnlyList<ItemDaFila> itens = Fila
                .Where(i => !_reservadas.Contains(i.NumOrd))
                .Where(i => consulta.Filiais.Count == 0 || consulta.Filiais.Contains(i.Filial, StringComparer.OrdinalIgnoreCase))
                .Where(i => consulta.DigitosNumOrd.Count == 0 || consulta.DigitosNumOrd.Contains((int)(i.NumOrd % 10)))
                .OrderBy(i => i.NumOrd)
                .ToList();
            return ResultadoServico<IReadOnlyList<ItemDaFila>>.Ok(itens);
        }
    }

    /// <summary>Verdadeiro na primeira reserva da linha; falso quando outra já a reservou.</summary>
    public ResultadoServico<bool> ReservarLinha(long numOrd)
    {
        lock (_trava)
        {
            if (!Fila.Any(i => i.NumOrd == numOrd))
                return ResultadoServico<bool>.Ok(false);
            return ResultadoServico<bool>.Ok(_reservadas.Add(numOrd));
        }
    }

    public ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido)
    {
        ItemDaFila? item;
        lock (_trava) item = Fila.FirstOrDefault(i => i.NumOrd == pedido.NumOrd);
        if (item is null)
            return ResultadoServico<DanfePreparado>.Erro("E0000", $"NumOrd {pedido.NumOrd} não está na fila.");

        var impressora = new[] { pedido.ImpressoraDestino, pedido.ImpressoraPadrao }
            .FirstOrDefault(i => !string.IsNullOrWhiteSpace(i)) ?? ImpressoraFalsa;

        return ResultadoServico<DanfePreparado>.Ok(new DanfePreparado(
            "Retrato",
            Math.Max(1, pedido.NumeroDeVias),
            impressora.Trim(),
            PdfDeUmaPagina($"DANFE de teste - NumOrd {item.NumOrd} - nota {item.NumNota}/{item.Serie}"),
            item.NumNota));
    }

    /// <summary>A linha concluída sai da fila.</summary>
    public ResultadoServico<bool> ConcluirLinha(long numOrd)
    {
        lock (_trava)
        {
            var removidas = Fila.RemoveAll(i => i.NumOrd == numOrd);
            _reservadas.Remove(numOrd);
            return ResultadoServico<bool>.Ok(removidas > 0);
        }
    }

    public ResultadoServico<bool> RegistrarHistoricoDeImpressao(PedidoDeHistoricoDeImpressao pedido)
    {
        lock (_trava) _historico.Add(pedido);
        return ResultadoServico<bool>.Ok(true);
    }

    /// <summary>Um PDF A4 retrato de uma página com <paramref name="texto"/>.</summary>
    public static byte[] PdfDeUmaPagina(string texto)
    {
        var seguro = new string(texto.Where(c => c is >= ' ' and <= '~' && c is not '(' and not ')' and not '\\').ToArray());
        var conteudo = $"BT /F1 12 Tf 56 780 Td ({seguro}) Tj ET";
        var objetos = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {conteudo.Length} >>\nstream\n{conteudo}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        };

        var pdf = new StringBuilder("%PDF-1.4\n");
        var posicoes = new List<int>();
        for (var i = 0; i < objetos.Length; i++)
        {
            posicoes.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
        }

        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
        foreach (var posicao in posicoes)
            pdf.Append($"{posicao:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
