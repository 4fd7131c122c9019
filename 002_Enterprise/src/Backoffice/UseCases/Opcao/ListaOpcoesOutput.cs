using System.Collections.Generic;

namespace Enterprise.UseCases.Opcao
{
    /// <summary>
    /// Opções (telas/rotinas) que já gravaram log de operação (coluna Opcao de logOperCad).
    /// </summary>
    public class ListaOpcoesOutput
    {
        public List<string> Opcoes { get; set; } = new List<string>();
    }
}
