using Enterprise.Business;
using Enterprise.Serializacao;
using Enterprise.DB;
using Enterprise.Transforms;
using Enterprise.Utils;
using Enterprise.Validacoes;
using EnterpriseWindsorHandler;
using System.Transactions;
using Sistema = Enterprise.Business.Sistema;
using Excecao = Enterprise.Utils.Excecao;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ObterAliquotaDosImpostosInput
    {
        public string Imposto { get; set; }
        public int OidOperacao { get; set; }
        public bool MovSaida { get; set; }
    }
}
