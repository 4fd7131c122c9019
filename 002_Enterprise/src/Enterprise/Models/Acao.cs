/*
 * Plain data class: integer Codigo, two text fields, and an optional Funcionalidade with its
 * nullable key.
 */
namespace Enterprise.Models
{
    public class Acao
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public int? CodigoFuncionalidade { get; set; }
        public Funcionalidade Funcionalidade { get; set; }
    }
}
