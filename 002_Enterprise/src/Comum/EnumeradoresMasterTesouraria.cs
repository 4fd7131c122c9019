namespace Enterprise
{
    // Códigos da base "master" usados pela baixa da tesouraria (BaseBaixa e derivados).
    // Os valores vêm de onde o próprio código os usa por número; onde a base não traz o número, está dito.

    /// <summary>Usuários reservados da base master.</summary>
    public enum UsuarioMestreEn : int
    {
        /// <summary>OID sentinela (7 = "nenhum"), o mesmo que os outros casos de uso recusam (OidUsuario != 7).</summary>
        Maximo = 7
    }

    /// <summary>Situação de um pagamento (tabela PAGAMENTO).</summary>
    public enum SituacaoPagamentoEn : int
    {
        /// <summary>Pagamento efetivado: a mesma situação (2396) que GravarAcaoFinanceira grava nos pagamentos.</summary>
        Confirmado = Oids.Oid.Categoria.SituacaoContasReceberPagar.EFETIVADO
    }

    /// <summary>Campo Transferencia do fato financeiro.</summary>
    public enum ETransferencia : int
    {
        /// <summary>Não gera transferência (GravarDocumentoRecebido grava 0).</summary>
        NaoGera = 0
    }

    /// <summary>Situações de previsão de um documento que já é "real" (não mais previsto/consolidado).</summary>
    public enum SituacaoPrevisaoEn : int
    {
        /// <summary>Confirmado (SituacaoPrevisao.Confirmado).</summary>
        Real = 3,
        /// <summary>Liberado (SituacaoPrevisao.Liberado): documento real vencido.</summary>
        Inadimplente = 4
    }

    /// <summary>Tipos (categorias) de contas a pagar de impostos retidos na origem de um documento.</summary>
    public static class TipoDocumentoFatoFinanceiroMaster
    {
        /// <summary>Imposto de renda retido (Oid.Categoria.TipoDocumento.Compromisso.IMPOSTO_RENDA).</summary>
        public const int IRF = Oids.Oid.Categoria.TipoDocumento.Compromisso.IMPOSTO_RENDA;
        /// <summary>ISS retido (Oid.Categoria.TipoDocumento.Compromisso.ISS_RETIDO).</summary>
        public const int ISS = Oids.Oid.Categoria.TipoDocumento.Compromisso.ISS_RETIDO;
        // IOF, IOA, IPMF e SDF: o OID destas categorias não aparece em nenhum lugar deste repositório;
        // 0 não corresponde a nenhuma categoria, então esses tipos não entram na verificação.
        public const int IOF = 0;
        /// <summary>
        /// IOA, IPMF and SDF share IOF's value of 0, so these four constants cannot be told apart
        /// by value. A switch that lists two of them as cases does not compile, and adding two of
        /// them as keys to a dictionary with Add throws on the duplicate key.
        /// </summary>
        public const int IOA = 0;
        public const int IPMF = 0;
        public const int SDF = 0;
    }
}
