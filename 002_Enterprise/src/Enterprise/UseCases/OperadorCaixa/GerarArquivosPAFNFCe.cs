/*
 * Builds fixed-width ASCII text files for PAF-NFC-e from database listings. Executar picks one of
 * four generators from a type code, and each generator resolves an output directory, deletes any
 * earlier file of the same name, opens a StreamWriter in append mode and calls record writers in a
 * fixed order. Each record writer calls one listing use case, pads each field to a set width and
 * writes one CRLF-terminated line per row. The writers share state through the PAFNFCe object:
 * identification records store the CNPJs that later lines and trailers read, and detail writers
 * store the line counts that the trailers print.
 */
using Enterprise.DB;
using Enterprise.Fox.UseCases;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using GalraRo.Core;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static Enterprise.Utils.FormatarTexto;
using Enterprise.Fox;
namespace Enterprise.UseCases.OperadorCaixa
{
    using Enterprise.Models;

    public partial class GerarArquivosPAFNFCe
    {

        /// <summary>
        /// Reads the per-branch parameter UTILIZAR_DESCRICAO_LONGA_PRODUTOS_POR_FILIAL through
        /// ObterParametros, keyed by the branch oid. It returns true only when the value, once
        /// trimmed, is exactly "S". For example " S " gives true, while "s", "N", a blank value or
        /// a missing result give false.
        /// </summary>
        public bool ObterValorParametroUtilizaDescricaoLongaProdutos(int oidFilial, EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new ObterParametroInput()
            {
                NomeInterno = Parametros.NucleoComercial.Filial.UTILIZAR_DESCRICAO_LONGA_PRODUTOS_POR_FILIAL,
                OidItem = oidFilial
            };

            var retornoConsulta = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

            // IsNullOrWhiteSpace runs first, so Trim is never called on a null value. The
            // comparison with "S" is case-sensitive.
            return !string.IsNullOrWhiteSpace(retornoConsulta?.Valor) && retornoConsulta.Valor.Trim() == "S";
        }

        /// <summary>
        /// Reads EMISSAO_NFCE_REFERENCIA_PRODUTO for the branch. It uses the same rule as the
        /// method above: only a trimmed, upper-case "S" counts as enabled.
        /// </summary>
        public bool ObterValorParametroEmissaoNFCeReferenciaProdutoProdutos(int oidFilial, EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new ObterParametroInput()
            {
                NomeInterno = Parametros.NucleoComercial.Filial.EMISSAO_NFCE_REFERENCIA_PRODUTO,
                OidItem = oidFilial
            };

            var retornoConsulta = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

            return !string.IsNullOrWhiteSpace(retornoConsulta?.Valor) && retornoConsulta.Valor.Trim() == "S";
        }

        /// <summary>
        /// Dispatches on tipoArquivoGerar_PAFNFCe, which must exactly match (case-sensitive) one of
        /// RegPAFNFCe, VdaIdPAFNFCe, ReqExtPAFNFCe or CtrlDAVPAFNFCe. Each branch builds an
        /// identical PAFNFCe parameter and calls its own generator. qualCtrlDAVGerar is read only
        /// by the CtrlDAVPAFNFCe branch. Any other code falls through to a null return instead of a
        /// ResultadoOperacao, so callers must handle null.
        /// </summary>
        public ResultadoOperacao<bool> Executar(string tipoArquivoGerar_PAFNFCe, int oidFilial_PAFNFCe, DateTime dataInicial_PAFNFCe, DateTime dataFinal_PAFNFCe,
            string listaDeProdutos_PAFNFCe, string nomeExecutavel_PAFNFCe, string qualCtrlDAVGerar, string CpfCNPJCliente_PAFNFCe, EnterpriseDBContext dbContext)
        {
            try
            {
                if (tipoArquivoGerar_PAFNFCe == "RegPAFNFCe")
                {
                    // CnpjArquivoPAFNFCe and CaminhoCompletoDoArquivo start empty, and the
                    // generator fills them before any line that needs them is written.
                    // _ObterCodigoDaFilial runs while this object is built. When no FILIALCAD row
                    // matches the oid, reading CodigoFilial on null throws, and the outer catch
                    // turns that into an error result before any file is touched.
                    PAFNFCe ParametroPAFNFCe = new()
                    {
                        CnpjArquivoPAFNFCe = "",
                        OidFilialPAFNFCe = oidFilial_PAFNFCe,
                        DataInicialPAFNFCe = dataInicial_PAFNFCe,
                        DataFinalPAFNFCe = dataFinal_PAFNFCe,
                        ListaDeProdutosPAFNFCe = listaDeProdutos_PAFNFCe,
                        CaminhoCompletoDoArquivo = "",
                        NomeExecutavelPAFNFCe = nomeExecutavel_PAFNFCe,
                        CpfCNPJClientePAFNFCe = CpfCNPJCliente_PAFNFCe,
                        CodigoFilialPAFNFCe = _ObterCodigoDaFilial(oidFilial_PAFNFCe, dbContext).CodigoFilial,
                    };

                    // Exceptions from the generator, such as file I/O, parsing or a query that
                    // throws, are caught here. They are reported as a successful operation whose
                    // Resultado is false, so callers must check Resultado, not only Status, to
                    // know whether the file was produced.
                    try
                    {
                        ResultadoOperacao<bool> retorno = new ResultadoOperacao<bool>()
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = GerarRegistrosPAFNFCe(ParametroPAFNFCe, dbContext),
                            Erro = null,
                        };
                        return retorno;
                    }
                    catch (Exception)
                    {
                        return ResultadoOperacao<bool>.Sucesso(false);
                    }

                }

                // VdaIdPAFNFCe produces the identified-sales file of Z records.
                if (tipoArquivoGerar_PAFNFCe == "VdaIdPAFNFCe")
                {
                    PAFNFCe ParametroPAFNFCe = new()
                    {
                        CnpjArquivoPAFNFCe = "",
                        OidFilialPAFNFCe = oidFilial_PAFNFCe,
                        DataInicialPAFNFCe = dataInicial_PAFNFCe,
                        DataFinalPAFNFCe = dataFinal_PAFNFCe,
                        ListaDeProdutosPAFNFCe = listaDeProdutos_PAFNFCe,
                        CaminhoCompletoDoArquivo = "",
                        NomeExecutavelPAFNFCe = nomeExecutavel_PAFNFCe,
                        CpfCNPJClientePAFNFCe = CpfCNPJCliente_PAFNFCe,
                        CodigoFilialPAFNFCe = _ObterCodigoDaFilial(oidFilial_PAFNFCe, dbContext).CodigoFilial,
                    };


                    // Failures are handled as in the RegPAFNFCe branch: Status stays SUCESSO and
                    // Resultado becomes false.
                    try
                    {
                        ResultadoOperacao<bool> retorno = new ResultadoOperacao<bool>()
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = GerarVendasIdentificadasPAFNFCe(ParametroPAFNFCe, dbContext),
                            Erro = null,
                        };
                        return retorno;
                    }
                    catch (Exception)
                    {
                        return ResultadoOperacao<bool>.Sucesso(false);
                    }

                }

                // ReqExtPAFNFCe produces the external-requests file of W records.
                if (tipoArquivoGerar_PAFNFCe == "ReqExtPAFNFCe")
                {
                    PAFNFCe ParametroPAFNFCe = new()
                    {
                        CnpjArquivoPAFNFCe = "",
                        OidFilialPAFNFCe = oidFilial_PAFNFCe,
                        DataInicialPAFNFCe = dataInicial_PAFNFCe,
                        DataFinalPAFNFCe = dataFinal_PAFNFCe,
                        ListaDeProdutosPAFNFCe = listaDeProdutos_PAFNFCe,
                        CaminhoCompletoDoArquivo = "",
                        NomeExecutavelPAFNFCe = nomeExecutavel_PAFNFCe,
                        CpfCNPJClientePAFNFCe = CpfCNPJCliente_PAFNFCe,
                        CodigoFilialPAFNFCe = _ObterCodigoDaFilial(oidFilial_PAFNFCe, dbContext).CodigoFilial,
                    };


                    // Failures are handled as in the RegPAFNFCe branch.
                    try
                    {
                        ResultadoOperacao<bool> retorno = new ResultadoOperacao<bool>()
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = GerarRequisicoesExternasRegistradasPAFNFCe(ParametroPAFNFCe, dbContext),
                            Erro = null,
                        };
                        return retorno;
                    }
                    catch (Exception)
                    {
                        return ResultadoOperacao<bool>.Sucesso(false);
                    }

                }

                // CtrlDAVPAFNFCe produces the DAV control file of V records, and qualCtrlDAVGerar
                // selects which detail blocks it contains.
                if (tipoArquivoGerar_PAFNFCe == "CtrlDAVPAFNFCe")
                {
                    PAFNFCe ParametroPAFNFCe = new()
                    {
                        CnpjArquivoPAFNFCe = "",
                        OidFilialPAFNFCe = oidFilial_PAFNFCe,
                        DataInicialPAFNFCe = dataInicial_PAFNFCe,
                        DataFinalPAFNFCe = dataFinal_PAFNFCe,
                        ListaDeProdutosPAFNFCe = listaDeProdutos_PAFNFCe,
                        CaminhoCompletoDoArquivo = "",
                        NomeExecutavelPAFNFCe = nomeExecutavel_PAFNFCe,
                        CpfCNPJClientePAFNFCe = CpfCNPJCliente_PAFNFCe,
                        CodigoFilialPAFNFCe = _ObterCodigoDaFilial(oidFilial_PAFNFCe, dbContext).CodigoFilial,
                    };


                    // Failures are handled as in the RegPAFNFCe branch.
                    try
                    {
                        ResultadoOperacao<bool> retorno = new ResultadoOperacao<bool>()
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = ControleDAVPAFNFCe(ParametroPAFNFCe, qualCtrlDAVGerar, dbContext),
                            Erro = null,
                        };
                        return retorno;
                    }
                    catch (Exception)
                    {
                        return ResultadoOperacao<bool>.Sucesso(false);
                    }

                }

                // Reached only when the type code matches none of the four branches.
                return null;
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the generator calls reach this catch, such as a
                // failing branch lookup while the parameter object is built.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        #region GerarRegistrosPAFNFCe

        /// <summary>
        /// Writes the RegistrosPAFNFCe file: a U1 header, then the A2, P2, E2, D2, D3, J1 and J2
        /// blocks. It returns true once the writer closes. The bool results of the block writers
        /// are ignored, so a block whose listing does not succeed is simply absent and the rest of
        /// the file is still written.
        /// </summary>
        private bool GerarRegistrosPAFNFCe(PAFNFCe ParametroPAFNFCe, EnterpriseDBContext dbContext)
        {
            var controleDadosFox = new ControleDadosFox();
            // ObterDiretorioBase is called twice. An empty answer falls back to the system temp
            // folder. A whitespace-only answer passes this test and is dealt with by the Trim
            // checks below.
            string diretorioBase = !string.IsNullOrEmpty(controleDadosFox.ObterDiretorioBase())
            ? controleDadosFox.ObterDiretorioBase()
            : Path.GetTempPath();

            string diretorioDefault;
            var diretorioDefaultParam = new ObterParametroInput()
            {
                NomeInterno = "PAF_NFCE_DIRETORIO_ARQUIVOS_IMPORTACAO",
                OidItem = ParametroPAFNFCe.OidFilialPAFNFCe
            };

            // Looks up the per-branch output directory parameter by its internal name.
            var parametroArquivosImportacao = new ObterParametros().Executar(diretorioDefaultParam, dbContext, true);

            // Resolution order: a non-empty parameter value, trimmed, wins. If the lookup succeeds
            // but the value is empty, the trimmed base directory is used, or the temp folder when
            // the base trims to nothing. If the lookup fails, the same base is used but the last
            // fallback is C:\TEMP. A whitespace-only parameter value trims to empty, and
            // Path.Combine then yields a bare file name relative to the working directory.
            if (parametroArquivosImportacao.Status == StatusOperacao.SUCESSO)
            {
                diretorioDefault = string.IsNullOrEmpty(parametroArquivosImportacao.Resultado.Valor)
                ? diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : Path.GetTempPath()
                : parametroArquivosImportacao.Resultado.Valor.Trim()
                ;
            }
            else
            {
                diretorioDefault = diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : @"C:\TEMP";
            }


            var data_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var data_final = ParametroPAFNFCe.DataFinalPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // Both range dates are formatted as yyyyMMdd with the invariant culture. Rerunning the
            // same range therefore targets the same file name regardless of the machine's locale.
            var NomeArquivoPAFNFCe = $"RegistrosPAFNFCe_{data_inicial}_{data_final}.TXT";

            var pathCompletoArquivo = Path.Combine(diretorioDefault, NomeArquivoPAFNFCe);

            // File.Delete does not throw when the file is absent, but it throws when the directory
            // does not exist. Combined with the append-mode writer below, this makes every run
            // start from an empty file.
            File.Delete(pathCompletoArquivo);

            ParametroPAFNFCe.CaminhoCompletoDoArquivo = pathCompletoArquivo;

            using StreamWriter sw = new StreamWriter(ParametroPAFNFCe.CaminhoCompletoDoArquivo, true, Encoding.ASCII);

            // The using declaration disposes the writer even when a block writer throws, and the
            // ASCII encoder writes any non-ASCII character as '?'. U1 must run first: it returns
            // the padded branch CNPJ, which becomes CnpjArquivoPAFNFCe and prefixes every P2, E2,
            // D2, J1 and J2 line. If U1 writes nothing, that prefix is empty and those lines are
            // 14 characters shorter.
            ParametroPAFNFCe.CnpjArquivoPAFNFCe = GerarRegistros_U1(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_A2(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_P2(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_E2(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_D2(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_D3(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_J1(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_J2(ParametroPAFNFCe, sw, dbContext);

            // The explicit Close flushes the file before returning true. The later disposal by the
            // using declaration has nothing left to do.
            sw.Close();
            return true;
        }

        /// <summary>
        /// Writes one U1 line per branch returned by PAFNFCeListarFiliaisComRazaoSocial. Each line
        /// holds the CNPJ as digits left-padded with zeros to 14, the state and municipal
        /// registrations as digits right-padded with spaces to 14, and the upper-cased company name
        /// padded to 50. It returns the padded CNPJ of the last branch written, or an empty string
        /// when the listing fails or returns nothing.
        /// </summary>
        private string GerarRegistros_U1(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var cnpjCNPJEmpresa = new PAFNFCeListarFiliaisComRazaoSocial().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, dbContext);

            string retorno = "";

            if (cnpjCNPJEmpresa.Status == StatusOperacao.SUCESSO)
            {
                // Declaracao função anônima
                cnpjCNPJEmpresa.Resultado.Filiais.ForEach(PAFNFCeListarFiliaisComRazaoSocialOutput =>
                {
                    // Null registrations are replaced by empty strings before the digit filter,
                    // and they reach the line as 14 spaces.
                    string IEstadual = string.IsNullOrEmpty(PAFNFCeListarFiliaisComRazaoSocialOutput.InscricaoEstadual) ? string.Empty : PAFNFCeListarFiliaisComRazaoSocialOutput.InscricaoEstadual;
                    string IMunicipal = string.IsNullOrEmpty(PAFNFCeListarFiliaisComRazaoSocialOutput.InscricaoMunicipal) ? string.Empty : PAFNFCeListarFiliaisComRazaoSocialOutput.InscricaoMunicipal;

                    // Captured by the lambda and overwritten on each row, so when several branches
                    // are listed the last one's CNPJ is returned.
                    retorno = RemoverCaracteresNaoNumericos(PAFNFCeListarFiliaisComRazaoSocialOutput.Cnpj).PadLeft(14, '0');

                    // PadRight and PadLeft only widen and never truncate, so a company name over
                    // 50 characters makes the line longer. In the other records the same overflow
                    // shifts every later column.
                    String str = "U1" +
                                 RemoverCaracteresNaoNumericos(PAFNFCeListarFiliaisComRazaoSocialOutput.Cnpj).PadLeft(14, '0') +
                                 RemoverCaracteresNaoNumericos(IEstadual).PadRight(14, ' ') +
                                 RemoverCaracteresNaoNumericos(IMunicipal).PadRight(14, ' ') +
                                 PAFNFCeListarFiliaisComRazaoSocialOutput.RazaoSocial.ToUpper().PadRight(50, ' ') +
                                 "\r\n";

                    sw.Write(str);
                }
                );

            }


            return retorno;

        }

        /// <summary>
        /// Writes A2 payment lines for the branch code and date range after merging the rows from
        /// PAFNFCeListarMeiosDePagamento in memory. Rows are grouped by emission date, Documento,
        /// the derived document code, the customer CPF/CNPJ and the note number, and their
        /// ValorNotaFiscal values are summed. Groups keep the order in which they first appear. It
        /// returns true whenever the listing succeeds, even if the listing is empty.
        /// </summary>
        private bool GerarRegistros_A2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var pagamentosMoedas = new PAFNFCeListarMeiosDePagamento().Executar(ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            bool retorno = false;

            if (pagamentosMoedas.Status == StatusOperacao.SUCESSO)
            {

                var dadosAgrupados = new List<MeiosDePagamentoOutput>();

                pagamentosMoedas.Resultado.MeiosPagto.ForEach(registroMeioPagamento =>
                {
                    // CPF/CNPJ and note number stay empty for taxed notes. All taxed payments with
                    // the same date, Documento and model therefore fall into one group, whatever
                    // the customer or note.
                    string codigoDocumento = string.Empty;
                    string cpfCnpj = string.Empty;
                    string numNota = string.Empty;

                    // Condição se for Nota Não Tributada	
                    if (registroMeioPagamento.NaoTributado == 1)
                    {
                        // Code '3' marks a non-taxed note. Only this case carries the note number
                        // and, when the customer document is present, that document as digits
                        // left-padded to 14.
                        codigoDocumento = "3";
                        numNota = registroMeioPagamento.NumNota;

                        if (!string.IsNullOrEmpty(registroMeioPagamento.CPFCNPJCliente))
                        {
                            cpfCnpj = RemoverCaracteresNaoNumericos(registroMeioPagamento.CPFCNPJCliente).PadLeft(14, '0');
                        }
                    }
                    else
                    {
#pragma warning disable MU3026
                        // Condição se for Nota Modelo 55
                        if (registroMeioPagamento.ModeloNF == "55")
                        {
                            // Model '55' gives code '2' and model '65' gives code '1'. Any other
                            // model leaves the code empty, and it still groups and is written as
                            // an empty field, which shortens the line by one character.
                            codigoDocumento = "2";
                        }
                        // Condição se for Nota NFC-e
                        if (registroMeioPagamento.ModeloNF == "65")
                        {
                            codigoDocumento = "1";
                        }
#pragma warning restore MU3026
                    }

                    // Linear search over the groups built so far, so the cost grows with the
                    // number of rows times the number of groups.
                    var dadoAgrupado = dadosAgrupados.Find(dadoAgrupado => dadoAgrupado.DataEmissaoNF == registroMeioPagamento.DataEmissaoNF &&
                        dadoAgrupado.Documento == registroMeioPagamento.Documento &&
                        dadoAgrupado.CodigoDocumento == codigoDocumento &&
                        dadoAgrupado.CPFCNPJCliente == cpfCnpj &&
                        dadoAgrupado.NumNota == numNota);

                    if (dadoAgrupado != null)
                    {
                        // Example: two rows with the same key carrying 10.50 and 4.25 become one
                        // group of 14.75. The return ends only this ForEach iteration, not the
                        // method.
                        dadoAgrupado.ValorNotaFiscal += registroMeioPagamento.ValorNotaFiscal;
                        return;
                    }

                    // Fields outside the grouping key, such as ModeloNF, Serie, OidTipoDocumento,
                    // OidCliente and AdministradoraCartao, are taken from the first row of each
                    // group.
                    dadoAgrupado = new MeiosDePagamentoOutput
                    {
                        DataEmissaoNF = registroMeioPagamento.DataEmissaoNF,
                        CodigoDocumento = codigoDocumento,
                        ModeloNF = registroMeioPagamento.ModeloNF,
                        NumNota = numNota,
                        Serie = registroMeioPagamento.Serie,
                        OidTipoDocumento = registroMeioPagamento.OidTipoDocumento,
                        Documento = registroMeioPagamento.Documento,
                        OidCliente = registroMeioPagamento.OidCliente,
                        AdministradoraCartao = registroMeioPagamento.AdministradoraCartao,
                        CPFCNPJCliente = cpfCnpj,
                        NaoTributado = registroMeioPagamento.NaoTributado,
                        ValorNotaFiscal = registroMeioPagamento.ValorNotaFiscal
                    };

                    dadosAgrupados.Add(dadoAgrupado);
                });

                dadosAgrupados.ForEach(registroDadosAgrupados =>
                {
                    // The date is formatted as yyyyMMdd with the invariant culture.
                    var data_emissao_nf = registroDadosAgrupados.DataEmissaoNF.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a formatação sem decimal do Valor da Nota Fiscal
                    string ValorNotaFiscalFormatado = (registroDadosAgrupados.ValorNotaFiscal * 100).ToInt32().ToString();

                    // The amount was scaled by 100 to whole cents before ToInt32. For example
                    // 14.75 becomes 1475, which fills the 12-character field as 000000001475.
                    String str = "";

                    // Columns are A2, the date, Documento upper-cased and padded to 25, the
                    // one-character code, the amount in 12, the CPF/CNPJ in 14 and the note number
                    // in 10. The CPF/CNPJ is right-padded with zeros, so an empty one becomes
                    // fourteen zeros while a 14-digit one is unchanged. The note number is
                    // left-padded with zeros, so an empty one becomes ten zeros.
                    str = "A2" +
                        data_emissao_nf +
                        registroDadosAgrupados.Documento.ToUpper().PadRight(25, ' ') +
                        registroDadosAgrupados.CodigoDocumento +
                        ValorNotaFiscalFormatado.PadLeft(12, '0') +
                        registroDadosAgrupados.CPFCNPJCliente.Trim().PadRight(14, '0') +
                        registroDadosAgrupados.NumNota.Trim().PadLeft(10, '0') +
                        "\r\n";
                    sw.Write(str);
                });

                retorno = true;

            }

            return retorno;
        }

        /// <summary>
        /// Reads APURA_IPI_APENAS_IMPORTACAO_DIRETA for the branch and returns true only for a
        /// trimmed, upper-case "S". P2 calls it once for each item that qualifies, so each such
        /// item triggers another parameter query.
        /// </summary>
        private bool ObterValorParametroApuraIPINaVenda(int oidFilial, EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new ObterParametroInput()
            {
                NomeInterno = Parametros.NucleoComercial.Filial.APURA_IPI_APENAS_IMPORTACAO_DIRETA,
                OidItem = oidFilial
            };

            var retornoConsulta = new ObterParametros().Executar(obterParametroInput, dbContext, true).RBang();

            return !string.IsNullOrWhiteSpace(retornoConsulta?.Valor) && retornoConsulta.Valor.Trim() == "S";
        }

        /// <summary>
        /// Writes one P2 line per product from PAFNFCeListarMercadoriasServicos, filtered by branch
        /// oid and ListaDeProdutosPAFNFCe. Each line starts with the CNPJ stored by U1, so this
        /// writer must run after U1.
        /// </summary>
        private bool GerarRegistros_P2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {

            var mercadorias = new PAFNFCeListarMercadoriasServicos().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.ListaDeProdutosPAFNFCe, dbContext);

            bool retorno = false;

            if (mercadorias.Status == StatusOperacao.SUCESSO)
            {

                mercadorias.Resultado.MercadoriasServicos.ForEach(registroMercadorias =>
                {

                    decimal registroMercadoriasValorUnitarioOperacao;

                    registroMercadoriasValorUnitarioOperacao = default(decimal);

                    // Convert.ToDecimal turns the unit value into a decimal before any IPI
                    // arithmetic.
                    registroMercadoriasValorUnitarioOperacao = Convert.ToDecimal(registroMercadorias.ValorUnitarioOperacao);

                    // IPI is added only for items with origin "I", a positive IPI rate and the
                    // branch parameter enabled. Because && short-circuits, the parameter is
                    // queried only for items that pass the first two tests. Example: 100.00 at 10%
                    // gives 100.00 + 100.00 × 10 / 100 = 110.00, written as 11000 left-padded to
                    // 14.
                    if (registroMercadorias.OrigemProduto == "I" && registroMercadorias.PercentualIPI > decimal.Zero && ObterValorParametroApuraIPINaVenda(ParametroPAFNFCe.OidFilialPAFNFCe, dbContext))
                    {
                        registroMercadoriasValorUnitarioOperacao = (Convert.ToDecimal(registroMercadorias.ValorUnitarioOperacao) +
                                                                   ((Convert.ToDecimal(registroMercadorias.ValorUnitarioOperacao) * registroMercadorias.PercentualIPI) / 100));
                    }

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string ValorUnitarioOperacaoFormatado = (registroMercadoriasValorUnitarioOperacao * 100).ToInt32().ToString();

                    // The ICMS rate is multiplied by the float 100: 18 becomes 1800 and fills its
                    // 4-character field, while 7 becomes 700 and is written as 0700.
                    string AliquotaICMSFormatado = (registroMercadorias.AliquotaICMS * 100f).ToInt32().ToString();

                    String str = "";

                    // The product code is cut to its first 14 characters before padding, and it is
                    // the only field here that is truncated. Any other field that is too long
                    // overflows its width and shifts the columns after it. The description passes
                    // through RemoverCaracteresEspeciaisEAcentos, is upper-cased and padded to 50,
                    // and the unit value closes the line in 14 characters.
                    str = "P2" + ParametroPAFNFCe.CnpjArquivoPAFNFCe +
                          registroMercadorias.CodigoProduto.ToUpper().Substring(0, Math.Min(14, registroMercadorias.CodigoProduto.Length)).PadRight(14, ' ') +
                          registroMercadorias.CodigoCEST.ToUpper().PadRight(7, ' ') +
                          registroMercadorias.CodigoNCM.ToUpper().PadRight(8, ' ') +
                          RemoverCaracteresEspeciaisEAcentos(registroMercadorias.DescricaoProduto).ToUpper().PadRight(50, ' ') +
                          registroMercadorias.UnidadeProduto.ToUpper().PadRight(6, ' ') +
                          registroMercadorias.IAT.ToUpper().PadRight(1, ' ') +
                          registroMercadorias.IPPT.ToUpper().PadRight(1, ' ') +
                          registroMercadorias.SituacaoTributaria.ToUpper().PadRight(1, ' ') +
                          AliquotaICMSFormatado.PadLeft(4, '0') +
                          ValorUnitarioOperacaoFormatado.PadLeft(14, '0') +
                          "\r\n";
                    sw.Write(str);
                });

                retorno = true;
            }


            return retorno;


        }

        /// <summary>
        /// Writes one E2 stock line per item from PAFNFCeListarItensEstoque, queried by branch oid,
        /// branch code, date range and product list. Each line is prefixed by the CNPJ stored by
        /// U1.
        /// </summary>
        private bool GerarRegistros_E2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var estoqueItens = new PAFNFCeListarItensEstoque().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, ParametroPAFNFCe.ListaDeProdutosPAFNFCe, dbContext);

            bool retorno = false;

            if (estoqueItens.Status == StatusOperacao.SUCESSO)
            {

                estoqueItens.Resultado.ItensEstoque.ForEach(registroItens =>
                {

                    // Declaração da variável para receber a formatação sem decimal da Quantidade em Estoque
                    string QuantidadeEstoqueFormatado = (registroItens.QuantidadeEstoque * 1000).ToInt32().ToString();

                    // Declaração da variável para receber a data do Estoque
                    var data_estoque = System.DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a data final
                    var data_final = ParametroPAFNFCe.DataFinalPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // The quantity uses three implied decimals: 5.5 × 1000 gives 5500, written as
                    // 000005500 in a 9-character field. The first date is the generation day, read
                    // from the clock for each row. The second date is the end of the requested
                    // range.
                    String str = "";

                    // MensuraEstoque is written as it comes, without upper-casing, and is padded
                    // to one character.
                    str = "E2" + ParametroPAFNFCe.CnpjArquivoPAFNFCe +
                          registroItens.CodigoProduto.ToUpper().Substring(0, Math.Min(14, registroItens.CodigoProduto.Length)).PadRight(14, ' ') +
                          registroItens.CodigoCEST.ToUpper().PadRight(7, ' ') +
                          registroItens.CodigoNCM.ToUpper().PadRight(8, ' ') +
                          RemoverCaracteresEspeciaisEAcentos(registroItens.DescricaoProduto).ToUpper().PadRight(50, ' ') +
                          registroItens.UnidadeProduto.ToUpper().PadRight(6, ' ') +
                          registroItens.MensuraEstoque.PadRight(1, ' ') +
                          QuantidadeEstoqueFormatado.PadLeft(9, '0') +
                          data_estoque +
                          data_final +
                          "\r\n";
                    sw.Write(str);
                });

                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Writes one D2 line per DAV from PAFNFCeListarDAVEmitidos for the branch code and range.
        /// QuantidadeCancelamentoFormatado holds ValorDAV in cents: 123.45 gives 12345, padded to 8
        /// as 00012345. Values above 999999.99 therefore overflow the field.
        /// </summary>
        private bool GerarRegistros_D2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var davEmitidos = new PAFNFCeListarDAVEmitidos().Executar(ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            bool retorno = false;

            if (davEmitidos.Status == StatusOperacao.SUCESSO)
            {

                davEmitidos.Resultado.DavEmitidos.ForEach(registroDavEmitidos =>
                {

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string QuantidadeCancelamentoFormatado = (registroDavEmitidos.ValorDAV * 100).ToInt32().ToString();

                    // The DAV date is formatted as yyyyMMdd with the invariant culture.
                    var data_emissao_dav = registroDavEmitidos.DataDAV.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    String str = "";

                    // After the CNPJ come the DAV number padded to 13, the date, the cleaned title
                    // padded to 30, the value in 8, the cleaned customer name padded to 40 and the
                    // customer document as digits left-padded with zeros to 14.
                    str = "D2" + ParametroPAFNFCe.CnpjArquivoPAFNFCe +
                          registroDavEmitidos.NumeroDAV.ToUpper().PadRight(13, ' ') +
                          data_emissao_dav +
                          RemoverCaracteresEspeciaisEAcentos(registroDavEmitidos.TituloDAV).ToUpper().PadRight(30, ' ') +
                          QuantidadeCancelamentoFormatado.PadLeft(8, '0') +
                          RemoverCaracteresEspeciaisEAcentos(registroDavEmitidos.NomeClienteDAV).ToUpper().PadRight(40, ' ') +
                          RemoverCaracteresNaoNumericos(registroDavEmitidos.CPFCNPJDAV).PadLeft(14, '0') +
                          "\r\n";

                    sw.Write(str);

                });

                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Writes D3 item lines for the DAVs listed by PAFNFCeListarDocumentoAuxiliarDeVenda for
        /// the branch and range. Unlike its neighbours, it has no CNPJ prefix and does not depend
        /// on U1 having run.
        /// </summary>
        private bool GerarRegistros_D3(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var docAuxVenda = new PAFNFCeListarDocumentoAuxiliarDeVenda().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            bool retorno = false;

            if (docAuxVenda.Status == StatusOperacao.SUCESSO)
            {

                docAuxVenda.Resultado.DocAuxiliar.ForEach(registroDocAuxiliar =>
                {

                    // Declaração da variável para receber a formatação sem decimal da Quantidade do Produto
                    string QuantidadeFormatado = (registroDocAuxiliar.Quantidade * 100).ToInt32().ToString();

                    // Declaração da variável para receber a formatação sem decimal do Valor do Produto
                    string ValorUnitarioFormatado = (registroDocAuxiliar.ValorUnitario * 100).ToInt32().ToString();

                    // Declaração da variável para receber a formatação sem decimal da Aliquota do ICMS
                    string AliquotaICMSFormatado = (registroDocAuxiliar.AliquotaICMS * 100).ToInt32().ToString();

                    // Quantity, unit value and ICMS rate were each scaled by 100. For example a
                    // quantity of 2.5 becomes 250, written as 0000250 in 7 characters.
                    var data_emissao_dav = registroDocAuxiliar.DataDAV.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // IAT and IPPT are the same fixed values, '3' and '2', on every D3 line.
                    String IAT = "3";
                    String IPPT = "2";

                    String str = "";
                    // NumeroItem, unit and the tax situation are written without cleaning. The
                    // description is cleaned, upper-cased and padded to 100, and the cancellation
                    // flag is padded to one character.
                    str = "D3" + registroDocAuxiliar.NumeroDAV.PadRight(13, ' ') +
                        data_emissao_dav +
                        registroDocAuxiliar.NumeroItem.PadRight(3, ' ') +
                        registroDocAuxiliar.CodigoProduto.ToString().PadRight(14, ' ') +
                        RemoverCaracteresEspeciaisEAcentos(registroDocAuxiliar.DescricaoProduto).ToUpper().PadRight(100, ' ') +
                        QuantidadeFormatado.PadLeft(7, '0') +
                        registroDocAuxiliar.UnidadeProduto.ToUpper().PadRight(3, ' ') +
                        ValorUnitarioFormatado.PadLeft(14, '0') +
                        registroDocAuxiliar.SituacaoTributaria.PadRight(1, ' ') +
                        AliquotaICMSFormatado.PadLeft(4, '0') +
                        registroDocAuxiliar.IndicadorCancelamento.PadRight(1, ' ') +
                        IAT.PadRight(1, ' ') +
                        IPPT.PadRight(1, ' ') +
                        "\r\n";
                    sw.Write(str);
                });

                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Writes one J1 line per note from PAFNFCeListarNotasFiscaisEmitidas, with totals in
        /// cents. Example: subtotal 50.00, discount 5.00, no surcharge and net 45.00 give
        /// 00000000005000, 0000000000500, 'V', thirteen zeros, a space, and then 00000000004500.
        /// </summary>
        private bool GerarRegistros_J1(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var nfVendas = new PAFNFCeListarNotasFiscaisEmitidas().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            bool retorno = false;

            if (nfVendas.Status == StatusOperacao.SUCESSO)
            {

                nfVendas.Resultado.NFVendas.ForEach(registroNFVenda =>
                {
                    var data_emissao_nf = registroNFVenda.DataEmissaoNF.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a formatação sem decimal do Subtotal
                    string SubTotalDaNotaFormatado = (registroNFVenda.SubTotalDaNota * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Desconto
                    string DescontoDaNotaFormatado = (registroNFVenda.DescontoDaNota * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Total Liquido
                    string ValorTotalLiquidoFormatado = (registroNFVenda.ValorTotalLiquido * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Valor do Acréscimo
                    string ValorAcrescimoFormatado = (registroNFVenda.ValorAcrescimo * 100).ToInt32().ToString();

                    // The indicator is 'V' only when the amount is above zero. Otherwise the empty
                    // string pads to a single space.
                    string ValorDescontoIndicador = "";

                    if (registroNFVenda.DescontoDaNota > decimal.Zero)
                    {
                        ValorDescontoIndicador = "V";
                    }

                    string ValorAcrescimoIndicador = "";

                    if (registroNFVenda.ValorAcrescimo > decimal.Zero)
                    {
                        ValorAcrescimoIndicador = "V";
                    }

                    // Declaração da variável com o CPF/CNPJ
                    string cpfCnpjClienteDaNota = registroNFVenda.CpfCnpjDoClienteDaNota;

                    // A null customer document is replaced by an empty string so the digit filter
                    // and left padding always receive a string.
                    if (string.IsNullOrEmpty(cpfCnpjClienteDaNota))
                    {
                        cpfCnpjClienteDaNota = "";
                    }

                    cpfCnpjClienteDaNota = RemoverCaracteresNaoNumericos(cpfCnpjClienteDaNota).PadLeft(14, '0');

                    String str = "";
                    // After the amounts come the emission type padded to 1, the access key to 44,
                    // the note number left-padded with zeros to 10, the series to 3 and the
                    // 14-character customer document.
                    str = "J1" + ParametroPAFNFCe.CnpjArquivoPAFNFCe +
                        data_emissao_nf +
                        SubTotalDaNotaFormatado.PadLeft(14, '0') +
                        DescontoDaNotaFormatado.PadLeft(13, '0') +
                        ValorDescontoIndicador.PadRight(1, ' ') +
                        ValorAcrescimoFormatado.PadLeft(13, '0') +
                        ValorAcrescimoIndicador.PadRight(1, ' ') +
                        ValorTotalLiquidoFormatado.PadLeft(14, '0') +
                        registroNFVenda.TipoEmissaoDaNota.ToString().Trim().PadRight(1, ' ') +
                        registroNFVenda.ChaveDeAcessoDaNota.ToString().Trim().PadRight(44, ' ') +
                        registroNFVenda.NumeroNota.ToString().Trim().PadLeft(10, '0') +
                        registroNFVenda.SerieNota.ToString().Trim().PadRight(3, ' ') +
                        cpfCnpjClienteDaNota +
                        "\r\n";
                    sw.Write(str);
                });

                retorno = true;
            }
            return retorno;
        }

        /// <summary>
        /// Writes one J2 item line per row of PAFNFCeListarNFCeEmitidasContingencia for the branch
        /// and range. Each line is prefixed by the CNPJ stored by U1.
        /// </summary>
        private bool GerarRegistros_J2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var nfcContigenciaVendas = new PAFNFCeListarNFCeEmitidasContingencia().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            bool retorno = false;

            if (nfcContigenciaVendas.Status == StatusOperacao.SUCESSO)
            {

                nfcContigenciaVendas.Resultado.NFContingencia.ForEach(registroNFContingencia =>
                {
                    // The emission date is formatted as yyyyMMdd with the invariant culture.
                    var data_emissao_nf = registroNFContingencia.DataEmissaoNF.ToString("yyyyMMdd", CultureInfo.InvariantCulture);


                    // Declaração da variável para receber o número do item
                    string NumeroItemFormatado = int.Parse(registroNFContingencia.NumeroItem).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal da quantidade do item
                    string SubTotalItemFormatado = (registroNFContingencia.Quantidade * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Valor Unitário
                    string ValorUnitarioFormatado = (registroNFContingencia.ValorUnitario * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Valor do Desconto
                    string ValorDescontoItemFormatado = (registroNFContingencia.ValorDesconto * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Valor do Acréscimo
                    string ValorAcrescimoItemFormatado = (registroNFContingencia.ValorAcrescimo * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal do Total da Nota
                    string TotalLiquidoFormatado = (registroNFContingencia.TotalLiquido * 100).ToInt32().ToString();
                    // Declaração da variável para receber a formatação sem decimal da Aliquota do ICMS
                    string ALiquotaICMSFormatado = (registroNFContingencia.AliquotaICMS * 100).ToInt32().ToString();

                    // NumeroItem was parsed as an int, so '007' is written as '7', and a
                    // non-numeric value throws FormatException, which Executar reports as
                    // Resultado false. The tax situation depends on the two characters after the
                    // first one in CodigoTributario. '00' or '20' give 'T' plus the scaled rate,
                    // '60' gives 'F', '40' gives 'I', and anything else keeps 'N'. Example: '000'
                    // with rate 18 gives T1800. A code shorter than three characters makes
                    // Substring throw.
                    String SituacaoTributaria = "N";
                    if (registroNFContingencia.CodigoTributario.Substring(1, 2) == "00" || registroNFContingencia.CodigoTributario.Substring(1, 2) == "20") SituacaoTributaria = "T" + ALiquotaICMSFormatado.ToString();
#pragma warning disable MU3026
                    if (registroNFContingencia.CodigoTributario.Substring(1, 2) == "60") SituacaoTributaria = "F";
                    if (registroNFContingencia.CodigoTributario.Substring(1, 2) == "40") SituacaoTributaria = "I";
#pragma warning restore MU3026

                    // IAT and IPPT are fixed at '3' and '2' on every J2 line, as in D3.
                    String IAT = "3";
                    String IPPT = "2";

                    String str = "";
                    // Unlike J1, the unit value, discount and surcharge use 8-character fields
                    // here, and the net total uses 14. The description is trimmed and padded to
                    // 100 but not cleaned or upper-cased, and the tax situation is padded to 7.
                    str = "J2" + ParametroPAFNFCe.CnpjArquivoPAFNFCe +
                        data_emissao_nf +
                        NumeroItemFormatado.ToString().Trim().PadRight(3, ' ') +
                        registroNFContingencia.CodigoProduto.ToString().Trim().PadRight(14, ' ') +
                        registroNFContingencia.DescricaoProduto.ToString().Trim().PadRight(100, ' ') +
                        SubTotalItemFormatado.PadLeft(7, '0') +
                        registroNFContingencia.UnidadeProduto.ToString().Trim().PadRight(3, ' ') +
                        ValorUnitarioFormatado.PadLeft(8, '0') +
                        ValorDescontoItemFormatado.PadLeft(8, '0') +
                        ValorAcrescimoItemFormatado.PadLeft(8, '0') +
                        TotalLiquidoFormatado.PadLeft(14, '0') +
                        SituacaoTributaria.PadRight(7, ' ') +
                        IAT.PadRight(1, ' ') +
                        IPPT.PadRight(1, ' ') +
                        registroNFContingencia.NumeroNota.ToString().Trim().PadLeft(10, '0') +
                        registroNFContingencia.SerieNota.ToString().Trim().PadRight(3, ' ') +
                        registroNFContingencia.ChaveDeAcessoNFe.ToString().Trim().PadRight(44, ' ') +
                        "\r\n";
                    sw.Write(str);
                });

                retorno = true;
            }

            return retorno;
        }

        #endregion

        #region GerarVendasIdentificadasPAFNFCe

        /// <summary>
        /// Writes the VendasIdentificadas file: Z1 from the shared identification writer, then Z2
        /// and Z3, the Z4 totals and the Z9 trailer. The output directory is resolved by the same
        /// three-way rule as in GerarRegistrosPAFNFCe.
        /// </summary>
        private bool GerarVendasIdentificadasPAFNFCe(PAFNFCe ParametroPAFNFCe, EnterpriseDBContext dbContext)
        {

            var controleDadosFox = new ControleDadosFox();
            string diretorioBase = !string.IsNullOrEmpty(controleDadosFox.ObterDiretorioBase())
            ? controleDadosFox.ObterDiretorioBase()
            : Path.GetTempPath();

            string diretorioDefault;
            var diretorioDefaultParam = new ObterParametroInput()
            {
                NomeInterno = "PAF_NFCE_DIRETORIO_ARQUIVOS_IMPORTACAO",
                OidItem = ParametroPAFNFCe.OidFilialPAFNFCe
            };

            var parametroArquivosImportacao = new ObterParametros().Executar(diretorioDefaultParam, dbContext, true);

            if (parametroArquivosImportacao.Status == StatusOperacao.SUCESSO)
            {
                diretorioDefault = string.IsNullOrEmpty(parametroArquivosImportacao.Resultado.Valor)
                ? diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : Path.GetTempPath()
                : parametroArquivosImportacao.Resultado.Valor.Trim()
                ;
            }
            else
            {
                diretorioDefault = diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : @"C:\TEMP";
            }


            var ano_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.Year.ToString();
            var mes_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.Month.ToString().PadLeft(2, '0');
            var ano_final = ParametroPAFNFCe.DataFinalPAFNFCe.Year.ToString();
            var mes_final = ParametroPAFNFCe.DataFinalPAFNFCe.Month.ToString().PadLeft(2, '0');
            // The name uses only month and year, with the month padded to two digits, for example
            // VendasIdentificadas_03YYYY_04YYYY.TXT. Two ranges within the same months therefore
            // share a file name, and the later run replaces the earlier file.
            var NomeArquivoPAFNFCe = $"VendasIdentificadas_{mes_inicial}{ano_inicial}_{mes_final}{ano_final}.TXT";
            var pathCompletoArquivo = Path.Combine(diretorioDefault, NomeArquivoPAFNFCe);

            File.Delete(pathCompletoArquivo);

            ParametroPAFNFCe.CaminhoCompletoDoArquivo = pathCompletoArquivo;

            // The writer opens in append mode, but the delete above leaves no earlier file to
            // append to.
            StreamWriter sw = new StreamWriter(ParametroPAFNFCe.CaminhoCompletoDoArquivo, true, Encoding.ASCII);

            // Order matters: Z2 stores the developer CNPJ and Z4 stores its line count, and Z9
            // reads both.
            ParametroPAFNFCe.CnpjArquivoPAFNFCe = GerarRegistros_Z1(ParametroPAFNFCe, "Z", sw, dbContext);
            ParametroPAFNFCe.CNPJDesenvolvedoraPAFNFCe = GerarRegistros_Z2(ParametroPAFNFCe, "Z", sw, dbContext);
            ParametroPAFNFCe.QuantidadeRegistrosTipoZ4 = GerarRegistros_Z4(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_Z9(ParametroPAFNFCe, sw, dbContext);

            sw.Close();
            return true;
        }

        #endregion

        #region GerarRequisicoesExternasRegistradasPAFNFCe

        /// <summary>
        /// Writes the RequisicoesExternas file. The shared header writers run with prefix "W" to
        /// give W1, W2 and W3, followed by the W4 detail lines and a W5 trailer built from the W4
        /// count and the developer CNPJ.
        /// </summary>
        private bool GerarRequisicoesExternasRegistradasPAFNFCe(PAFNFCe ParametroPAFNFCe, EnterpriseDBContext dbContext)
        {
            var controleDadosFox = new ControleDadosFox();
            string diretorioBase = !string.IsNullOrEmpty(controleDadosFox.ObterDiretorioBase())
            ? controleDadosFox.ObterDiretorioBase()
            : Path.GetTempPath();

            string diretorioDefault;
            var diretorioDefaultParam = new ObterParametroInput()
            {
                NomeInterno = "PAF_NFCE_DIRETORIO_ARQUIVOS_IMPORTACAO",
                OidItem = ParametroPAFNFCe.OidFilialPAFNFCe
            };

            var parametroArquivosImportacao = new ObterParametros().Executar(diretorioDefaultParam, dbContext, true);

            if (parametroArquivosImportacao.Status == StatusOperacao.SUCESSO)
            {
                diretorioDefault = string.IsNullOrEmpty(parametroArquivosImportacao.Resultado.Valor)
                ? diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : Path.GetTempPath()
                : parametroArquivosImportacao.Resultado.Valor.Trim()
                ;
            }
            else
            {
                diretorioDefault = diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : @"C:\TEMP";
            }


            var data_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var data_final = ParametroPAFNFCe.DataFinalPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // The file name is built from both range dates in yyyyMMdd, so rerunning a range
            // overwrites its file.
            var NomeArquivoPAFNFCe = $"RequisicoesExternas_{data_inicial}_{data_final}.TXT";
            var pathCompletoArquivo = Path.Combine(diretorioDefault, NomeArquivoPAFNFCe);

            File.Delete(pathCompletoArquivo);

            ParametroPAFNFCe.CaminhoCompletoDoArquivo = pathCompletoArquivo;

            StreamWriter sw = new StreamWriter(ParametroPAFNFCe.CaminhoCompletoDoArquivo, true, Encoding.ASCII);

            // W5 must come last because it reads CNPJDesenvolvedoraPAFNFCe and
            // QuantidadeRegistrosTipoW4, which the calls before it set.
            ParametroPAFNFCe.CnpjArquivoPAFNFCe = GerarRegistros_Z1(ParametroPAFNFCe, "W", sw, dbContext);
            ParametroPAFNFCe.CNPJDesenvolvedoraPAFNFCe = GerarRegistros_Z2(ParametroPAFNFCe, "W", sw, dbContext);
            ParametroPAFNFCe.QuantidadeRegistrosTipoW4 = GerarRegistros_W4(ParametroPAFNFCe, sw, dbContext);
            GerarRegistros_W5(ParametroPAFNFCe, sw, dbContext);

            sw.Close();
            return true;
        }

        #endregion

        #region Registros Comuns

        /// <summary>
        /// Shared identification writer. The record type's first letter comes from
        /// QualRegistroGerar, so "Z", "W" and "V" give Z1, W1 and V1 lines with the same layout as
        /// U1, filled from PAFNFCeListarIdentificacaoDoUsuario. It returns the padded CNPJ of the
        /// last row, or an empty string when the listing fails or is empty.
        /// </summary>
        private string GerarRegistros_Z1(PAFNFCe ParametroPAFNFCe, string QualRegistroGerar, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var cnpjCNPJEmpresa = new PAFNFCeListarIdentificacaoDoUsuario().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, dbContext);

            var retorno = "";

            if (cnpjCNPJEmpresa.Status == StatusOperacao.SUCESSO)
            {
                // Declaracao função anônima
                cnpjCNPJEmpresa.Resultado.Usuario.ForEach(PAFNFCeListarIdentificacaoDoUsuarioOutput =>
                {
                    string IEstadual = string.IsNullOrEmpty(PAFNFCeListarIdentificacaoDoUsuarioOutput.InscricaoEstadual) ? string.Empty : PAFNFCeListarIdentificacaoDoUsuarioOutput.InscricaoEstadual;
                    string IMunicipal = string.IsNullOrEmpty(PAFNFCeListarIdentificacaoDoUsuarioOutput.InscricaoMunicipal) ? string.Empty : PAFNFCeListarIdentificacaoDoUsuarioOutput.InscricaoMunicipal;

                    retorno = RemoverCaracteresNaoNumericos(PAFNFCeListarIdentificacaoDoUsuarioOutput.Cnpj).PadLeft(14, '0');

                    String str = "";

                    // QualRegistroGerar is followed directly by "1", so a prefix longer than one
                    // character shifts every column of the line.
                    str = QualRegistroGerar.ToString() + "1" +
                          RemoverCaracteresNaoNumericos(PAFNFCeListarIdentificacaoDoUsuarioOutput.Cnpj).PadLeft(14, '0') +
                          RemoverCaracteresNaoNumericos(IEstadual).PadRight(14, ' ') +
                          RemoverCaracteresNaoNumericos(IMunicipal).PadRight(14, ' ') +
                          PAFNFCeListarIdentificacaoDoUsuarioOutput.RazaoSocial.ToUpper().PadRight(50, ' ') +
                          "\r\n";

                    sw.Write(str);

                }
                );

            }

            return retorno;

        }

        /// <summary>
        /// For each developer row, writes an X2 line (CNPJ, registrations, upper-cased name padded
        /// to 50) and an X3 line, where X is QualRegistroGerar. It returns the padded CNPJ of the
        /// last developer written, which the Z9 or W5 trailer later prints.
        /// </summary>
        private string GerarRegistros_Z2(PAFNFCe ParametroPAFNFCe, string QualRegistroGerar, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var cnpjCNPJEmpresa = new PAFNFCeListarIdentificacaoEmpresaDesenvolvedora().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, dbContext);

            var retorno = "";

            if (cnpjCNPJEmpresa.Status == StatusOperacao.SUCESSO)
            {
                cnpjCNPJEmpresa.Resultado.Desenvolvedora.ForEach(registroDesenvolvedora =>
                {
                    string IEstadual = string.IsNullOrEmpty(registroDesenvolvedora.InscricaoEstadual) ? string.Empty : registroDesenvolvedora.InscricaoEstadual;

                    string IMunicipal = string.IsNullOrEmpty(registroDesenvolvedora.InscricaoMunicipal) ? string.Empty : registroDesenvolvedora.InscricaoMunicipal;

                    String str = "";

                    str = QualRegistroGerar.ToString() + "2" +
                          RemoverCaracteresNaoNumericos(registroDesenvolvedora.Cnpj).PadLeft(14, '0') +
                          RemoverCaracteresNaoNumericos(IEstadual).PadRight(14, ' ') +
                          RemoverCaracteresNaoNumericos(IMunicipal).PadRight(14, ' ') +
                          registroDesenvolvedora.RazaoSocial.ToUpper().PadRight(50, ' ') +
                          "\r\n";
                    retorno = RemoverCaracteresNaoNumericos(registroDesenvolvedora.Cnpj).PadLeft(14, '0');
                    sw.Write(str);

                    // The X3 line holds the commercial name padded to 50 and the version padded to
                    // 10, both written as they come without upper-casing or filtering.
                    str = QualRegistroGerar.ToString() + "3" +
                          registroDesenvolvedora.NomeComercial.PadRight(50, ' ') +
                          registroDesenvolvedora.VersaoPAFNFCe.PadRight(10, ' ') +
                          "\r\n";
                    sw.Write(str);

                });
            }
            return retorno;
        }

        /// <summary>
        /// Writes Z4 totals from PAFNFCeListarTotalizacaoDeSaidas, filtered by branch code, the
        /// customer CPF/CNPJ given to Executar and the date range. It returns the number of rows
        /// listed, or 0 when the listing fails.
        /// </summary>
        private int GerarRegistros_Z4(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var totalizacao_saidas = new PAFNFCeListarTotalizacaoDeSaidas().Executar(ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.CpfCNPJClientePAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            var retorno = 0;

            if (totalizacao_saidas.Status == StatusOperacao.SUCESSO)
            {
                totalizacao_saidas.Resultado.TotalSaidas.ForEach(registroTotal =>
                {

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string TotalSaidasFormatado = (registroTotal.TotalSaidas * 100).ToInt32().ToString();

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string IssServicoFormatado = (registroTotal.TotalSaidas * 100).ToInt32().ToString();

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string ReducaoFormatado = "0";

                    // Declaração da variável para receber a formatação com data do Valor da Totalização
                    var data_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a formatação com data do Valor da Totalização
                    var data_final = ParametroPAFNFCe.DataFinalPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a formatação com data do Valor da Totalização
                    var data_inclusao = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    // Declaração da variável para receber a formatação com hora do Valor da Totalização
                    var hora_inclusao = DateTime.Now.Hour.ToString().PadLeft(2, '0') + DateTime.Now.Minute.ToString().PadLeft(2, '0') + DateTime.Now.Second.ToString().PadLeft(2, '0');

                    // Totals are in cents, so 1234.56 becomes 123456 padded to 14. The reduction
                    // field is a constant zero padded to fourteen zeros. The inclusion date and
                    // time come from the clock as each line is built, in yyyyMMdd and 24-hour
                    // HHmmss form.
                    String str = "";

                    str = "Z4" + RemoverCaracteresNaoNumericos(registroTotal.Cnpj).PadLeft(14, '0') +
                          TotalSaidasFormatado.PadLeft(14, '0') +
                          IssServicoFormatado.PadLeft(14, '0') +
                          ReducaoFormatado.PadLeft(14, '0') +
                          data_inicial +
                          data_final +
                          data_inclusao +
                          hora_inclusao +
                          "\r\n";
                    sw.Write(str);
                });

                // The count equals the number of Z4 lines written, because each row writes exactly
                // one line.
                retorno = totalizacao_saidas.Resultado.TotalSaidas.Count;
            }
            return retorno;
        }

        /// <summary>
        /// Trailer holding Z9, the developer CNPJ digits padded to 14, fourteen spaces and the Z4
        /// count padded to 6; for example three lines give 000003. It relies on Z2 and Z4 having
        /// run first, and it always returns true.
        /// </summary>
        private bool GerarRegistros_Z9(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            bool retorno = true;

            string QuantidadeRegistrosTipoZ4 = ParametroPAFNFCe.QuantidadeRegistrosTipoZ4.ToInt32().ToString();
            string EspacoBranco = string.Empty;

            String str = "Z9" + RemoverCaracteresNaoNumericos(ParametroPAFNFCe.CNPJDesenvolvedoraPAFNFCe).PadLeft(14, '0') + EspacoBranco.PadLeft(14, ' ') + QuantidadeRegistrosTipoZ4.PadLeft(6, '0') + "\r\n";
            sw.Write(str);

            return retorno;
        }

        /// <summary>
        /// Writes one W4 line per external request from PAFNFCeListarIdentificacaoRE and returns
        /// the row count for W5. Fields are origin 20, status 1, CRE number 9, DAV 13 and pré-venda
        /// 10, with the numbers left-padded with zeros, then the order id 40 and the total in cents
        /// 14.
        /// </summary>
        private int GerarRegistros_W4(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var requisicoesExternasRegistradas = new PAFNFCeListarIdentificacaoRE().Executar(ParametroPAFNFCe.OidFilialPAFNFCe, ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            var retorno = 0;

            if (requisicoesExternasRegistradas.Status == StatusOperacao.SUCESSO)
            {
                requisicoesExternasRegistradas.Resultado.Identificacao.ForEach(registroIdentificacao =>
                {

                    // Declaração da variável para receber a formatação sem decimal do Valor da Totalização
                    string ValorTotalREFormatado = (registroIdentificacao.ValorTotalRE * 100).ToInt32().ToString();

                    String str = "W4" +
                          registroIdentificacao.OrigemDaRE.PadRight(20, ' ') +
                          registroIdentificacao.StatusDaRE.PadRight(1, ' ') +
                          registroIdentificacao.NumeroCRE.PadLeft(9, '0') +
                          registroIdentificacao.NumeroDAV.PadLeft(13, '0') +
                          registroIdentificacao.PreVenda.PadLeft(10, '0') +
                          registroIdentificacao.IdentificacaoPedido.PadRight(40, ' ') +
                          ValorTotalREFormatado.PadLeft(14, '0') +
                          "\r\n";

                    sw.Write(str);
                });

                retorno = requisicoesExternasRegistradas.Resultado.Identificacao.Count;
            }
            return retorno;
        }

        /// <summary>
        /// Trailer for the W file: W5, the developer CNPJ digits padded to 14, fourteen '0'
        /// characters and the W4 count padded to 6.
        /// </summary>
        private bool GerarRegistros_W5(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            bool retorno = true;

            string QuantidadeRegistrosTipoW4 = ParametroPAFNFCe.QuantidadeRegistrosTipoW4.ToInt32().ToString();
            string EspacoBranco = string.Empty;

            String str = "W5" + RemoverCaracteresNaoNumericos(ParametroPAFNFCe.CNPJDesenvolvedoraPAFNFCe).PadLeft(14, '0') + EspacoBranco.PadLeft(14, '0') + QuantidadeRegistrosTipoW4.PadLeft(6, '0') + "\r\n";
            sw.Write(str);

            return retorno;
        }

        /// <summary>
        /// Writes the ControleDAV file: a V1 line from the shared identification writer, V2 and/or
        /// V3 lines chosen by QualTipoDAVGerar, and a closing V4 line. "A" writes both blocks, "E"
        /// only V2, "S" only V3, and any other value neither. V4 is written in every case.
        /// </summary>
        private bool ControleDAVPAFNFCe(PAFNFCe ParametroPAFNFCe, string QualTipoDAVGerar, EnterpriseDBContext dbContext)
        {

            var controleDadosFox = new ControleDadosFox();
            string diretorioBase = !string.IsNullOrEmpty(controleDadosFox.ObterDiretorioBase())
            ? controleDadosFox.ObterDiretorioBase()
            : Path.GetTempPath();

            string diretorioDefault;
            var diretorioDefaultParam = new ObterParametroInput()
            {
                NomeInterno = "PAF_NFCE_DIRETORIO_ARQUIVOS_IMPORTACAO",
                OidItem = ParametroPAFNFCe.OidFilialPAFNFCe
            };

            var parametroArquivosImportacao = new ObterParametros().Executar(diretorioDefaultParam, dbContext, true);

            if (parametroArquivosImportacao.Status == StatusOperacao.SUCESSO)
            {
                diretorioDefault = string.IsNullOrEmpty(parametroArquivosImportacao.Resultado.Valor)
                ? diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : Path.GetTempPath()
                : parametroArquivosImportacao.Resultado.Valor.Trim()
                ;
            }
            else
            {
                diretorioDefault = diretorioBase.Trim().Length > 0 ? diretorioBase.Trim() : @"C:\TEMP";
            }

            var data_inicial = ParametroPAFNFCe.DataInicialPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var data_final = ParametroPAFNFCe.DataFinalPAFNFCe.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // The file name is built from both range dates in yyyyMMdd, so rerunning a range
            // overwrites its file.
            var NomeArquivoPAFNFCe = $"ControleDAV_{data_inicial}_{data_final}.TXT";
            var pathCompletoArquivo = Path.Combine(diretorioDefault, NomeArquivoPAFNFCe);

            File.Delete(pathCompletoArquivo);

            ParametroPAFNFCe.CaminhoCompletoDoArquivo = pathCompletoArquivo;

            StreamWriter sw = new StreamWriter(ParametroPAFNFCe.CaminhoCompletoDoArquivo, true, Encoding.ASCII);

            // Z2 is not called here, so this file carries no developer lines.
            ParametroPAFNFCe.CnpjArquivoPAFNFCe = GerarRegistros_Z1(ParametroPAFNFCe, "V", sw, dbContext);

            if (QualTipoDAVGerar == "A" || QualTipoDAVGerar == "E")
            {
                GerarRegistros_V2(ParametroPAFNFCe, sw, dbContext);
            }

            if (QualTipoDAVGerar == "A" || QualTipoDAVGerar == "S")
            {
                GerarRegistros_V3(ParametroPAFNFCe, sw, dbContext);
            }

            GerarRegistros_V4(ParametroPAFNFCe, sw, dbContext);

            sw.Close();
            return true;
        }

        /// <summary>
        /// Writes V2 lines from PAFNFCeListarControleDAV, each holding the order date in yyyyMMdd
        /// and the upper-cased DAV number left-padded with zeros to 13. The returned string is
        /// always empty.
        /// </summary>
        private string GerarRegistros_V2(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var ctrlDav = new PAFNFCeListarControleDAV().Executar(ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            var retorno = "";

            if (ctrlDav.Status == StatusOperacao.SUCESSO)
            {
                ctrlDav.Resultado.ctrlDavEmitidos.ForEach(ctrlDavEmitidos =>
                {
                    var data_pedido = ctrlDavEmitidos.DtPedido.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    String str = "";

                    str = "V2" + data_pedido +
                          ctrlDavEmitidos.NumeroDAV.ToUpper().PadLeft(13, '0') +
                          "\r\n";
                    sw.Write(str);

                }
                );

            }


            return retorno;
        }

        /// <summary>
        /// Uses the same query, arguments and layout as V2, under the prefix V3. With "A" the
        /// listing runs twice and each DAV appears once under each prefix.
        /// </summary>
        private string GerarRegistros_V3(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            var ctrlDav = new PAFNFCeListarControleDAV().Executar(ParametroPAFNFCe.CodigoFilialPAFNFCe, ParametroPAFNFCe.DataInicialPAFNFCe, ParametroPAFNFCe.DataFinalPAFNFCe, dbContext);

            var retorno = "";

            if (ctrlDav.Status == StatusOperacao.SUCESSO)
            {
                // Declaracao função anônima
                ctrlDav.Resultado.ctrlDavEmitidos.ForEach(ctrlDavEmitidos =>
                {
                    var data_pedido = ctrlDavEmitidos.DtPedido.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                    String str = "";

                    str = "V3" + data_pedido +
                          ctrlDavEmitidos.NumeroDAV.ToUpper().PadLeft(13, '0') +
                          "\r\n";

                    sw.Write(str);

                }
                );

            }

            return retorno;
        }

        /// <summary>
        /// The closing line carries the date from the clock at generation time, not the requested
        /// range.
        /// </summary>
        private bool GerarRegistros_V4(PAFNFCe ParametroPAFNFCe, StreamWriter sw, EnterpriseDBContext dbContext)
        {
            bool retorno = true;

            var data_inclusao_controle = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

            String str = "V4" + data_inclusao_controle + "\r\n";
            sw.Write(str);

            return retorno;
        }
        #endregion

        /// <summary>
        /// Mutable state for a single generation run, shared by Executar and the record writers.
        /// Executar fills the inputs. The generators fill CaminhoCompletoDoArquivo, the CNPJ fields
        /// and the Z4/W4 counts as lines are written, so each of these is meaningful only after the
        /// writer that sets it has run.
        /// </summary>
        public class PAFNFCe
        {
            /// <summary>
            /// Padded CNPJ returned by U1 or by the shared X1 writer; it prefixes the P2, E2, D2,
            /// J1 and J2 lines.
            /// </summary>
            public string CnpjArquivoPAFNFCe { get; set; }
            /// <summary>
            /// Branch code read from FILIALCAD, passed to the listings that are keyed by code
            /// rather than by oid.
            /// </summary>
            public string CodigoFilialPAFNFCe { get; set; }
            public int OidFilialPAFNFCe { get; set; }
            public DateTime DataInicialPAFNFCe { get; set; }
            public DateTime DataFinalPAFNFCe { get; set; }
            /// <summary>
            /// Product filter passed to the P2 and E2 listings.
            /// </summary>
            public string ListaDeProdutosPAFNFCe { get; set; }
            public string CaminhoCompletoDoArquivo { get; set; }
            /// <summary>
            /// Number of Z4 lines written, which Z9 prints.
            /// </summary>
            public int QuantidadeRegistrosTipoZ4 { get; set; }
            /// <summary>
            /// Set from Z2's return value and printed by the Z9 and W5 trailers.
            /// </summary>
            public string CNPJDesenvolvedoraPAFNFCe { get; set; }
            public string NomeExecutavelPAFNFCe { get; set; }
            /// <summary>
            /// Number of W4 lines written, which W5 prints.
            /// </summary>
            public int QuantidadeRegistrosTipoW4 { get; set; }
            /// <summary>
            /// Customer filter passed only to the Z4 totals listing.
            /// </summary>
            public string CpfCNPJClientePAFNFCe { get; set; }

        }


        /// <summary>
        /// Looks up a branch by oid. The raw SQL over FILIALCAD coalesces FILIAL to '' so that
        /// column is never null, and EF Core composes the LINQ Where on top of that query.
        /// SingleOrDefault returns null when no row matches and throws when more than one does. The
        /// lambda is wrapped in Memoize and exposed as a Func through _().
        /// </summary>
        readonly Func<int, EnterpriseDBContext, Filial> _ObterCodigoDaFilial = new Memoize<int, EnterpriseDBContext, Filial>((int oidFilial, EnterpriseDBContext dbContext) =>
        {
            var filial =
                 dbContext.Filiais
                     .FromSql(@$"SELECT OID, CGC, CODEMPRESA, COALESCE(FILIAL,'') FILIAL, OIDEMPRESA, NOME FROM FILIALCAD")
                     .Where(x => x.Oid == oidFilial)
                     .SingleOrDefault();

            dbContext.DisposeEntity(filial);

            return filial;
        })._();
    }





}
