namespace Enterprise.UseCases.DesdobrarItemPedido
{
    // Formulário que gravou a reserva de lote (RESERVALOTEPRODUTO.ReservadoPor). ReservarLotesProduto grava "1";
    // o código do desdobramento de item não aparece em outro lugar do repositório.
    public enum FormulariosIgnorarReservas
    {
        DESDOBRAR_ITEM_PEDIDO = 2
    }

    // Modalidade de entrega do item (ITEMCLICOMP.RMODALIDADEENTREGA): Comum = sem modalidade específica (OID 0);
    // as demais estão em Enterprise.ModalidadeEntrega.
    public enum EModalidadeEntrega
    {
        Comum = 0
    }
}
