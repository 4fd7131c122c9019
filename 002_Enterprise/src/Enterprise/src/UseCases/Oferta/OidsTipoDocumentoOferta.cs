namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Classificações (CategoriaOid) das pessoas que podem ser tipo de documento numa forma de pagamento da oferta.
    /// Mesmos valores de Oid.Classificacao.
    /// </summary>
    public enum Classificacoes
    {
        /// <summary>Financeiras (Oid.Classificacao.FINANCEIRA).</summary>
        CARTEIRAS_DE_CREDITO = 17752,

        /// <summary>Administradoras de cartão (Oid.Classificacao.ADMINISTRADORA_CARTOES).</summary>
        BANDEIRAS_DE_CARTAO = 17763
    }

    /// <summary>
    /// Papéis de agrupamento usados nas formas de pagamento da oferta.
    /// </summary>
    public enum Grupos
    {
        /// <summary>Forma de pagamento (GrupoOid) x tipo de documento (ItemOid) (Oid.Categoria.Papel.FORMA_PAGAMENTO_POR_TIPO_DOCUMENTO).</summary>
        TIPOS_DE_PAGAMENTO = 28996
    }

    /// <summary>
    /// Pessoas especiais usadas como tipo de documento no plano da oferta.
    /// </summary>
    public enum Pessoas
    {
        /// <summary>
        /// Todos os tipos de documento de recebimento: é o tipo gravado por CadastrarFormasDePagamentoOferta
        /// (Oid.INDETERMINADO) e substituído quando os tipos de documento da forma de pagamento são informados.
        /// </summary>
        TIPOS_DE_DOCUMENTO_DE_RECEBIMENTO = 7
    }
}
