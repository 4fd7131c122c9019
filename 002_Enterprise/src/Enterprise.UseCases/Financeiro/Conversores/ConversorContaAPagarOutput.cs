/*
 * Flattens a ContaAPagar entity into a ContaAPagarOutput by copying scalar fields and, for each
 * related record, its Oid plus its Nome or Codigo. Text values pass through TrimEnd. Every
 * navigation is read with null-conditional access, so a missing related record gives a null text
 * while its Oid is still copied. The two status enums become both a numeric code and a
 * description. All related names come from cp's navigation properties.
 */
using Enterprise.Models;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.DB;
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Conversores
{
    public static class ConversorContaAPagarOutput
    {
        /// <summary>
        /// cp is read without a null check, so it must be non-null. A null navigation leaves its
        /// text field null instead of failing.
        /// </summary>
        public static ContaAPagarOutput ConverterObjetoContaAPagarEmContaAPagarOutput(ContaAPagar cp, EnterpriseDBContext dbContext)
        {
            var output = new ContaAPagarOutput();

            //  1 - OID
            output.Oid = cp.Oid;

            //  2 - Documento de Origem an Pagar => 284  - PK => ("DOADOid")
            output.DocumentoDeOrigemAPagarOid = cp.DocumentoDeOrigemAPagarOid;
            // The origin document is shown by its Codigo, not by a Nome like the other relations.
            output.DocumentoDeOrigemAPagar = cp.DocumentoDeOrigemAPagar?.Codigo?.TrimEnd();

            //  3 - Número => ("CODI")
            output.Numero = cp.Codigo?.TrimEnd();

            //  4 - Série => ("SERI")
            output.Serie = cp.Serie?.TrimEnd();

            //  5 - Descrição => ("NOME")
            output.Descricao = cp.Nome?.TrimEnd();

            //  6 - Valor => ("VVNN")
            // Teria que ter dois valores ou na Moeda base ou na que esta sendo feito o cadastro.
            output.Valor = cp.ValorNaMoeda1.GetValueOrDefault();

            //  7 - Emissão => ("EMIS")
            output.Emissao = cp.Emissao;

            //  8 - Valor Ma moeda2
            output.ValorNaMoeda2 = cp.ValorNaMoeda2;

            // Programação
            output.Programacao = cp.Programacao;

            //  9 - Chegada => ("CHEG")
            output.Chegada = cp.Chegada;

            // 10 - TPO => 138  - PK => ("TPOOid")
            output.TpoOid = cp.TpoOid;
            // All four Tpo fields read the same navigation. When Tpo is null, each of them is null
            // while TpoOid keeps its value.
            output.TpoNome = cp.Tpo?.Nome?.TrimEnd();
            output.TpoHierarquiaMascara = cp.Tpo?.HierarquiaMascara?.TrimEnd();
            output.TpoHierarquiaNumero = cp.Tpo?.HierarquiaNumero?.TrimEnd();
            output.TpoCodigoReduzido = cp.Tpo?.Codigo?.TrimEnd();

            // 11 - Forma de Pagar => 287  - PK => ("BCCLOid")
            output.FormaDePagarOid = cp.FormaDePagarOid;
            output.FormaDePagar = cp.FormaDePagar?.Nome?.TrimEnd();

            // 12 - Filial => 288  - PK => ("GMOD")
            output.FilialOid = cp.DestinatarioOid;
            // Filial is taken from the Destinatario record. FilialOid and DestinatarioOid below
            // carry the same id, and Filial matches Destinatario.
            output.Filial = cp.Destinatario?.Nome?.TrimEnd();

            // 13 - Tipo => 289  - PK => ("CTCROid")
            output.TipoOid = cp.TipoOid;
            output.Tipo = cp.Tipo?.Nome?.TrimEnd();

            // 14 - Grupo de Bordero => 290  - PK => ("CPPAOid")
            output.GrupoDeBorderoOid = cp.GrupoDeBorderoOid;
            output.GrupoDeBordero = cp.GrupoDeBordero?.Nome?.TrimEnd();

            // 15 - Tipo do Vencimento => 291  - PK => ("TVGROid")
            output.TipoDeVencimentoOid = cp.TipoDeVencimentoOid;
            output.TipoDeVencimento = cp.TipoDeVencimento?.Nome?.TrimEnd();

            // 16 - Situação da Previsão => ("SITPREV")
            output.SituacaoPrevisaoCodigo = cp.SituacaoPrevisao.ToInt32();

            // The numeric code goes through its string form so Enum.Parse yields the
            // SituacaoPrevisao member. For code 2, the string "2" parses to the member with value
            // 2, and that member's name is handed to EnumHelper.
            var situacaoPrevisao = (SituacaoPrevisao)Enum.Parse(typeof(SituacaoPrevisao), output.SituacaoPrevisaoCodigo.ToInt32().ToString());

            // The description is looked up by member name, so the output carries both the code and
            // a readable text for the same status.
            output.SituacaoPrevisao = EnumHelper.GetItemDescription(typeof(SituacaoPrevisao), situacaoPrevisao.ToString());

            // 17 - Situação do Protesto => ("NOVOSITUAPROT")
            output.SituacaoProtestoCodigo = cp.SituacaoProtesto.ToInt32();

            // Uses the same code-to-description pattern as SituacaoPrevisao, applied to
            // SituacaoProtesto.
            var situacaoProtesto = (SituacaoProtesto)Enum.Parse(typeof(SituacaoProtesto), output.SituacaoProtestoCodigo.ToInt32().ToString());

            output.SituacaoProtesto = EnumHelper.GetItemDescription(typeof(SituacaoProtesto), situacaoProtesto.ToString());

            // 18 - Portador
            output.PortadorOid = cp.PortadorOid;
            output.Portador = cp.Portador?.Nome?.TrimEnd();

            // 19 - Limite Cartorio
            output.LimiteCartorio = cp.LimiteCartorio;

            // These four values are copied unchanged, with no trimming or defaulting.
            output.Pagamento = cp.Pagamento;
            output.Vencimento = cp.Vencimento;
            output.Autorizado = cp.Autorizado;
            output.ValorBase = cp.ValorBase;

            //  20 - Favorecido
            output.FavorecidoOid = cp.FavorecidoOid;
            output.Favorecido = cp.Favorecido?.Nome?.TrimEnd();

            output.Formula = cp.Formula?.TrimEnd();

            // 21 - Codigo de Barras => ("CODIBAR")
            output.CodigoBarra = cp.CodigoBarra?.TrimEnd();

            // 22 - Nota fiscal Eletronica => ("NOTAFISC")
            output.NotaFiscalEletronica = cp.NotaFiscalEletronica?.TrimEnd();

            // 23 - Situação => ("SITUOid")
            output.SituacaoOid = cp.SituacaoOid;
            output.Situacao = cp.Situacao?.Nome?.TrimEnd();

            // 24 - Moeda1 => ("VVNN")
            output.Moeda1Oid = cp.Moeda1Oid;
            output.Moeda1 = cp.Moeda1?.Nome?.TrimEnd();

            // 25 - Moeda2 => ("VVNN")
            output.Moeda2Oid = cp.Moeda2Oid;
            output.Moeda2 = cp.Moeda2?.Nome?.TrimEnd();

            // 26
            output.CodigoInterno = cp.CodigoInterno?.TrimEnd();

            // 27
            output.CotacaoData = cp.CotacaoData;

            // 28
            output.CotacaoDaMoeda2 = cp.CotacaoDaMoeda2;

            // 29
            output.CreditoAcumulado = cp.CreditoAcumulado.GetValueOrDefault();

            // 30 - Destinatario
            output.DestinatarioOid = cp.DestinatarioOid;
            // Repeats the Filial pair above, read from the same Destinatario navigation.
            output.Destinatario = cp.Destinatario?.Nome?.TrimEnd();

            // 31 - Emitente
            output.EmitenteOid = cp.EmitenteOid;
            output.Emitente = cp.Emitente?.Nome?.TrimEnd();

            // 32 - Fornecedor
            output.FornecedorOid = cp.FornecedorOid;
            output.Fornecedor = cp.Fornecedor?.Nome?.TrimEnd();

            // 33 - Representante
            output.RepresentanteOid = cp.RepresentanteOid;
            output.Representante = cp.Representante?.Nome?.TrimEnd();           

            // Returns the populated output. cp itself is not modified.
            return output;
        }
    }
}
