using DradeLia.Wpf.Servicos;

namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// Uma linha da grade de etiquetas: o item da fila mais o estado do
/// que está acontecendo com ela. A View só lê. Quem grava é o nosso
/// código.
/// </summary>
public sealed class LinhaDaGrade : ViewModelBase
{
    /// <summary>
    /// These texts show only while Situacao is empty.
    /// </summary>
    public const string TextoNaFila = "Na fila";
    public const string TextoPausado = "Pausado";

    private bool _pausada;
    private string _situacao = "";

    public LinhaDaGrade(ItemDaFila item)
    {
        Item = item;
    }

    /// <summary>A linha guarda o item inteiro, não só o NumOrd.</summary>
    public ItemDaFila Item { get; }

    /// <summary>
    /// Plain pass-throughs with no notification, because Item never changes after construction.
    /// </summary>
    public string Filial { get { return Item.Filial; } }
    public long NumOrd { get { return Item.NumOrd; } }
    public string NotaFiscal { get { return Item.NumNota; } }
    public string Serie { get { return Item.Serie; } }
    public string Formato { get { return Item.DescricaoFormato; } }

    public string Situacao
    {
        get => _situacao;
        set
        {
            if (Definir(ref _situacao, value))
            {
                // SituacaoExibida and Estado both depend on Situacao and Pausada, so a change in
                // either must announce both.
                NotificarExibicao();
            }
        }
    }

    public bool Pausada
    {
        get => _pausada;
        set
        {
            if (Definir(ref _pausada, value))
            {
                NotificarExibicao();
            }
        }
    }

    /// <summary>
    /// A coluna "Situação": o que o ciclo disse da etiqueta, ou
    /// "Na fila"/"Pausado" enquanto ele não disse nada.
    /// </summary>
    public string SituacaoExibida => Situacao.Length > 0 ? Situacao : Pausada ? TextoPausado : TextoNaFila;

    /// <summary>
    /// O estado da etiqueta, conforme a situação e a pausa.
    /// </summary>
    public EstadoDaEtiqueta Estado
    {
        get
        {
            // Matches the exact texts the cycle reports, and a set situation wins over the pause.
            // Any other text gives Normal, or Pausada when paused.
            return Situacao switch
            {
                "Imprimindo..." => EstadoDaEtiqueta.Imprimindo,
                "Concluído" => EstadoDaEtiqueta.Concluido,
                "Falha na impressão do Danfe" => EstadoDaEtiqueta.Falha,
                _ when Pausada => EstadoDaEtiqueta.Pausada,
                _ => EstadoDaEtiqueta.Normal,
            };
        }
    }

    // Avisar o Estado junto, senão a cor de Imprimindo... pegaria
    // carona atrasada.
    private void NotificarExibicao()
    {
        Notificar(nameof(SituacaoExibida));
        Notificar(nameof(Estado));
    }
}
