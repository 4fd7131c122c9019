/*
 * Gives report R0010 its own record type, inheriting every filter member of
 * FiltrosComprasPendentesVendaSobEncomenda unchanged.
 */
using Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public record FiltrosRelatorioR0010 : FiltrosComprasPendentesVendaSobEncomenda { }
