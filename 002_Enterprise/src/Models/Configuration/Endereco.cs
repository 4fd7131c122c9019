namespace Enterprise.Models
{
    /// <summary>
    /// Endereço de uma pessoa (tabela ENDERECO). O logradouro fica em Rua (coluna RUA).
    /// </summary>
    public class Endereco : Item
    {
        public string Rua { get; set; }
        public string Cep { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        public string Numero { get; set; }
        public string Referencia { get; set; }
        public int? CidadeOid { get; set; }
        public Cidade Cidade { get; set; }
        public int PessoaOid { get; set; }
        public Pessoa Pessoa { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = (int)ClassesMasterEn.Endereco;
        }
    }
}
