using System;
using System.Threading;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// O fim do processo depois que a aplicação terminou.
    ///
    /// O rasterizador de PDF do Windows (WinRT) deixa threads do sistema vivas que podem segurar
    /// o processo depois do fim do <c>Main</c>. Quando ele foi usado, o encerramento é forçado com
    /// o código de saída; sem ele, o <c>Main</c> simplesmente devolve o código.
    /// </summary>
    public static class EncerramentoDoProcesso
    {
        private static int _rasterizadorUsado;

        /// <summary>O rasterizador do Windows foi usado nesta execução.</summary>
        public static bool RasterizadorUsado => Volatile.Read(ref _rasterizadorUsado) == 1;

        /// <summary>Marca que o rasterizador do Windows foi usado.</summary>
        public static void RegistrarUsoDoRasterizador() => Interlocked.Exchange(ref _rasterizadorUsado, 1);

        /// <summary>Encerra o processo com <paramref name="codigo"/> quando o rasterizador foi usado.</summary>
        public static void Encerrar(int codigo)
        {
            if (RasterizadorUsado)
            {
                Environment.Exit(codigo);
            }
        }
    }
}
