namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Saída comum dos casos de uso de exclusão.
    /// </summary>
    public class GenericDeletarOutput
    {
        public bool Excluido { get; set; }
    }
}
