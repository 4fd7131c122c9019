/*
 * Mutable record carrying one permission row for a list of objects: its oid, name, code, list
 * type, scope and type oids, and the flags Permite, SomenteLeitura and SoNaoExclui.
 */
namespace Enterprise.UseCases.Seguranca
{
    public record ObterPermissoesMenusOutput
    {
        public int OidListaDeObjetos { get; set; }
		public string Nome { get; set; }
        public string Codigo { get; set; }
        public string TipoLista { get; set; }
        public bool Permite { get; set; }
        public bool SomenteLeitura { get; set; }
        public bool SoNaoExclui { get; set; }
        public int OidEscopo { get; set; }
        public int OidTipoLista { get; set; }
    }
}
