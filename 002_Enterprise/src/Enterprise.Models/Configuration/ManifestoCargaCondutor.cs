/*
 * Driver of a cargo manifest, linked by IdManifestoCarga, with name and CPF.
 */
namespace Enterprise.Models
{
    public class ManifestoCargaCondutor
    {
        public int IdManifestoCarga { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
    }
}
