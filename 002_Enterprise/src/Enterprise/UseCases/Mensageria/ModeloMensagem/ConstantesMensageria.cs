/*
 * Defines a fixed set of messaging events, each with a display name, an internal name and the
 * masks its messages can fill. Events draw on three private mask arrays: order events, invoice
 * events (the order masks plus invoice XML, number, series and value) and customer events. Each
 * event builds its own List copy of its array, so changing one event's Mascaras leaves the shared
 * array and the other events unchanged.
 */
using System.Collections.Generic;

namespace Enterprise.Utils;

public partial class Constantes
{
    /// <summary>
    /// Eventos de mensageria conhecidos pelo servidor e as máscaras que cada um preenche
    /// (ver EnfileirarMensagens: as máscaras são os nomes passados a AdicionarMascara).
    /// </summary>
    public static class Mensageria
    {
        /// <summary>
        /// Event descriptor whose init-only properties are set once in the object initializers
        /// below.
        /// </summary>
        public class TiposEventosModeloMensagem
        {
            public string nome { get; init; }

            public string nomeInterno { get; init; }

            public List<string> Mascaras { get; init; }
        }

        public static class ModelosMensagens
        {
            /// <summary>
            /// The arrays must be declared before the events that use them, because static field
            /// initializers run in text order. Placed below, they would still be null and the List
            /// constructor would throw.
            /// </summary>
            private static readonly string[] _MASCARAS_PEDIDO =
                { "Numero Pedido", "Nome Cliente", "Nome Fantasia Empresa", "Nome Fantasia Filial" };

            private static readonly string[] _MASCARAS_NOTA_FISCAL =
                { "Numero Pedido", "Nome Cliente", "Nome Fantasia Empresa", "Nome Fantasia Filial", "XML_NotaFiscal", "Numero Nota Fiscal", "Serie Nota Fiscal", "Valor Nota Fiscal" };

            private static readonly string[] _MASCARAS_CLIENTE =
                { "Nome Cliente", "Nome Fantasia Empresa", "Nome Fantasia Filial" };

            /// <summary>
            /// Order-stage events use only the order masks, without any invoice field.
            /// </summary>
            public static readonly TiposEventosModeloMensagem VENDA_CONFIRMADA = new()
            {
                nome = "Venda confirmada",
                nomeInterno = "VENDA_CONFIRMADA",
                Mascaras = new List<string>(_MASCARAS_PEDIDO)
            };

            public static readonly TiposEventosModeloMensagem MONTAGEM_DE_CARGA = new()
            {
                nome = "Montagem de carga",
                nomeInterno = "MONTAGEM_DE_CARGA",
                Mascaras = new List<string>(_MASCARAS_PEDIDO)
            };

            /// <summary>
            /// Delivery and invoice events take the invoice masks, which include XML_NotaFiscal and
            /// the invoice number, series and value.
            /// </summary>
            public static readonly TiposEventosModeloMensagem NOTA_FISCAL_EM_ROTA_ENTREGA = new()
            {
                nome = "Nota fiscal em rota de entrega",
                nomeInterno = "NOTA_FISCAL_EM_ROTA_ENTREGA",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            public static readonly TiposEventosModeloMensagem CONFIRMACAO_ENTREGA_TODOS_ITENS = new()
            {
                nome = "Confirmação de entrega de todos os itens",
                nomeInterno = "CONFIRMACAO_ENTREGA_TODOS_ITENS",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            public static readonly TiposEventosModeloMensagem CONFIRMACAO_ENTREGA_ALGUNS_ITENS = new()
            {
                nome = "Confirmação de entrega de alguns itens",
                nomeInterno = "CONFIRMACAO_ENTREGA_ALGUNS_ITENS",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            public static readonly TiposEventosModeloMensagem CONFIRMACAO_ENTREGA_NENHUM_ITEM = new()
            {
                nome = "Confirmação de entrega de nenhum item",
                nomeInterno = "CONFIRMACAO_ENTREGA_NENHUM_ITEM",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            public static readonly TiposEventosModeloMensagem NOTA_FISCAL_VENDA_EMITIDA = new()
            {
                nome = "Nota fiscal de venda emitida",
                nomeInterno = "NOTA_FISCAL_VENDA_EMITIDA",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            public static readonly TiposEventosModeloMensagem NOTA_FISCAL_VENDA_CANCELADA = new()
            {
                nome = "Nota fiscal de venda cancelada",
                nomeInterno = "NOTA_FISCAL_VENDA_CANCELADA",
                Mascaras = new List<string>(_MASCARAS_NOTA_FISCAL)
            };

            /// <summary>
            /// Birthday uses only the customer masks, with no order number or invoice fields.
            /// </summary>
            public static readonly TiposEventosModeloMensagem ANIVERSARIO = new()
            {
                nome = "Aniversário",
                nomeInterno = "ANIVERSARIO",
                Mascaras = new List<string>(_MASCARAS_CLIENTE)
            };
        }
    }
}
