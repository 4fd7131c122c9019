/*
 * Adapts an expedition use case for a Fox caller, turning its loosely typed arguments into the use
 * case's Input and returning a ResultadoOperacaoFox. The dates arrive as object so that DBNull can
 * mean "no date". The use case runs against a context from ObterDBContext, and each returned note
 * is flattened into a CursorNotaFiscal row before CursorFox turns the list into a cursor. Status
 * and Erro are copied whenever the use case returns, while the cursor is built only on SUCESSO.
 * Any exception thrown along the way comes back as a result built by ObterResultadoExcecao instead
 * of leaving the method.
 */
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.Expedicao;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Expedicao
{
    public class ObterNotasFiscaisGerarRomaneioEntrega
    {
        /// <summary>
        /// One cursor row per note. Every property whose name ends in Anterior gets the same source
        /// value as its counterpart, so each row leaves the mapping with current and previous
        /// values equal. The flag properties PossuiRegimeEntregaDiferenciado,
        /// SimplesRemessaOutrasSaidas and TransportadoraTerceirizada hold "S" or "N" strings, not
        /// booleans.
        /// </summary>
        record CursorNotaFiscal
        {
            public Nullable<int> Itinerario { get; set; }
            public string Filial { get; set; }
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public DateTime Emissao { get; set; }
            public string Cliente { get; set; }
            public Nullable<decimal> VolumeCD { get; set; }
            public Nullable<decimal> VolumeLoja { get; set; }
            public string EnderecoTransbordo { get; set; }
            public string EnderecoTransbordoAnterior { get; set; }
            public Decimal ValorNotaFiscal { get; set; }
            public Nullable<decimal> Peso { get; set; }
            public string Endereco { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Transportadora { get; set; }
            public string TransportadoraAnterior { get; set; }
            public string Placa { get; set; }
            public string PlacaAnterior { get; set; }
            public string Roteiro { get; set; }
            public string Motorista { get; set; }
            public string MotoristaAnterior { get; set; }
            public string Responsavel { get; set; }
            public string ResponsavelAnterior { get; set; }
            public Nullable<DateTime> DataPrevisaoEntrega { get; set; }
            public Nullable<DateTime> DataPrevisaoEntregaAnterior { get; set; }
            public string HoraPrevisaoEntrega { get; set; }
            public string HoraPrevisaoEntregaAnterior { get; set; }
            public string Observacao { get; set; }
            public string ChaveAcesso { get; set; }
            public string CodigoRoteiro { get; set; }
            public string CodigoRoteiroAnterior { get; set; }
            public string DescricaoRoteiro { get; set; }
            public string DescricaoRoteiroAnterior { get; set; }
            public string CGC { get; set; }
            public int CodigoCliente { get; set; }
            public string TipoPessoaCliente { get; set; }
            public string PossuiRegimeEntregaDiferenciado { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public string SimplesRemessaOutrasSaidas { get; set; }
            public string TransportadoraTerceirizada { get; set; }
            public string CpfMotorista { get; set; }
            public string CpfMotoristaAnterior { get; set; }
            public string CodigoTransportadora { get; set; }
            public string CodigoTransportadoraAnterior { get; set; }
            public int NumeroPedido { get; set; }
            public string TipoEntrega { get; set; }
            public string Vendedor { get; set; }
            public string EnderecoEntrega { get; set; }
            public string ModeloNF { get; set; }
        }

        /// <summary>
        /// Any value other than DBNull or a boxed DateTime passed as a date fails the cast with
        /// InvalidCastException. That exception is caught below and returned as an error result.
        /// testeUnitario is used only to choose the database context.
        /// </summary>
        public ResultadoOperacaoFox Executar
        (
            string numeroNota,
            string serie,
            string chaveAcesso,
            string codigoFilial,
            object dataEmissaoInicial,
            object dataEmissaoFinal,
            int itinerario,
            string tipoEntrega,
            string codigoRoteiro,
            bool incluirDemaisNotasMesmoCliente,
            int quantidadeDiasRetroagirNotasMesmoCliente,
            bool testeUnitario
        )
        {
            // Assigned in both the try and the catch branch, so it is always set by the time of
            // the return.
            ResultadoOperacaoFox resultado;
            try
            {
                using EnterpriseDBContext context = new ObterDBContext().Obter(testeUnitario);
                // Fully qualified because this wrapper has the same simple name as the use case it
                // calls.
                Enterprise.UseCases.Expedicao.ObterNotasFiscaisGerarRomaneioEntrega useCase = new();
                var input = new Enterprise.UseCases.Expedicao.ObterNotasFiscaisGerarRomaneioEntrega.Input
                {
                    NumeroNota = numeroNota,
                    Serie = serie,
                    ChaveAcesso = chaveAcesso,
                    CodigoFilial = codigoFilial,
                    DataEmissaoInicial = dataEmissaoInicial is DBNull
                    ? null
                    : (DateTime)dataEmissaoInicial,
                    DataEmissaoFinal = dataEmissaoFinal is DBNull
                    ? null
                    : (DateTime)dataEmissaoFinal,
                    Itinerario = itinerario,
                    TipoEntrega = tipoEntrega,
                    CodigoRoteiro = codigoRoteiro,
                    IncluirDemaisNotasMesmoCliente = incluirDemaisNotasMesmoCliente,
                    QuantidadeDiasRetroagirNotasMesmoCliente = quantidadeDiasRetroagirNotasMesmoCliente,
                };

                // Status and Erro are copied unconditionally below, so a failure reported by the
                // use case reaches the caller without an exception.
                var resultadoUseCase = useCase.Executar(input, context, new ObterDataHoraBD());

                resultado = new ResultadoOperacaoFox
                {
                    Status = resultadoUseCase.Status,
                    Erro = resultadoUseCase.Erro,
                };

                // On any other status Resultado is left unassigned, and the caller only gets the
                // status and error.
                if (resultadoUseCase.Status == StatusOperacao.SUCESSO)
                {
                    // The note number and series are right-trimmed and joined, so "123  " and "1 "
                    // become "123/1". A null number or series would throw here and end up in the
                    // catch. Roteiro becomes, for example, "05 - Centro" when CodigoRoteiro is not
                    // blank, and is empty otherwise. A PrevisaoEntrega of 14:30 splits into its
                    // date at midnight and the text "14:30", and both halves are null when there
                    // is no forecast. The volume, weight and itinerary values keep their nulls.
                    resultado.Resultado = CursorFox.ConverterListaParaCursorFox(resultadoUseCase.Resultado.NotasFiscais.Select(p => new CursorNotaFiscal
                    {
                        Itinerario = p.Itinerario,
                        Filial = p.CodigoFilial,
                        NumeroOrdem = p.NumeroOrdem,
                        NotaFiscal = $"{p.NumeroNota.TrimEnd()}/{p.Serie.TrimEnd()}",
                        Emissao = p.DataEmissao,
                        Cliente = p.NomeCliente,
                        VolumeCD = p.QuantidadeVolumeCD,
                        VolumeLoja = p.QuantidadeVolumeLoja,
                        EnderecoTransbordo = p.EnderecoTransbordo,
                        EnderecoTransbordoAnterior = p.EnderecoTransbordo,
                        ValorNotaFiscal = p.ValorNotaFiscal,
                        Peso = p.PesoTotalMercadorias,
                        Endereco = p.EnderecoEntrega,
                        Bairro = p.BairroEntrega,
                        Cidade = p.CidadeEntrega,
                        Transportadora = p.Transportadora,
                        TransportadoraAnterior = p.Transportadora,
                        Placa = p.Placa,
                        PlacaAnterior = p.Placa,
                        Roteiro = !string.IsNullOrWhiteSpace(p.CodigoRoteiro) ? $"{p.CodigoRoteiro} - {p.Roteiro}" : string.Empty,
                        Motorista = p.Motorista,
                        MotoristaAnterior = p.Motorista,
                        Responsavel = p.ResponsavelEntrega,
                        ResponsavelAnterior = p.ResponsavelEntrega,
                        DataPrevisaoEntrega = p.PrevisaoEntrega?.Date,
                        DataPrevisaoEntregaAnterior = p.PrevisaoEntrega?.Date,
                        HoraPrevisaoEntrega = p.PrevisaoEntrega?.ToString("HH:mm"),
                        HoraPrevisaoEntregaAnterior = p.PrevisaoEntrega?.ToString("HH:mm"),
                        Observacao = p.Observacao,
                        ChaveAcesso = p.ChaveAcesso,
                        CodigoRoteiro = p.CodigoRoteiro,
                        CodigoRoteiroAnterior = p.CodigoRoteiro,
                        DescricaoRoteiro = p.Roteiro,
                        DescricaoRoteiroAnterior = p.Roteiro,
                        CGC = p.CgcCliente,
                        CodigoCliente = p.ClienteOid,
                        TipoPessoaCliente = p.TipoPessoaCliente,
                        PossuiRegimeEntregaDiferenciado = p.PossuiRegimeEntregaDiferenciado ? "S" : "N",
                        NumeroNota = p.NumeroNota,
                        Serie = p.Serie,
                        SimplesRemessaOutrasSaidas = p.NotaFiscalSimplesRemessaOutrasSaidas ? "S" : "N",
                        TransportadoraTerceirizada = p.TransportadoraTerceirizada ? "S" : "N",
                        CpfMotorista = p.CpfMotorista,
                        CpfMotoristaAnterior = p.CpfMotorista,
                        CodigoTransportadora = p.CodigoTransportadora,
                        CodigoTransportadoraAnterior = p.CodigoTransportadora,
                        NumeroPedido = p.NumeroPedido,
                        TipoEntrega = p.TipoEntrega,
                        Vendedor = p.Vendedor,
                        EnderecoEntrega = p.EnderecoCompletoEntrega,
                        ModeloNF = p.ModeloNF
                    }));
                }
            }
            catch (Exception e)
            {
                // Covers the date casts, errors from the context or use case, and null values met
                // during the mapping alike.
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }
            return resultado;
        }
    }
}
