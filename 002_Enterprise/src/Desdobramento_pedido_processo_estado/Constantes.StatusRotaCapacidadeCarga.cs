namespace Enterprise.Utils;

public partial class Constantes
{
    // Resultado da consulta de capacidade de carga da rota no desdobramento do item do pedido
    // (DesdobrarItemPedido._ExecutarCapacidadeCarga / _ValidarCapacidadeDeCargaDisponivel).
    public enum StatusRotaCapacidadeCarga
    {
        Disponivel = 0,
        Excedente = 1,
        BloqueioCarga = 2
    }
}
