// SUBSTITUTO (stand-in): SelfColorClient é o cliente da API SelfColor da Suvinil (produto externo, não
// disponível aqui). O original baixa e descriptografa os arquivos CSV de fórmulas, corantes e artigos.
// Este substituto só tem o membro que o caso de uso SincronizarSuvinilAPI chama: quando a variável de
// ambiente SUVINIL_SELFCOLOR_DIR aponta para uma pasta com os CSV já descriptografados (<recurso>.csv),
// copia o arquivo do recurso para o caminho de saída; sem ela, informa que a API Suvinil não está disponível.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Enterprise.UseCases.Tintometrico.Suvinil;

public sealed class SelfColorClient : IDisposable
{
   /// <summary>
   /// Variável de ambiente com a pasta dos CSV que fazem as vezes das respostas da API.
   /// </summary>
   public const string VariavelPastaArquivos = "SUVINIL_SELFCOLOR_DIR";

   /// <summary>
   /// Obtém o recurso (formulas, colorants, articles) já descriptografado e grava em <paramref name="caminhoSaida"/>.
   /// </summary>
   /// <returns>Caminho do arquivo CSV gravado.</returns>
   public Task<string> DownloadAndDecryptAsync(string recurso, string caminhoSaida, bool descriptografar, bool sobrescrever, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      var pasta = Environment.GetEnvironmentVariable(VariavelPastaArquivos);
      if (string.IsNullOrWhiteSpace(pasta))
         throw new InvalidOperationException($"API Suvinil (SelfColor) não disponível neste ambiente: defina {VariavelPastaArquivos} com a pasta dos arquivos CSV.");

      var origem = Path.Combine(pasta, recurso + ".csv");
      if (!File.Exists(origem))
         throw new FileNotFoundException($"Recurso Suvinil [{recurso}] não encontrado.", origem);

      var pastaSaida = Path.GetDirectoryName(caminhoSaida);
      if (!string.IsNullOrEmpty(pastaSaida))
         Directory.CreateDirectory(pastaSaida);

      File.Copy(origem, caminhoSaida, sobrescrever);

      return Task.FromResult(caminhoSaida);
   }

   public void Dispose()
   {
   }
}
