/*
 * Builds ZPL text for a simplified DANFE label, sized as a fixed 799 by 1199 dot page.
 * MontarEtiquetas splits the input rows into batches of up to 14 and passes each batch to
 * Etiqueta. Etiqueta joins the header with the invoice block, the recipient block, the optional
 * product table and the totals, then strips line breaks. Every row carries the full invoice data,
 * but only each batch's first row feeds the header, recipient and totals; the other rows
 * contribute only product and quantity. All text goes through T and Ft, which trim, truncate and
 * escape it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public static class MontadorZplDanfeSimplificado
    {
        /// <summary>
        /// Labels are cut at this many rows, and DadosProdutos always draws this many slots. The
        /// last slot's baseline is 785 + 13 × 20 = 1045, just above the table's closing rule at
        /// 1055.
        /// </summary>
        public const int ProdutosPorEtiqueta = 14;

        /// <summary>
        /// These become ^PW and ^LL, the print width and label length in dots.
        /// </summary>
        const int LarguraDaEtiqueta = 799;
        const int AlturaDaEtiqueta = 1_199;
        const int MargemEsquerda = 23;
        const int LarguraDaLinha = 755;
        /// <summary>
        /// Origin and width of the outer frame drawn in Totalizadores; its height depends on the
        /// layout chosen there.
        /// </summary>
        const int MargemEsquerdaDaMoldura = 19;
        const int MargemSuperiorDaMoldura = 16;
        const int LarguraDaMoldura = 765;
        /// <summary>
        /// Baseline of product slot 0; slot i sits at this value plus i times the step below.
        /// </summary>
        const int PrimeiraLinhaDeProdutoY = 785;
        const int PassoDaLinhaDeProduto = 20;

        /// <summary>
        /// Returns all labels as one string and reports how many were built. Without products, one
        /// label is built from the first row. With products, 30 rows give batches 0–13, 14–27 and
        /// 28–29, which is 3 labels.
        /// </summary>
        public static string MontarEtiquetas(
            IReadOnlyList<Linha> linhas,
            bool imprimeProdutos,
            bool imprimePedido,
            string logotipoZpl,
            out int quantidadeEtiquetas)
        {
            var zpl = new StringBuilder();
            // The count is set before the early return, so null or empty input yields an empty
            // string and 0.
            quantidadeEtiquetas = 0;

            if (linhas == null || linhas.Count == 0)
                return string.Empty;

            if (!imprimeProdutos)
            {
                // One row is enough here because the header and totals read only the first row.
                zpl.Append(Etiqueta(linhas.Take(1).ToList(), imprimeProdutos: false, imprimePedido, logotipoZpl));
                quantidadeEtiquetas = 1;
                return zpl.ToString();
            }

            for (int inicio = 0; inicio < linhas.Count; inicio += ProdutosPorEtiqueta)
            {
                zpl.Append(Etiqueta(
                    linhas.Skip(inicio).Take(ProdutosPorEtiqueta).ToList(),
                    imprimeProdutos: true,
                    imprimePedido,
                    logotipoZpl));
                quantidadeEtiquetas++;
            }

            return zpl.ToString();
        }

        /// <summary>
        /// Needs at least one row, since it reads produtos[0]. The parts must be concatenated in
        /// this order: Cabecalho opens the format with ^XA and Totalizadores closes it with ^XZ.
        /// </summary>
        public static string Etiqueta(
            IReadOnlyList<Linha> produtos,
            bool imprimeProdutos,
            bool imprimePedido,
            string logotipoZpl)
        {
            var primeira = produtos[0];

            // The line breaks are removed after concatenation, so a multi-line logo fragment also
            // ends up on one line.
            return SemCrLf(
                Cabecalho(primeira, logotipoZpl) +
                DadosDestinatario(primeira) +
                (imprimeProdutos ? DadosProdutos(produtos) : string.Empty) +
                Totalizadores(primeira, imprimeProdutos, imprimePedido));
        }

        public static string Cabecalho(Linha l, string logotipoZpl)
        {
            var zpl = new StringBuilder();

            // A standalone configuration format closed by its own ^XZ. It sets print speed,
            // darkness and media handling and saves them with ^JUS before the label format opens.
            zpl.Append("^XA~TA000~JSN^LT0^MNW^MTD^PON^PMN^LH0,0^JMA^PR4,4~SD15^JUS^LRN^CI0^XZ");
            zpl.Append("^XA");
            zpl.Append("^MMT");
            zpl.Append($"^PW{LarguraDaEtiqueta}");
            zpl.Append($"^LL{AlturaDaEtiqueta}");
            zpl.Append("^LS0");

            zpl.Append(Ft(80, 55, MargemEsquerda, "DANFE SIMPLIFICADO - ETIQUETA", ""));
            // An 8 dot wide, 50 dot tall box acts as a vertical bar between the title and the
            // number.
            zpl.Append("^FO440,20^GB8,50,8^FS");

            zpl.Append(Ft(450, 55, MargemEsquerda,
                "   Nº: " + T(l.NumeroNota, 13) + "   SERIE: " + T(l.Serie, 3),
                ""));

            zpl.Append($"^FO{MargemEsquerda},70^GB{LarguraDaLinha},8,8^FS");

            zpl.Append(Ft(40, 100, MargemEsquerda, "CHAVE DE ACESSO:", ""));

            // Code 128 barcode with module width 2 and height 120, printed with its human-readable
            // line. The ">;" start selects subset C, which packs digit pairs; the key is capped at
            // 44 characters.
            zpl.Append("^BY2,2,120^FT130,230^BCN,,Y,N");
            zpl.Append("^FD>;" + T(l.ChaveAcesso, 44) + "^FS");

            zpl.Append($"^FO{MargemEsquerda},260^GB{LarguraDaLinha},8,8^FS");

            zpl.Append(Ft(40, 295, MargemEsquerda, "PROTOCOLO DE AUTORIZACAO:", ""));

            zpl.Append(Ft(
                335,
                295,
                MargemEsquerda,
                T(l.Protocolo, 100),
                ""));

            zpl.Append("^FO27,310^GB755,8,8^FS");

            // The logo is raw ZPL inserted without escaping, right after the protocol rule; blank
            // or whitespace-only values add nothing.
            if (!string.IsNullOrWhiteSpace(logotipoZpl))
                zpl.Append(logotipoZpl.Trim());

            zpl.Append(Ft(250, 350, MargemEsquerda, T(l.NomeEmitente, 100), ""));

            zpl.Append(Ft(250, 380, MargemEsquerda, "CNPJ:", ""));
            zpl.Append(Ft(310, 380, MargemEsquerda, T(l.CnpjEmitente, 20), ""));

            zpl.Append(Ft(250, 410, MargemEsquerda, "UF:", ""));
            zpl.Append(Ft(285, 410, MargemEsquerda, T(l.UfEmitente, 2), ""));

            // The IE label and value are drawn only when the trimmed value is non-empty.
            if (T(l.IeEmitente, 20).Length > 0)
            {
                zpl.Append(Ft(400, 410, MargemEsquerda, "IE:", ""));
                zpl.Append(Ft(430, 410, MargemEsquerda, T(l.IeEmitente, 20), ""));
            }

            zpl.Append($"^FO{MargemEsquerda},430^GB{LarguraDaLinha},8,8^FS");

            // The invoice block is part of the header, filling the band from y 430 to the rule at
            // 515.
            zpl.Append(DadosNota(l));

            return zpl.ToString();
        }

        public static string DadosNota(Linha l)
        {
            var zpl = new StringBuilder();

            // Square box; the type digit drawn at 80,485 lands inside it, beside the two legends.
            zpl.Append("^FO60,450^GB50,50,8^FS");
            zpl.Append(Ft(120, 470, MargemEsquerda, "1 - SAIDA", ""));
            zpl.Append(Ft(120, 500, MargemEsquerda, "2 - ENTRADA", ""));
            zpl.Append(Ft(80, 485, MargemEsquerda, T(l.TipoNota, 1), ""));

            // Vertical divider running from the rule at 430 down 85 dots to 515, separating the
            // type box from the dates.
            zpl.Append("^FO310,430^GB8,85,8^FS");
            zpl.Append(Ft(330, 470, MargemEsquerda, "DATA EMISSAO:", ""));
            zpl.Append(Ft(490, 470, MargemEsquerda, T(l.DataEmissao, 20), ""));

            zpl.Append(Ft(360, 500, MargemEsquerda, "DATA SAIDA:", ""));
            zpl.Append(Ft(490, 500, MargemEsquerda, T(l.DataSaida, 20), ""));

            zpl.Append($"^FO{MargemEsquerda},515^GB{LarguraDaLinha},8,8^FS");

            return zpl.ToString();
        }

        /// <summary>
        /// Recipient band from the title at 550 down to the rule at 730. Values use height 20 and
        /// are cut twice: T bounds the stored length, Sub bounds what fits on the line.
        /// </summary>
        public static string DadosDestinatario(Linha l)
        {
            var zpl = new StringBuilder();

            zpl.Append(Ft(320, 550, MargemEsquerda, "DESTINATARIO", ""));
            zpl.Append($"^FO{MargemEsquerda},560^GB{LarguraDaLinha},8,8^FS");

            zpl.Append(Ft(37, 600, MargemEsquerda, "NOME/RAZAO SOCIAL:", ""));
            // A 100 character name is first trimmed and capped by T, then Sub keeps at most 50
            // characters for the line.
            zpl.Append(Ft(250, 600, 20, Sub(T(l.NomeDestinatario, 100), 50), ""));

            zpl.Append(Ft(37, 630, MargemEsquerda, "ENDERECO:", ""));
            zpl.Append(Ft(150, 630, 20, Sub(T(l.EnderecoDestinatario, 100), 58), ""));

            zpl.Append(Ft(37, 660, MargemEsquerda, "BAIRRO:", ""));
            zpl.Append(Ft(120, 660, 20, Sub(T(l.BairroDestinatario, 50), 45), ""));

            zpl.Append(Ft(600, 660, MargemEsquerda, "CEP:", ""));
            zpl.Append(Ft(650, 660, 20, T(l.CepDestinatario, 10), ""));

            zpl.Append(Ft(37, 690, MargemEsquerda, "CIDADE:", ""));
            zpl.Append(Ft(120, 690, 20, Sub(T(l.CidadeDestinatario, 50), 45), ""));

            zpl.Append(Ft(600, 690, MargemEsquerda, "UF:", ""));
            zpl.Append(Ft(640, 690, 20, T(l.UfDestinatario, 2), ""));

            zpl.Append(Ft(37, 720, MargemEsquerda, "CNPJ/CPF:", ""));
            zpl.Append(Ft(140, 720, 20, T(l.CnpjCpfDestinatario, 20), ""));

            if (T(l.IeDestinatario, 20).Length > 0)
            {
                zpl.Append(Ft(400, 720, MargemEsquerda, "IE:", ""));
                zpl.Append(Ft(430, 720, 20, T(l.IeDestinatario, 20), ""));
            }

            zpl.Append($"^FO{MargemEsquerda},730^GB{LarguraDaLinha},8,8^FS");

            return zpl.ToString();
        }

        /// <summary>
        /// Always emits 14 slots and leaves unused ones blank, so the table keeps the same height
        /// whatever the batch size.
        /// </summary>
        public static string DadosProdutos(IReadOnlyList<Linha> produtos)
        {
            var zpl = new StringBuilder();

            zpl.Append(Ft(37, 760, MargemEsquerda, "PRODUTO", ""));
            zpl.Append(Ft(640, 760, MargemEsquerda, "QUANTIDADE", ""));

            for (int i = 0; i < ProdutosPorEtiqueta; i++)
            {
                int y = PrimeiraLinhaDeProdutoY + PassoDaLinhaDeProduto * i;

                string produto = i < produtos.Count ? produtos[i].Produto : string.Empty;
                string quantidade = i < produtos.Count ? produtos[i].Quantidade : string.Empty;

                zpl.Append(Ft(
                    33,
                    y,
                    16,
                    Sub(T(produto, 100), 68),
                    ""));

                // Quantities are right-aligned in a 153 dot block starting at x 610, so their
                // right edge sits at 763.
                zpl.Append(Ft(
                    610,
                    y,
                    16,
                    T(quantidade, 20),
                    "^FB153,1,0,R"));
            }

            zpl.Append($"^FO{MargemEsquerda},1055^GB{LarguraDaLinha},8,8^FS");

            return zpl.ToString();
        }

        /// <summary>
        /// Chooses between two vertical layouts. Without products, the totals start at 760, where
        /// the product header would be; with products they start at 1085. The frame height grows to
        /// enclose the last line: with products and the order number, 16 + 1170 = 1186, which stays
        /// inside the 1199 dot label.
        /// </summary>
        public static string Totalizadores(
            Linha l,
            bool imprimeProdutos,
            bool imprimePedido)
        {
            var zpl = new StringBuilder();

            if (!imprimeProdutos)
            {
                zpl.Append(Ft(37, 760, MargemEsquerda, "VALOR TOTAL DA NOTA:", ""));
                // Right-aligned in a 289 dot block starting at x 480, ending at 769.
                zpl.Append(Ft(480, 760, 20, T(l.TotalNota, 20), "^FB289,1,0,R"));

                zpl.Append($"^FO{MargemEsquerda},770^GB{LarguraDaLinha},8,8^FS");

                if (imprimePedido)
                {
                    zpl.Append(Ft(37, 800, MargemEsquerda, "PEDIDO:", ""));
                    zpl.Append(Ft(120, 800, 20, T(l.NumeroPedido, 20), ""));

                    zpl.Append($"^FO{MargemEsquerda},810^GB{LarguraDaLinha},8,8^FS");

                    zpl.Append(Ft(37, 840, MargemEsquerda, "TRANSPORTADORA:", ""));
                    zpl.Append(Ft(230, 840, 20, Sub(T(l.Transportadora, 50), 50), ""));

                    zpl.Append($"^FO{MargemEsquerdaDaMoldura},{MargemSuperiorDaMoldura}^GB{LarguraDaMoldura},845,8^FS");
                }
                else
                {
                    // In this layout only, the carrier line uses larger fonts, 33 and 30.
                    zpl.Append(Ft(37, 800, 33, "TRANSPORTADORA:", ""));
                    zpl.Append(Ft(230, 800, 30, Sub(T(l.Transportadora, 50), 50), ""));

                    zpl.Append($"^FO{MargemEsquerdaDaMoldura},{MargemSuperiorDaMoldura}^GB{LarguraDaMoldura},805,8^FS");
                }
            }
            else
            {
                zpl.Append(Ft(37, 1085, MargemEsquerda, "VALOR TOTAL DA NOTA:", ""));
                zpl.Append(Ft(480, 1085, 20, T(l.TotalNota, 20), "^FB289,1,0,R"));

                zpl.Append($"^FO{MargemEsquerda},1095^GB{LarguraDaLinha},8,8^FS");

                if (imprimePedido)
                {
                    zpl.Append(Ft(37, 1125, MargemEsquerda, "PEDIDO:", ""));
                    zpl.Append(Ft(120, 1125, 20, T(l.NumeroPedido, 20), ""));

                    zpl.Append($"^FO{MargemEsquerda},1135^GB{LarguraDaLinha},8,8^FS");

                    zpl.Append(Ft(37, 1165, MargemEsquerda, "TRANSPORTADORA:", ""));
                    zpl.Append(Ft(230, 1165, 20, Sub(T(l.Transportadora, 50), 50), ""));

                    zpl.Append($"^FO{MargemEsquerdaDaMoldura},{MargemSuperiorDaMoldura}^GB{LarguraDaMoldura},1170,8^FS");
                }
                else
                {
                    zpl.Append(Ft(37, 1125, MargemEsquerda, "TRANSPORTADORA:", ""));
                    zpl.Append(Ft(230, 1125, 20, Sub(T(l.Transportadora, 50), 50), ""));

                    zpl.Append($"^FO{MargemEsquerdaDaMoldura},{MargemSuperiorDaMoldura}^GB{LarguraDaMoldura},1130,8^FS");
                }
            }

            // Prints one copy and closes the format opened by ^XA in Cabecalho.
            zpl.Append("^PQ1,0,1,Y^XZ");

            return zpl.ToString();
        }

        /// <summary>
        /// Places text at baseline x,y in font 0, with height and width both set to altura. An
        /// optional block command such as ^FB goes right after the font. ^FH with backslash enables
        /// hex escapes, so backslash, caret and tilde become \5C, \5E and \7E and data cannot end
        /// the field or start a command. Backslash is replaced first so the escapes added
        /// afterwards are not escaped again. ^CI28 selects UTF-8 for the field and ^CI27 switches
        /// the encoding afterwards.
        /// </summary>
        static string Ft(int x, int y, int altura, string texto, string bloco = "")
        {
            return
                $"^FT{x},{y}^A0N,{altura},{altura}{bloco}^FH\\^CI28^FD{texto.Replace("\\", "\\5C").Replace("^", "\\5E").Replace("~", "\\7E")}^FS^CI27";
        }

        /// <summary>
        /// Turns null into empty, trims, cuts to largura, then trims again to drop spaces exposed
        /// by the cut. For example, "  ABC DEF  " with 4 becomes "ABC DEF", then "ABC ", then
        /// "ABC". The result is never null, which Sub and Ft rely on.
        /// </summary>
        static string T(string valor, int largura)
        {
            valor = (valor ?? string.Empty).Trim();

            if (valor.Length > largura)
                valor = valor[..largura];

            return valor.Trim();
        }

        /// <summary>
        /// Plain prefix cut with no trimming; every caller passes the non-null result of T.
        /// </summary>
        static string Sub(string valor, int n)
        {
            if (valor.Length <= n)
                return valor;

            return valor[..n];
        }

        /// <summary>
        /// Removes both CR and LF, so any line break inside field data is dropped as well.
        /// </summary>
        static string SemCrLf(string zpl)
        {
            return zpl.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// One flat row holds both invoice-wide fields and a single product with its quantity. All
        /// values are strings printed as given, with no formatting here.
        /// </summary>
        public record Linha
        {
            public string ChaveAcesso { get; init; }
            public string Protocolo { get; init; }
            public string NomeEmitente { get; init; }
            public string CnpjEmitente { get; init; }
            public string UfEmitente { get; init; }
            public string IeEmitente { get; init; }

            public string NumeroNota { get; init; }
            public string Serie { get; init; }
            public string TipoNota { get; init; }
            public string DataEmissao { get; init; }
            public string DataSaida { get; init; }

            public string NomeDestinatario { get; init; }
            public string EnderecoDestinatario { get; init; }
            public string CepDestinatario { get; init; }
            public string BairroDestinatario { get; init; }
            public string CidadeDestinatario { get; init; }
            public string UfDestinatario { get; init; }
            public string CnpjCpfDestinatario { get; init; }
            public string IeDestinatario { get; init; }

            public string NumeroPedido { get; init; }
            public string Transportadora { get; init; }
            public string TotalNota { get; init; }

            public string Produto { get; init; }
            public string Quantidade { get; init; }
        }
    }
}
