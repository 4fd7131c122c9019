/*
 * Mutable record holding what is needed to record a received document: header values such as
 * identifiers, receipt number, processing date and total, plus three lists of payment entries of
 * different kinds. Nothing here validates or fills in values.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Recebimento
{
    public record GravarDocumentoRecebidoInput
    {
        public bool Devolucao { get; set; }

        public int NumeroOrdem { get; set; }

        public string NumeroRecibo { get; set; }

        public int OidAtoFinanceiro { get; set; }

        public int OidTpo { get; set; }

        public string Tpo { get; set; }

        public int OidCliente { get; set; }

        public string Filial { get; set; }

        public int OidCaixa { get; set; }

        public int OidUsuario { get; set; }

        public int OidFilial { get; set; }

        public DateTime DataProcessamento { get; set; }

        public decimal TotalReceber { get; set; }

        public int OidMoeda { get; set; }

        public bool Consolidar { get; set; }

        public int IdFonteReceita { get; set; }

        /// <summary>
        /// The three lists stay null until a caller assigns them. Record equality compares them by
        /// reference, not by contents.
        /// </summary>
        public List<GravarDocumentoRecebidoInputRecebeAVista> RecebeAVista { get; set; }

        public List<GravarDocumentoRecebidoInputRecebeAVistaCheque> RecebeAVistaCheque { get; set; }

        public List<GravarDocumentoRecebidoInputCartaoSemTef> CartaoSemTef { get; set; }
    }
}
