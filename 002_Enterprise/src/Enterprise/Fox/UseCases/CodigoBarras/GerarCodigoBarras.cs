/*
 * Wraps barcode generation for COM callers. Plain int arguments are cast to the use case's enums,
 * the use case runs, and its status and error are copied into a ResultadoOperacaoFox. On success,
 * the binary data and file from the result are added as a private Output record. On failure,
 * Resultado is left unset.
 */
using System;
using System.Runtime.InteropServices;
using Enterprise.UseCases.CodigoBarras;

namespace Enterprise.Fox.UseCases.CodigoBarras;

[ComVisible(true)]
public class GerarCodigoBarras
{
    public ResultadoOperacaoFox Executar(string codigo, int formatoCodigoBarras, int saidaCodigoBarras, 
        int formatoImagem, int largura, int altura)
    {
        try
        {
            var gerarCodigoBarras = new Enterprise.UseCases.CodigoBarras.GerarCodigoBarras();
            // Casting an int to an enum does not check its range, so an int with no matching
            // member reaches the use case as that raw value.
            var input = new Enterprise.UseCases.CodigoBarras.GerarCodigoBarras.Input()
            {
                Codigo = codigo,
                FormatoCodigoBarras = (Enterprise.UseCases.CodigoBarras.GerarCodigoBarras.FormatoCodigoBarras) formatoCodigoBarras,
                SaidaCodigoBarras = (Enterprise.UseCases.CodigoBarras.GerarCodigoBarras.SaidaCodigoBarras) saidaCodigoBarras,
                FormatoImagem = (Enterprise.UseCases.CodigoBarras.GerarCodigoBarras.FormatoImagem) formatoImagem,
                Largura = largura,
                Altura = altura
            };

            var resultadoGerarCodigoBarras = gerarCodigoBarras.Executar(input);

            var resultadoOperacaoFox = new ResultadoOperacaoFox()
            {
                Status = resultadoGerarCodigoBarras.Status,
                Erro = resultadoGerarCodigoBarras.Erro
            };

            // Output is read only on SUCESSO, so a failed run never has its Resultado dereferenced
            // here.
            if (resultadoGerarCodigoBarras.Status == StatusOperacao.SUCESSO)
            {
                resultadoOperacaoFox.Resultado = new Output()
                {
                    Binario = resultadoGerarCodigoBarras.Resultado.Binario,
                    Arquivo = resultadoGerarCodigoBarras.Resultado.Arquivo
                };
            }

            return resultadoOperacaoFox;
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }

    /// <summary>
    /// Output is private, so callers reach Binario and Arquivo only through the object placed in
    /// Resultado.
    /// </summary>
    private record Output
    {
        public byte[] Binario { get; set; }
        public string Arquivo { get; set; }
    }
}
