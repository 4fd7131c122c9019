/*
 * Fiscal classification data: COFINS and PIS rates with their import and LP variants, and II and
 * IPI rates. It also holds PIS and COFINS CST codes for entry and exit with LP variants, message,
 * benefit and print codes, and the PIS/COFINS exemption type and values. The class has no
 * behavior; callers read and set the properties directly.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ClassificacaoFiscal
    {
        public decimal AliquotaCOFINS { get; set; }
        public decimal AliquotaCOFINSImportacao { get; set; }
        public decimal AliquotaCOFINSImportacaoLP { get; set; }
        public decimal AliquotaCOFINSLP { get; set; }
        public decimal AliquotaII { get; set; }
        /// <summary>
        /// These two special-regime rates are int, so they hold only whole values, unlike the
        /// decimal rates around them.
        /// </summary>
        public int ALiquotaInterestadualRegimeEspecial { get; set; }
        public int AliquotaInternaRegimeEspecial { get; set; }
        public decimal AliquotaPIS { get; set; }
        public decimal AliquotaPISImportacao { get; set; }
        public decimal AliquotaPISImportacaoLP { get; set; }
        public decimal AliquotaPISLP { get; set; }
        public string ClassificacaoFiscalCompleta { get; set; }
        public string CodigoClassificacaoFiscal { get; set; }
        public string CodigoClassificacaoTributaria { get; set; }
        public string CodigoDaMensagem { get; set; }
        public string CodigoDeBeneficioFiscal { get; set; }
        public string CodigoImpressao { get; set; }
        public string CodigoMensagemCOFINS { get; set; }
        public string CodigoMensagemPIS { get; set; }
        public string CSTCOFINSEntrada { get; set; }
        public string CstCOFINSEntradaLP { get; set; }
        public string CSTCOFINSSaida { get; set; }
        public string CstCOFINSSaidaLP { get; set; }
        public string CSTPISEntrada { get; set; }
        public string CstPISEntradaLP { get; set; }
        public string CSTPISSaida { get; set; }
        public string CstPISSaidaLP { get; set; }
        /// <summary>
        /// Flags are plain bool, so an unset row reads as false.
        /// </summary>
        public bool DesconsiderarValorIPIeDemaisDespesas { get; set; }
        public string Descricao { get; set; }
        public bool IsentoOuOutro { get; set; }
        public decimal PercentualIPI { get; set; }
        public decimal SubstituicaoTributaria { get; set; }
        public string TipoIsencaoPISCOFINS { get; set; }
        public decimal ValorIsencaoPISCOFINS23 { get; set; }
        public decimal ValorIsencaoPISCOFINS4 { get; set; }
    }
}
