using Dev.Components.Classes;
using Dev.Components.Encrypt;
using Enterprise.Domain.Cadastro;
using Enterprise.Domain.Estoque;
using Enterprise.Domain.Fiscal;
using Enterprise.Interface.Datasets.API;
using Enterprise.Methods.Estoque;
using Enterprise.Methods.Fiscal;
using Enterprise.Methods.Dorlenia;
using GrupoFornecedores;
using GrupoProduto.API;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Org.BouncyCastle.Asn1.X509;
using System.Buffers.Text;
using Telas.OperacoesInternas.Model;

namespace Enterprise.Datasets.Estoque
{
    public record ObjetoFinalRegistroInventarioQuadroDepositos
    {

        public string CodigoDeposito { get; set; }

        public string NomeDeposito { get; set; }

        public string ClassificacaoFiscal { get; set; }

        public string CodigoProduto { get; set; }

        public string Discriminacao { get; set; }

        public string Unidade { get; set; }

        public decimal? Quantidade => SaldoCusto - SaldoCustoDeposito;

        public decimal? PrecoUnitario { get; set; } = null;

        public decimal? PrecoTotal { get; set; } = null;

        /* COLUNAS AUXILIARES */
        internal decimal SaldoCusto { get; set; }

        internal decimal SaldoCustoDeposito { get; set; }

        internal decimal CustoMedio { get; set; }

        internal decimal IcmsMedio { get; set; }

        internal string CodPro { get; set; }

        internal string CodInterno { get; set; }

        internal string CF { get; set; }

        internal string ClasFiscal { get; set; }

        internal string DigitoVerificador { get; set; }

        internal string CodigoNcm { get; set; }
    }
}
