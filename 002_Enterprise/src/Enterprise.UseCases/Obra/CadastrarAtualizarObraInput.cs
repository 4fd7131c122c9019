/*
 * Composes DadosGeraisObraInput, DadosClienteObraInput and lists of FaseObraObra,
 * LojaCompraFasesObra and MotivoPerdaVendaObra into one record whose properties are all settable
 * and unchecked.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra;

public record CadastrarAtualizarObraInput
{
    public DadosGeraisObraInput DadosGerais { get; set; }
    public DadosClienteObraInput DadosClienteObra { get; set; }
    public int? IdTipoImovel { get; set; }
    /// <summary>
    /// Generated record equality compares these IList members by reference, not by their contents.
    /// </summary>
    public IList<FaseObraObra> FasesObra { get; set; }
    public IList<int> ProfissionaisTecnicos { get; set; }
    public IList<LojaCompraFasesObra> LojasComprasObra { get; set; }
    public IList<int> ListaStatusObra { get; set; }
    public IList<MotivoPerdaVendaObra> MotivosPerdaVenda { get; set; }
    public decimal? PrevisaoCusto { get; set; }
    public string Observacao { get; set; }
}
