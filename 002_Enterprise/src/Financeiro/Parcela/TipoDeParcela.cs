/*
 * Installment kinds with fixed integers; the EnumConverter attribute lets TypeDescriptor convert
 * them to and from strings.
 */
using System.ComponentModel;

namespace Enterprise
{
    [TypeConverter(typeof(EnumConverter))]
    public enum TipoDeParcela
    {
        // Orgine - Finanças::FormaDePagamento
        AVista = 1159,
        Entrada = 1160,
        ContraApresentacao = 1161,
        Parcelado = 2311
    }
}
