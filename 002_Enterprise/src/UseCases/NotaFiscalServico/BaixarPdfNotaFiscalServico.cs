/*
 * Downloads the PDF of each listed service invoice for one branch into a directory, using a COM
 * component created by ProgID, and reports which invoices failed. Executar turns the incoming
 * invoice argument into a list and opens a database context. _BaixarNotas then configures the
 * component from branch data and per-branch parameters, synchronizes it, and downloads each
 * invoice into its own file. Any file that fails is logged, recorded with its reason and deleted.
 * The failures come back as a cursor, so one bad invoice does not fail the whole call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using Enterprise.DB;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Parametro;

namespace Enterprise.Fox.UseCases.NotaFiscalServico
{
    /// <summary>
    /// Restricted to Windows because the work depends on Type.GetTypeFromProgID and a COM instance.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class BaixarPdfNotaFiscalServico
    {
        /// <summary>
        /// One row of the returned cursor: the branch code, the invoice number as passed in after
        /// trimming, and the exception message explaining why it was not downloaded.
        /// </summary>
        private record CursorNotasNaoBaixadas
        {
            public string Filial { get; set; }
            public string NFEletronica { get; set; }
            public string Motivo { get; set; }
        }

        public ResultadoOperacaoFox Executar(string filial, string diretorio, ref object numeroNotas)
        {
            try
            {
                using EnterpriseDBContext dbContext = new ObterDBContext().Obter();
                // A plain string is treated as a single invoice; anything else is converted as a
                // Fox array, so "123" becomes a one-element list.
                List<string> notas = numeroNotas is string stringNotas ? new[] { stringNotas }.ToList() : CursorFox.ConverterArrayFoxParaLista<string>(numeroNotas).ToList();

                // False only for setup failures, where the component is missing or synchronization
                // fails; failures of single invoices still reach the success branch.
                if (!_BaixarNotas(filial, diretorio, notas, dbContext, out List<CursorNotasNaoBaixadas> notasNaoBaixadas, out string mensagem))
                {
                    return new ResultadoOperacaoFox { Status = StatusOperacao.ERRO, Erro = new ErroSistema { Mensagem = mensagem } };
                }

                return new ResultadoOperacaoFox
                {
                    Status = StatusOperacao.SUCESSO,
                    Erro = null,
                    Resultado = CursorFox.ConverterListaParaCursorFox(notasNaoBaixadas)
                };
            }
            catch (Exception oExcecao)
            {
                // Any uncaught exception becomes an error result, including a missing branch code
                // or a failure to create the directory.
                return ResultadoOperacaoFox.ObterResultadoExcecao(oExcecao);
            }
        }

        private static bool _BaixarNotas(string filial, string diretorio, List<string> notas, EnterpriseDBContext dbContext, out List<CursorNotasNaoBaixadas> notasNaoBaixadas, out string mensagem)
        {
            notasNaoBaixadas = new();

            // Obtém o tipo de objeto do Manager SaaS da TecnoSpeed
            var tipoManagerTecnoSpeedOActiveX = Type.GetTypeFromProgID("spdManagerClientX.spdNFSeClientX");

            // Se o tipo de objeto não existir, então não tem Manager SaaS instalado
            if (tipoManagerTecnoSpeedOActiveX == null)
            {
                mensagem = @"Componente ""Manager Cliente NFS-e"" da TecnoSpeed não instalado.";
                return false;
            }

            // First throws when no branch has this code, which aborts the call through the catch
            // in Executar.
            int filialOid = dbContext.Filiais.Where(p => p.CodigoFilial == filial).Select(p => p.Oid).First();

            // Cria o objeto do Manager SaaS da TecnoSpeed
            dynamic managerTecnoSpeedOActiveX = Activator.CreateInstance(tipoManagerTecnoSpeedOActiveX);

            // Preenche os parâmetros do Manager SaaS da TecnoSpeed
            managerTecnoSpeedOActiveX.CNPJ = _ObterCnpj(filialOid, dbContext);
            // Each connection setting is read as a parameter of the branch Oid; a missing group,
            // login or password becomes an empty string.
            managerTecnoSpeedOActiveX.Grupo = _ObterParametroNFSeGrupoManagerSaaS(filialOid, dbContext);
            managerTecnoSpeedOActiveX.Login = _ObterParametroNFSeUsuarioManagerSaaS(filialOid, dbContext);
            managerTecnoSpeedOActiveX.Senha = _ObterParametroNFSeSenhaManagerSaaS(filialOid, dbContext);
            managerTecnoSpeedOActiveX.Servidor = _ObterParametroNFSeServidorManagerSaaS(filialOid, dbContext);
            managerTecnoSpeedOActiveX.Porta = _ObterParametroNFSePortaManagerSaaS(filialOid, dbContext);
            managerTecnoSpeedOActiveX.Timeout = _ObterParametroNFSeTempoEsperaManagerSaaS(filialOid, dbContext);
            // HTTPS is always enabled regardless of the parameters.
            managerTecnoSpeedOActiveX.Https = true;

            // An empty string is sent when the branch has no resolvable municipality code.
            managerTecnoSpeedOActiveX.Cidade = _ObterCodigoMunicipioTecnoSpeed(filialOid, dbContext);

            // Inicia a sincronização com o Manager SaaS
            try
            {
                // Must run after every property above is set; downloads are attempted only once
                // this call returns without an exception.
                managerTecnoSpeedOActiveX.SincronizarManager();
            }
            catch (Exception ex)
            {
                new LogFox().Error("Não foi possível fazer conexão com o Manager SaaS da TecnoSpeed. Motivo: " + ex.Message);
                mensagem = "Não foi possível fazer conexão com o Manager SaaS da TecnoSpeed.";
                return false;
            }

            foreach (string numeroNotaFiscal in notas.Select(p => p.Trim()))
            {
                // Checked inside the loop, and the call is outside the per-invoice try, so a
                // failure here ends the whole operation instead of one invoice.
                if (!Directory.Exists(diretorio))
                {
                    Directory.CreateDirectory(diretorio);
                }

                // The name prefixes "00" to the trimmed number, so invoice "123" becomes
                // "00123.pdf" in the target directory.
                string nomeArquivo = Path.Combine(diretorio, "00" + numeroNotaFiscal + ".pdf");

                try
                {
                    // Removing an older copy first ensures the existence and size checks below see
                    // only what this download wrote.
                    if (File.Exists(nomeArquivo))
                    {
                        File.Delete(nomeArquivo);
                    }

                    managerTecnoSpeedOActiveX.DownloadPDFNFSePorNumero(numeroNotaFiscal, nomeArquivo);

                    FileInfo arquivoPdf = new(nomeArquivo);

                    if (!arquivoPdf.Exists)
                    {
                        // Each check throws into the catch below, so the invoice is recorded with
                        // this message as its reason.
                        throw new Exception("Arquivo PDF não encontrado após o download");
                    }

                    if (arquivoPdf.Length == 0)
                    {
                        throw new Exception("Arquivo vazio");
                    }

                    // The component can write an error text instead of a PDF; when the first bytes
                    // are not the PDF marker, the file is read as text.
                    if (!_VerificarArquivoPdfValido(nomeArquivo)) 
                    {
                        string erroTxt = System.IO.File.ReadAllText(nomeArquivo).TrimEnd('\n'); // Primeiro faz a leitura para saber se foi retornado a exceção
                        if (erroTxt.StartsWith("EXCEPTION")) // Se foi lançada uma exceção na DLL 
                        {
                            throw new Exception(erroTxt);
                        }
                    }
                }
                catch (Exception exceptionTecnoSpeed)
                {
                    // Logs the number, the target path and the message for each failed invoice
                    // before the loop moves on.
                    _ = new LogFox().Error(string.Format(@"DownloadPDFNFSePorNumero({0}, ""{1}""): {2}", numeroNotaFiscal, nomeArquivo, exceptionTecnoSpeed.Message));

                    notasNaoBaixadas.Add(new CursorNotasNaoBaixadas() { Filial = filial, NFEletronica = numeroNotaFiscal, Motivo = exceptionTecnoSpeed.Message });

                    // The failed output is removed so it is not left behind looking like a
                    // downloaded invoice.
                    if (File.Exists(nomeArquivo))
                    {
                        File.Delete(nomeArquivo);
                    }
                }
            }

            mensagem = null;
            return true;
        }

        private static string _ObterCnpj(int filialOid, EnterpriseDBContext dbContext)
        {
            // Punctuation is stripped, so "12.345.678/0001-90" becomes "12345678000190"; a null or
            // blank value is returned unchanged.
            string cnpj = dbContext.Filiais.Where(p => p.Oid == filialOid).Select(p => p.Cnpj).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(cnpj))
            {
                return new string(cnpj.Where(char.IsLetterOrDigit).ToArray());
            }

            return cnpj;
        }

        private static string _ObterCodigoMunicipioTecnoSpeed(int filialOid, EnterpriseDBContext dbContext)
        {
            // Uses the branch's first address; with none, cidadeOid is null, the comparison below
            // is false, and an empty string results.
            int? cidadeOid = dbContext.Enderecos.Where(p => p.PessoaOid == filialOid).Select(p => p.CidadeOid).FirstOrDefault();

            if (cidadeOid > 7)
            {
                // The municipality code is the text stored as additional data on the city row
                // under the given definition.
                ObterValorDadoAdicionalOutput oResultado = new ObterValorDadoAdicional().Executar(new ObterValorDadoAdicionalInput { RItem = cidadeOid.Value, RDefinicao = 39750d }, dbContext).RBang();

                if (oResultado != null && !string.IsNullOrWhiteSpace(oResultado.ValorTexto))
                {
                    return oResultado.ValorTexto;
                }
            }

            return string.Empty;
        }

        private static string _ObterParametroNFSeGrupoManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_GRUPO_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor ?? string.Empty;
        }

        private static string _ObterParametroNFSeUsuarioManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_USUARIO_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor ?? string.Empty;
        }

        private static string _ObterParametroNFSeSenhaManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_SENHA_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor ?? string.Empty;
        }

        private static string _ObterParametroNFSeServidorManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            // A missing or blank parameter falls back to the fixed default server host.
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_SERVIDOR_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor is string parametroNFSeServidorManagerSaaS && !string.IsNullOrWhiteSpace(parametroNFSeServidorManagerSaaS) ? parametroNFSeServidorManagerSaaS : "managersaas.tecnospeed.com.br";
        }

        private static int _ObterParametroNFSePortaManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            // A missing or non-numeric value falls back to port 8081.
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_PORTA_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor is string parametroNFSePortaManagerSaaS && int.TryParse(parametroNFSePortaManagerSaaS, out int valor) ? valor : 8081;
        }

        private static int _ObterParametroNFSeTempoEsperaManagerSaaS(int filialOid, EnterpriseDBContext dbContext)
        {
            // A missing or non-numeric value falls back to 40000.
            return new ObterParametros().Executar(new ObterParametroInput { NomeInterno = "NFSE_TEMPO_ESPERA_MANAGER_SAAS", OidItem = filialOid }, dbContext).Resultado?.Valor is string parametroNFSeTempoEsperaManagerSaaS && int.TryParse(parametroNFSeTempoEsperaManagerSaaS, out int valor) ? valor : 40000;
        }

        private static bool _VerificarArquivoPdfValido(string arquivo)
        {
            using FileStream fs = new(arquivo, FileMode.Open, FileAccess.Read, FileShare.Read);
            using BinaryReader bReader = new(fs);
            bReader.BaseStream.Position = 0;
            // Reads up to five bytes; a shorter file yields a shorter array, so the comparison
            // below returns false.
            byte[] fileMarkerArray = bReader.ReadBytes(5);
            return fileMarkerArray.SequenceEqual(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D }); // Código UTF-8, PDF
        }
    }
}
