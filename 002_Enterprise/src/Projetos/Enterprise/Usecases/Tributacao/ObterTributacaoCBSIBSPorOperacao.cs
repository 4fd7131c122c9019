/*
 * Works out the CBS/IBS tax treatment of an operation, returning a tax classification, reduction
 * percentages and rates. Executar checks the input first and only then calls
 * _ContinuarAposValidacoes, so the lookups below always run on input that has passed validation.
 * The tax classification comes from an explicit code, or from TpO integration values, or from
 * product data, in that order. Rates are built in layers: the national row sets CBS and both IBS
 * rates, then state and city rows may override or shift the IBS parts. Each database lookup is a
 * static delegate wrapped by Memoize and called with the DbContext as one of its arguments.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Use case with no instance state; all lookups live in static fields shared by every instance.
    /// </summary>
    public class ObterTributacaoCBSIBSPorOperacao
    {
        /// <summary>
        /// Reads OID from TPO for the row whose HIERARQUIANUMERO matches tpo, and treats the TpO as
        /// existing only when that OID is greater than 7.
        /// </summary>
        private static System.Func<string, EnterpriseDBContext, bool> _VerificarTpOExiste = new Memoize<string, EnterpriseDBContext, bool>(new System.Func<string, EnterpriseDBContext, bool>((string tpo, EnterpriseDBContext dbContext) =>
        {
            return ExecutarSQL.ObterColuna<int>("OID", "TPO", "HIERARQUIANUMERO", tpo, dbContext) > 7;
        }))._();

        /// <summary>
        /// True when CBSIBS_CLASSTRIB returns a non-empty cCLASSTRIB for the given code.
        /// </summary>
        private static System.Func<string, EnterpriseDBContext, bool> _VerificarClassificacaoTributariaExiste = new Memoize<string, EnterpriseDBContext, bool>(new System.Func<string, EnterpriseDBContext, bool>((string codigoClassificacaoTributaria, EnterpriseDBContext dbContext) =>
        {
            return !string.IsNullOrEmpty(ExecutarSQL.ObterColuna<string>("cCLASSTRIB", "CBSIBS_CLASSTRIB", "cCLASSTRIB", codigoClassificacaoTributaria, dbContext));
        }))._();

        /// <summary>
        /// True when ESTADOSCAD returns a non-empty SIGLA for the given state abbreviation.
        /// </summary>
        private static System.Func<string, EnterpriseDBContext, bool> _VerificarUFExiste = new Memoize<string, EnterpriseDBContext, bool>(new System.Func<string, EnterpriseDBContext, bool>((string siglaUF, EnterpriseDBContext dbContext) =>
        {
            return !string.IsNullOrEmpty(ExecutarSQL.ObterColuna<string>("SIGLA", "ESTADOSCAD", "SIGLA", siglaUF, dbContext));
        }))._();

        /// <summary>
        /// True only when CIDADE_R returns the same OID that was asked for.
        /// </summary>
        private static System.Func<int, EnterpriseDBContext, bool> _VerificarCidadeExiste = new Memoize<int, EnterpriseDBContext, bool>(new System.Func<int, EnterpriseDBContext, bool>((int oidCidade, EnterpriseDBContext dbContext) =>
        {
            return ExecutarSQL.ObterColuna<int>("OID", "CIDADE_R", "OID", oidCidade, dbContext) == oidCidade;
        }))._();

        private static System.Func<string, EnterpriseDBContext, bool> _VerificarProdutoExiste = new Memoize<string, EnterpriseDBContext, bool>(new System.Func<string, EnterpriseDBContext, bool>((string codigoProduto, EnterpriseDBContext dbContext) =>
        {
            // A product code that begins with an uppercase "T" is looked up in CADTEXTCAD, and any
            // other code in PRODUTOCAD; the same split is used when the classification is
            // resolved.
            string TabelaProduto = codigoProduto.StartsWith("T") ? "CADTEXTCAD" : "PRODUTOCAD";
            return !string.IsNullOrEmpty(ExecutarSQL.ObterColuna<string>("CODPRO", TabelaProduto, "CODPRO", codigoProduto, dbContext));
        }))._();

        /// <summary>
        /// Resolves the tax classification. It returns null only when the TpO integration entry
        /// 41456 holds "S". In every other case it returns a ClassificacaoTributaria, even when no
        /// code can be found.
        /// </summary>
        private static System.Func<string, string, string, EnterpriseDBContext, Models.ClassificacaoTributaria> _BuscarClassificacaoTributariaOperacao = new Memoize<string, string, string, EnterpriseDBContext, Models.ClassificacaoTributaria>(new System.Func<string, string, string, EnterpriseDBContext, Models.ClassificacaoTributaria>((string tpo, string codigoProduto, string codigoClassificacaoTributaria, EnterpriseDBContext dbContext) =>
        {
            Models.ClassificacaoTributaria classificacaoTributaria;

            // Without an explicit code, the TpO is the starting point; validation guarantees a TpO
            // is present here, because it requires one of the two.
            if (string.IsNullOrWhiteSpace(codigoClassificacaoTributaria))
            {
                var obterValorIntegracoesTpO = new ObterValorIntegracoesTpO();

                // Both integration entries are fetched in one call. 41456 decides early exit, and
                // 41457 supplies the classification code.
                var listTpOIntegracao = obterValorIntegracoesTpO.Executar(new ObterValorIntegracoesTpOInput { TpO = tpo, TpOIntegracaoOid = new int[] { 41457, 41456 }}, dbContext, false)
                                                .RBang();

                string naoUsarMotorCalculoCBSIBS = listTpOIntegracao.Where(x => x.TpOIntegracaoOid == 41456)
                                                                    .Select(x => x.Valor)
                                                                    .FirstOrDefault();
                // The comparison upper-cases the value, so "s" also ends the lookup and marks the
                // operation as exempt from assessment.
                if (naoUsarMotorCalculoCBSIBS?.ToUpper() == "S")
                    return null;

                codigoClassificacaoTributaria = listTpOIntegracao.Where(x => x.TpOIntegracaoOid == 41457)
                                                                    .Select(x => x.Valor)
                                                                    .FirstOrDefault();
            }

            // Fallback to product data when neither the input nor the TpO gave a code. This cannot
            // happen when an explicit code was given, because validation forbids a product
            // together with a code.
            if (string.IsNullOrWhiteSpace(codigoClassificacaoTributaria) && !string.IsNullOrWhiteSpace(codigoProduto))
            {
                if (codigoProduto.StartsWith("T"))
                    codigoClassificacaoTributaria = ExecutarSQL.ObterColuna<string>("cCLASSTRIB_CBSIBS", "CADTEXTCAD", "CODPRO", codigoProduto, dbContext);
                else
                {
                    // The product's own cCLASSTRIB_CBSIBS is preferred. Its fiscal class
                    // (CLAFISCCAD joined on CF) is used only when the product's value is blank.
                    // The LEFT JOIN still returns the product row when it has no fiscal class.
                    var listaDict = ExecutarSQL.Dict(@"SELECT P.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS1, C.cCLASSTRIB_CBSIBS cCLASSTRIB_CBSIBS2 
                                        FROM PRODUTOCAD P (NOLOCK) LEFT JOIN CLAFISCCAD C (NOLOCK) ON C.CF = P.CF 
                                        WHERE P.CODPRO = @CODPRO",
                                        dbContext,
                                        new List<ParametroSQL> {
                                            new ParametroSQL { Nome = "@CODPRO", Valor = codigoProduto }
                                        });

                    if (listaDict.Count > 0)
                        codigoClassificacaoTributaria = !string.IsNullOrWhiteSpace(listaDict[0]["cCLASSTRIB_CBSIBS1"]) ? listaDict[0]["cCLASSTRIB_CBSIBS1"] : listaDict[0]["cCLASSTRIB_CBSIBS2"];
                }
            }

            if (string.IsNullOrWhiteSpace(codigoClassificacaoTributaria))
                classificacaoTributaria = null;
            else
                classificacaoTributaria = dbContext.ClassificacoesTributarias.Where(x => x.Codigo == codigoClassificacaoTributaria).ToList().FirstOrDefault();

            if (classificacaoTributaria == null)
            {
                // A placeholder keeps a non-null result, so the caller still computes rates. With
                // a blank Codigo, the caller skips reductions; the CST is empty and the indicators
                // default to false.
                classificacaoTributaria = new Models.ClassificacaoTributaria
                {
                    Codigo = codigoClassificacaoTributaria ?? "",
                    CodigoSituacaoTributaria = ""
                };
            }

            return classificacaoTributaria;
        }))._();

        /// <summary>
        /// Returns the national CBS and IBS rates in force on the operation date, or null when no
        /// row matches.
        /// </summary>
        private static System.Func<DateTime?, EnterpriseDBContext, dynamic> _BuscarAliquotaNacional = new Memoize<DateTime?, EnterpriseDBContext, dynamic>(new System.Func<DateTime?, EnterpriseDBContext, dynamic>((DateTime? data, EnterpriseDBContext dbContext) =>
        {
            // With no date, the SQL Server clock is used, time included. A supplied date is cut to
            // midnight by the .Date parameter below.
            var dataSQL = data.HasValue ? "@DATAOPERACAO" : "CONVERT(DATETIME,CONVERT(VARCHAR,GETDATE(),121),121)";
            var parametros = new List<ParametroSQL>();

            if (data.HasValue)
                parametros.Add(new ParametroSQL { Nome = "@DATAOPERACAO", Valor = data.Value.Date });

            // A null start or end of validity is replaced by a far-past or far-future bound, so
            // open-ended rows match any date. If several rows match, only the first row read is
            // used.
            string querySQL = $@"SELECT pCBS AliquotaCBS, pIBSUF AliquotaIBSEstadual, pIBSMunicipio AliquotaIBSMunicipal
            FROM ALIQUOTA_CBSIBS_NACIONAL
            WHERE {dataSQL} BETWEEN ISNULL(DTINICIOVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(2000, 1, 1))}) 
                                        AND ISNULL(DTFIMVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(4000, 1, 1))})";

            var aliquota = ExecutarSQL.ReadAsDynamic(querySQL, dbContext, parametros)
                                        .FirstOrDefault();

            return aliquota;
        }))._();

        /// <summary>
        /// Returns the CBS and IBS reduction percentages for a classification code on the given
        /// date. The caller passes only non-blank codes, so StartsWith never sees null here.
        /// </summary>
        private static System.Func<string, DateTime?, EnterpriseDBContext, dynamic> _BuscarReducoesDeAliquota = new Memoize<string, DateTime?, EnterpriseDBContext, dynamic>(new System.Func<string, DateTime?, EnterpriseDBContext, dynamic>((string codigoClassificacaoTributaria, DateTime? data, EnterpriseDBContext dbContext) =>
        {
            // Regra criada sem consultar o banco.
            if (codigoClassificacaoTributaria.StartsWith("510"))
            {
                // An ExpandoObject is built so that the caller reads the same PercentualReducaoCBS
                // and PercentualReducaoIBS members as from the query row.
                dynamic dadosReducao = new System.Dynamic.ExpandoObject();

                dadosReducao.PercentualReducaoCBS = 100.00m;
                dadosReducao.PercentualReducaoIBS = 100.00m;

                return dadosReducao;
            }

            var dataSQL = data.HasValue ? "@DATAOPERACAO" : "CONVERT(DATETIME,CONVERT(VARCHAR,GETDATE(),121),121)";
            var parametros = new List<ParametroSQL>();
            parametros.Add(new ParametroSQL { Nome = "@CODIGO", Valor = codigoClassificacaoTributaria });

            if (data.HasValue)
                parametros.Add(new ParametroSQL { Nome = "@DATAOPERACAO", Valor = data.Value.Date });

            // When the classification exists but has no CLASSTRIB_DETALHE row, the LEFT JOIN
            // yields nulls, the ISNULL date bounds still match, and both reductions come back as
            // 0. When the classification itself is missing, there is no row and the result is
            // null.
            string querySQL = $@"SELECT ISNULL(D.pRedAliqCBS,0) PercentualReducaoCBS, ISNULL(D.pRedAliqIBS,0) PercentualReducaoIBS
                    FROM CBSIBS_CLASSTRIB C
                    LEFT JOIN CLASSTRIB_DETALHE D ON D.cCLASSTRIB = C.cCLASSTRIB
                    WHERE C.cCLASSTRIB = @CODIGO
                    AND {dataSQL} BETWEEN ISNULL(D.DTINICIOVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(2000, 1, 1))}) 
                                        AND ISNULL(D.DTFIMVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(4000, 1, 1))})";

            var dados = ExecutarSQL.ReadAsDynamic(querySQL, dbContext, parametros)
                                        .FirstOrDefault();

            return dados;
        }))._();

        /// <summary>
        /// Returns the state IBS rate and its variation from the reference rate for the UF on the
        /// date, or null when no row is in force.
        /// </summary>
        private static System.Func<string, DateTime?, EnterpriseDBContext, dynamic> _BuscarAliquotaEstadual = new Memoize<string, DateTime?, EnterpriseDBContext, dynamic>(new System.Func<string, DateTime?, EnterpriseDBContext, dynamic>((string uf, DateTime? data, EnterpriseDBContext dbContext) =>
        {
            var dataSQL = data.HasValue ? "@DATAOPERACAO" : "CONVERT(DATETIME,CONVERT(VARCHAR,GETDATE(),121),121)";
            var parametros = new List<ParametroSQL>();
            parametros.Add(new ParametroSQL { Nome = "@UF", Valor = uf });

            if (data.HasValue)
                parametros.Add(new ParametroSQL { Nome = "@DATAOPERACAO", Valor = data.Value.Date });

            string querySQL = $@"SELECT pIBS Aliquota, pVariacaoAliqReferencia VariacaoAliquota
                    FROM ALIQUOTA_IBS_ESTADUAL
                    WHERE UF = @UF
                    AND {dataSQL} BETWEEN ISNULL(DTINICIOVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(2000, 1, 1))}) 
                                        AND ISNULL(DTFIMVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(4000, 1, 1))})";

            var dados = ExecutarSQL.ReadAsDynamic(querySQL, dbContext, parametros)
                                        .FirstOrDefault();

            return dados;
        }))._();

        /// <summary>
        /// Same as the state lookup, but keyed by city OID against ALIQUOTA_IBS_MUNICIPAL.
        /// </summary>
        private static System.Func<int, DateTime?, EnterpriseDBContext, dynamic> _BuscarAliquotaMunicipal = new Memoize<int, DateTime?, EnterpriseDBContext, dynamic>(new System.Func<int, DateTime?, EnterpriseDBContext, dynamic>((int oidCidade, DateTime? data, EnterpriseDBContext dbContext) =>
        {
            var dataSQL = data.HasValue ? "@DATAOPERACAO" : "CONVERT(DATETIME,CONVERT(VARCHAR,GETDATE(),121),121)";
            var parametros = new List<ParametroSQL>();
            parametros.Add(new ParametroSQL { Nome = "@OIDCIDADE", Valor = oidCidade });

            if (data.HasValue)
                parametros.Add(new ParametroSQL { Nome = "@DATAOPERACAO", Valor = data.Value.Date });

            string querySQL = $@"SELECT pIBS Aliquota, pVariacaoAliqReferencia VariacaoAliquota
                    FROM ALIQUOTA_IBS_MUNICIPAL
                    WHERE OIDCIDADE = @OIDCIDADE
                    AND {dataSQL} BETWEEN ISNULL(DTINICIOVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(2000, 1, 1))}) 
                                        AND ISNULL(DTFIMVIGENCIA,{SqlHelper.FormatarDataSql(new DateTime(4000, 1, 1))})";

            var dados = ExecutarSQL.ReadAsDynamic(querySQL, dbContext, parametros)
                                        .FirstOrDefault();

            return dados;
        }))._();

        /// <summary>
        /// Entry point. Validation failures and exceptions come back as error results rather than
        /// being thrown.
        /// </summary>
        public ResultadoOperacao<ObterTributacaoCBSIBSPorOperacaoOutput> Executar(ObterTributacaoCBSIBSPorOperacaoInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an empty one, which then fails the first validation rule
                // instead of causing a null dereference.
                input = input ?? new ObterTributacaoCBSIBSPorOperacaoInput();

                ResultadoValidacao<ObterTributacaoCBSIBSPorOperacaoInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                if (resultadoValidacao.DadosValidos)
                    return _ContinuarAposValidacoes(input, dbContext);
                else
                    return new ResultadoOperacao<ObterTributacaoCBSIBSPorOperacaoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                        },
                    };

            }
            catch (Exception error)
            {
                // Any exception, including ones raised inside the memoized lookups, is converted
                // into an error result by the shared helper.
                return Utils.ObterResultadoOperacaoParaExcecao<ObterTributacaoCBSIBSPorOperacaoOutput>.Obter(error);
            }
        }

        /// <summary>
        /// Builds the rule set. Every existence check is skipped when its field is blank, except
        /// the UF check, which has no such guard. Messages are built eagerly from the filter values
        /// at the time each rule is added.
        /// </summary>
        public ResultadoValidacao<ObterTributacaoCBSIBSPorOperacaoInput> _ExecutarValidacoes(ObterTributacaoCBSIBSPorOperacaoInput filtros, EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<ObterTributacaoCBSIBSPorOperacaoInput> validacao = new PipelineValidacoes<ObterTributacaoCBSIBSPorOperacaoInput>(filtros);

            // TpO and an explicit classification code are mutually exclusive: this rule and the
            // next together require exactly one of them.
            validacao.Adicionar(x => !string.IsNullOrWhiteSpace(x.TpO) || !string.IsNullOrWhiteSpace(x.CodigoClassificacaoTributaria), "Informe o número do TpO ou o código da classificação tributária.");
            
            validacao.Adicionar(x => string.IsNullOrWhiteSpace(x.TpO) || string.IsNullOrWhiteSpace(x.CodigoClassificacaoTributaria), "Se foi informado o código da classificação tributária, não pode informar TpO.");
            // A product is meaningful only as a fallback source for the code, so it cannot be
            // combined with an explicit code.
            validacao.Adicionar(x => string.IsNullOrWhiteSpace(x.CodigoProduto) || string.IsNullOrWhiteSpace(x.CodigoClassificacaoTributaria), "Se foi informado o código da classificação tributária, não pode informar produto.");
            
            validacao.Adicionar(x => !string.IsNullOrWhiteSpace(x.SiglaUF), "Informe a sigla UF da operação.");
            validacao.Adicionar(x => string.IsNullOrWhiteSpace(x.TpO) || _VerificarTpOExiste(x.TpO, dbContext), "TpO [" + filtros.TpO + "] não cadastrado");
            validacao.Adicionar(x => string.IsNullOrWhiteSpace(x.CodigoClassificacaoTributaria) || _VerificarClassificacaoTributariaExiste(x.CodigoClassificacaoTributaria, dbContext), "Classificação Tributária [" + filtros.CodigoClassificacaoTributaria + "] não cadastrada");
            validacao.Adicionar(x => string.IsNullOrWhiteSpace(x.CodigoProduto) || _VerificarProdutoExiste(x.CodigoProduto, dbContext), "Produto [" + filtros.CodigoProduto + "] não cadastrado");
            validacao.Adicionar(x => _VerificarUFExiste(x.SiglaUF, dbContext), "UF [" + filtros.SiglaUF + "] não cadastrada");
            // City OIDs of 7 or less are not checked. _ContinuarAposValidacoes uses the same
            // threshold to decide whether to look up a municipal rate.
            validacao.Adicionar(x => x.OidCidade <= 7 || _VerificarCidadeExiste(x.OidCidade, dbContext), $"OID Cidade [{filtros.OidCidade}] não cadastrado");

            return validacao.Executar();
        }

        /// <summary>
        /// Fills the output. The order matters, because the state and municipal steps use the
        /// national rates already written into output as their base.
        /// </summary>
        private ResultadoOperacao<ObterTributacaoCBSIBSPorOperacaoOutput> _ContinuarAposValidacoes(ObterTributacaoCBSIBSPorOperacaoInput input, EnterpriseDBContext dbContext)
        {
            var output = new ObterTributacaoCBSIBSPorOperacaoOutput();

            var classificacaoTributaria = _BuscarClassificacaoTributariaOperacao(input.TpO, input.CodigoProduto, input.CodigoClassificacaoTributaria, dbContext);
            // Null can come only from the 41456 "S" case, since the resolver otherwise returns a
            // placeholder.
            output.DispensaApuracao_CBS_IBS_IS = classificacaoTributaria == null;

            if (!output.DispensaApuracao_CBS_IBS_IS)
            {
                output.CodigoClassificacaoTributaria = classificacaoTributaria.Codigo ?? "";
                output.CST = classificacaoTributaria.CodigoSituacaoTributaria ?? "";

                output.IndicadorDeRedutorBC = classificacaoTributaria.IndicadorDeRedutorBC ?? false;
                output.IndicadorDeGTribRegular = classificacaoTributaria.IndicadorDeGTribRegular ?? false;
                output.IndicadorDeCredPres = classificacaoTributaria.IndicadorDeCredPres ?? false;
                output.IndicadorDeMono = classificacaoTributaria.IndicadorDeMono ?? false;
                output.IndicadorDeMonoReten = classificacaoTributaria.IndicadorDeMonoReten ?? false;
                output.IndicadorDeMonoRet = classificacaoTributaria.IndicadorDeMonoRet ?? false;
                output.IndicadorDeMonoDif = classificacaoTributaria.IndicadorDeMonoDif ?? false;

                // A placeholder with a blank code skips the reduction lookup, leaving the
                // reduction percentages at their defaults.
                if (!string.IsNullOrWhiteSpace(output.CodigoClassificacaoTributaria))
                {
                    var reducoesDeAliquota = _BuscarReducoesDeAliquota(output.CodigoClassificacaoTributaria, input.DataOperacao, dbContext);

                    // A null result (classification row not found) also leaves the reductions
                    // untouched.
                    if (reducoesDeAliquota != null)
                    {
                        output.PercentualReducaoCBS = reducoesDeAliquota.PercentualReducaoCBS;
                        output.PercentualReducaoIBS = reducoesDeAliquota.PercentualReducaoIBS;
                    }
                }

                // The national rates are written first. When no national row is in force, the IBS
                // bases stay at their defaults for the adjustments below.
                var aliquotaNacional = _BuscarAliquotaNacional(input.DataOperacao, dbContext);

                if (aliquotaNacional != null)
                {
                    output.AliquotaCBS = aliquotaNacional.AliquotaCBS;
                    output.AliquotaIBSEstadual = aliquotaNacional.AliquotaIBSEstadual;
                    output.AliquotaIBSMunicipal = aliquotaNacional.AliquotaIBSMunicipal;
                }

                // Validation requires SiglaUF, so this guard only protects against a blank value.
                if (!string.IsNullOrWhiteSpace(input.SiglaUF))
                {
                    var aliquotaEstadual = _BuscarAliquotaEstadual(input.SiglaUF, input.DataOperacao, dbContext);

                    if (aliquotaEstadual != null)
                    {
                        // A positive state rate replaces the national one. Otherwise the variation
                        // is added to the national rate and the result is floored at 0. For
                        // example, a base of 0.10 with a variation of -0.04 gives 0.06, while a
                        // variation of -0.15 gives 0.
                        output.AliquotaIBSEstadual = aliquotaEstadual.Aliquota > 0 ? aliquotaEstadual.Aliquota : (output.AliquotaIBSEstadual + aliquotaEstadual.VariacaoAliquota > 0 ? output.AliquotaIBSEstadual + aliquotaEstadual.VariacaoAliquota : 0);
                    }
                }

                if (input.OidCidade > 7)
                {
                    var aliquotaMunicipal = _BuscarAliquotaMunicipal(input.OidCidade, input.DataOperacao, dbContext);

                    if (aliquotaMunicipal != null)
                    {
                        // Same rule as the state rate, applied to the municipal IBS part.
                        output.AliquotaIBSMunicipal = aliquotaMunicipal.Aliquota > 0 ? aliquotaMunicipal.Aliquota : (output.AliquotaIBSMunicipal + aliquotaMunicipal.VariacaoAliquota > 0 ? output.AliquotaIBSMunicipal + aliquotaMunicipal.VariacaoAliquota : 0);
                    }
                }
            }
            else
            {
                // In the exempt case no rates are looked up. The output is passed through
                // SetPropertiesDefaultValues for string properties and is still returned as a
                // success.
                output.SetPropertiesDefaultValues(typeof(string));
            }

            return new ResultadoOperacao<ObterTributacaoCBSIBSPorOperacaoOutput>()
            {
                Resultado = output,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
