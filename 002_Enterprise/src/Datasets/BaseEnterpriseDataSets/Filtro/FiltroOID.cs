using System;
using Enterprise.DB;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro com campo para filtrar OID numérico
    /// </summary>
    public class FiltroOID : Filtro<int>
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="oid">Informar o oid</param>
        public FiltroOID(int oid) : base(CondicaoFiltro.IGUAL, oid)
        {
        }

        /// <summary>
        /// retona o nome, passando o OID no parâmetro, retorna o nome
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public string ObterNome(EnterpriseDBContext dbContext)
        {
            // An unfilled filter returns "" without querying the database.
            string nome = FiltroPreenchido() ? ExecutarSQL.ObterNome(Valor, dbContext) : "";

            return nome;
        }

        /// <summary>
        /// Obtem um texto referente a conta contabil (número contabil + nome)
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public string ObterDescricaoContaContabil(EnterpriseDBContext dbContext)
        {
            string retorno = "";

            if (FiltroPreenchido())
            {
                var dados = ExecutarSQL.ObterColunas("NOME, HIERARQUIAMASCARA, CODIGOREDUZIDO", "CONTACONTABIL_R", "OID", Valor, dbContext);

                // A null column becomes an empty part, so the result can be " - NOME" or "MASCARA
                // - ".
                retorno = dados.HIERARQUIAMASCARA?.Trim() + " - " + dados.NOME?.Trim();
            }

            return retorno;
        }
        /// <summary>
        /// Obtem a ciassificação (estrutura hierárquica) de uma conta contabil
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public string ObterHierarquiaContaContabil(EnterpriseDBContext dbContext)
        {
            // Returns "" for an unfilled filter; otherwise it returns whatever the single-column
            // lookup gives back.
            string retorno = FiltroPreenchido() ? ExecutarSQL.ObterColuna<string>("HIERARQUIAMASCARA", "CONTACONTABIL_R", "OID", Valor, dbContext) : "";

            return retorno;
        }

        /// <summary>
        /// Indica se o filtro está preenchido
        /// </summary>
        /// <returns></returns>
        public override bool FiltroPreenchido()
        {
            if (!base.FiltroPreenchido())
            {
                return false;
            }

            // Only positive values other than 7 count as filled; zero, negatives and 7 make the
            // lookups return "".
            return Valor > 0 && Valor != 7;
        }

    }
}
