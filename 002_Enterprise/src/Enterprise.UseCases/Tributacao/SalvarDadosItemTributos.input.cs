/*
 * Defines the field set shared by requests and replies for saving item tax data, plus the input
 * that adds note-level options. CamposDadosItemTributos holds the key pair, the nullable tax
 * fields and two municipality codes. Both SalvarDadosItemTributosInput and
 * SalvarDadosItemTributosOutput derive from it, so the save reads requests and writes replies with
 * the same property names. In that save, a null field means "keep what is stored", while the plain
 * ints are always written.
 */
namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Abstract, so only the derived input and output records are created. As records they compare
    /// by value, so two instances whose fields, private backing fields included, are equal are
    /// Equals.
    /// </summary>
    public abstract record CamposDadosItemTributos
    {
        /// <summary>
        /// Both default to 0. A NumeroDeOrdem of 0 is rejected by the save's &gt; 0 rule, while
        /// ContadorItem 0 is an accepted item counter.
        /// </summary>
        private int contadorItem;
        private int numeroDeOrdem;
        /// <summary>
        /// Each nullable backing field starts as null, so a freshly created input changes none of
        /// the stored tax values.
        /// </summary>
        private int? cstIBSCBS;
        private int? classificacaoTributariaIbsCbs;
        /// <summary>
        /// The save accepts only null, "R" or "P" for this and tipoAliquotaCBS, compared
        /// case-sensitively.
        /// </summary>
        private string? tipoAliquotaIBS;
        private decimal? aliquotaIBSEstado;
        private decimal? aliquotaIBSMunicipio;
        private decimal? aliquotaIBSCalcularTotalComponenteDFe;
        private decimal? percentualDeDiferimentoIBSEstadual;
        private decimal? percentualDeDiferimentoIBSMunicipal;
        private decimal? valorDoIBSEstado;
        private decimal? valorDoIBSMunicipio;
        private decimal? valorPropDoICMSSTItem;
        private decimal? valorDoImpostoSeletivo;
        private decimal? aliquotaIBS;
        private decimal? percentualDeDiferimentoIBS;
        private decimal? valorDoIbs;
        private decimal? valorIBSDevolvido;
        private string? tipoAliquotaCBS;
        private decimal? aliquotaCBS;
        private decimal? valorDaCBS;
        private decimal? percentualDeDiferimentoCBS;
        private decimal? valorDoCbs;
        private decimal? valorCBSDevolvido;
        private decimal? valorBaseCalculoIbsCbs;
        private decimal? valorTotalDoItem;
        /// <summary>
        /// Not nullable, so unlike the fields above these cannot signal "not supplied": when unset
        /// they reach the stored row as 0.
        /// </summary>
        private int codigoMunicipioEstado;
        private int codigoMunicipioMunicipio;

        /// <summary>
        /// Each property here is a plain get/set over its backing field with no checks; every range
        /// rule lives in the use case's validation chain.
        /// </summary>
        public int NumeroDeOrdem
        {
            get => numeroDeOrdem;
            set => numeroDeOrdem = value;
        }

        public int ContadorItem
        {
           get => contadorItem;
            set => contadorItem = value;
        }

        public int? CstIBSCBS
        {
            get => cstIBSCBS;
            set => cstIBSCBS = value;
        }

        public int? ClassificacaoTributariaIbsCbs
        {
            get => classificacaoTributariaIbsCbs;
            set => classificacaoTributariaIbsCbs = value;
        }

        public string? TipoAliquotaIBS
        {
            get => tipoAliquotaIBS;
            set => tipoAliquotaIBS = value;
        }

        public decimal? AliquotaIBSEstado
        {
            get => aliquotaIBSEstado;
            set => aliquotaIBSEstado = value;
        }

        public decimal? AliquotaIBSMunicipio
        {
            get => aliquotaIBSMunicipio;
            set => aliquotaIBSMunicipio = value;
        }

        public decimal? AliquotaIBSCalcularTotalComponenteDFe
        {
            get => aliquotaIBSCalcularTotalComponenteDFe;
            set => aliquotaIBSCalcularTotalComponenteDFe = value;
        }

        public decimal? PercentualDeDiferimentoIBSEstadual
        {
            get => percentualDeDiferimentoIBSEstadual;
            set => percentualDeDiferimentoIBSEstadual = value;
        }

        public decimal? PercentualDeDiferimentoIBSMunicipal
        {
            get => percentualDeDiferimentoIBSMunicipal;
            set => percentualDeDiferimentoIBSMunicipal = value;
        }

        public decimal? ValorDoIBSEstado
        {
            get => valorDoIBSEstado;
            set => valorDoIBSEstado = value;
        }

        public decimal? ValorDoIBSMunicipio
        {
            get => valorDoIBSMunicipio;
            set => valorDoIBSMunicipio = value;
        }

        public decimal? ValorPropDoICMSSTItem
        {
            get => valorPropDoICMSSTItem;
            set => valorPropDoICMSSTItem = value;
        }

        public decimal? ValorDoImpostoSeletivo
        {
            get => valorDoImpostoSeletivo;
            set => valorDoImpostoSeletivo = value;
        }

        public decimal? AliquotaIBS
        {
            get => aliquotaIBS;
            set => aliquotaIBS = value;
        }

        public decimal? PercentualDeDiferimentoIBS
        {
            get => percentualDeDiferimentoIBS;
            set => percentualDeDiferimentoIBS = value;
        }

        public decimal? ValorDoIbs
        {
            get => valorDoIbs;
            set => valorDoIbs = value;
        }

        public decimal? ValorIBSDevolvido
        {
            get => valorIBSDevolvido;
            set => valorIBSDevolvido = value;
        }

        public string? TipoAliquotaCBS
        {
            get => tipoAliquotaCBS;
            set => tipoAliquotaCBS = value;
        }

        public decimal? AliquotaCBS
        {
            get => aliquotaCBS;
            set => aliquotaCBS = value;
        }

        public decimal? ValorDaCBS
        {
            get => valorDaCBS;
            set => valorDaCBS = value;
        }

        public decimal? PercentualDeDiferimentoCBS
        {
            get => percentualDeDiferimentoCBS;
            set => percentualDeDiferimentoCBS = value;
        }

        public decimal? ValorDoCbs
        {
            get => valorDoCbs;
            set => valorDoCbs = value;
        }

        public decimal? ValorCBSDevolvido
        {
            get => valorCBSDevolvido;
            set => valorCBSDevolvido = value;
        }

        public decimal? ValorBaseCalculoIbsCbs
        {
            get => valorBaseCalculoIbsCbs;
            set => valorBaseCalculoIbsCbs = value;
        }

        public decimal? ValorTotalDoItem
        {
            get => valorTotalDoItem;
            set => valorTotalDoItem = value;
        }

        public int CodigoMunicipioEstado
        {
            get => codigoMunicipioEstado;
            set => codigoMunicipioEstado = value;
        }

        public int CodigoMunicipioMunicipio
        {
            get => codigoMunicipioMunicipio;
            set => codigoMunicipioMunicipio = value;
        }
    }

    /// <summary>
    /// Adds TipoNota, which picks the table for the NUMORD existence check, and the
    /// AtualizarTotaisNotaTributos flag, which travels with the request.
    /// </summary>
    public record SalvarDadosItemTributosInput : CamposDadosItemTributos
    {
        /// <summary>
        /// Starts at the enum's default value; the save rejects it unless EnumsNET reports it both
        /// valid and defined.
        /// </summary>
        private TipoNota tipoNota;
        private bool atualizarTotaisNotaTributos;

        public TipoNota TipoNota
        {
            get => tipoNota;
            set => tipoNota = value;
        }

        public bool AtualizarTotaisNotaTributos
        {
            get => atualizarTotaisNotaTributos;
            set => atualizarTotaisNotaTributos = value;
        }
    }
}
