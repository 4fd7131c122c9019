/*
 * Computes CBS and IBS tax data for a service invoice, identified by a source document OID, and
 * records it inside a transaction. Executar runs a validation pipeline. _ContinuarAposValidacoes
 * then loads the service row and stops early when the TpO integration flag is "S". Otherwise it
 * looks up the operation's taxation and fills a DadosNotaNFSe with base, rates and reductions. It
 * then computes effective rates and amounts and reshapes them for government clients before
 * GravarDados. The lookups are delegate fields built with Memoize, and _BuscarDadosDoServico is
 * called by two validators and again after validation with the same OID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Microsoft.AspNetCore.Http;
using GalraRo.Core;
using Enterprise.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Endereco;
using System.Linq.Expressions;
using Enterprise.UseCases.TPO;

namespace Enterprise.UseCases.Tributacao
{
    public class GerarDadosTributosNotaFiscalServico
    {
        /// <summary>
        /// Row shape read by _BuscarDadosDoServico, whose SQL column aliases (OidDocDeOrigem,
        /// ValorNota, OidCliente, OidFilial, ValorBase, Emissao, RazaoSocialCliente,
        /// CPFCNPJCliente, TpO) are matched to these property names; properties without a matching
        /// alias keep their default values.
        /// </summary>
        private record DadosServico
        {
            public int OidDocDeOrigem { get; set; }
            public decimal ValorNota { get; set; }
            public decimal ValorBase { get; set; }
            public int OidCliente { get; set; }
            public int OidFilial { get; set; }
            public int OidCidade { get; set; }
            public string? SiglaUF { get; set; }
            public string? RazaoSocialCliente { get; set; }
            public string? CPFCNPJCliente { get; set; }
            public string? TpO { get; set; }
            public string? CodigoProduto { get; set; }
            public DateTime Emissao { get; set; }
            public DateTime? Cancelamento { get; set; }

        }

        /// <summary>
        /// Contact data assembled by _BuscarDadosCliente; it sets only Endereco, Telefone and
        /// Email, so Oid and SiglaPais stay at their defaults.
        /// </summary>
        protected record DadosCliente
        {
            public int Oid { get; set; }
            public ObterEnderecosPessoaOutput Endereco { get; set; }
            public string Telefone { get; set; }
            public string Email { get; set; }
            public string SiglaPais { get; set; }
        }

        /// <summary>
        /// Entry point; returns true on success, and returns false with status ERRO when validation
        /// fails; any exception thrown along the way, including the one from the government-entity
        /// check, is converted by ObterResultadoOperacaoParaExcecao instead of propagating.
        /// </summary>
        public ResultadoOperacao<bool> Executar(GerarDadosTributosNotaFiscalServicoInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an empty one, so it fails the first validation rule instead
                // of throwing a null reference.
                input = input ?? new GerarDadosTributosNotaFiscalServicoInput();

                var resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                if (resultadoValidacao.DadosValidos)
                    return _ContinuarAposValidacoes(input, dbContext);

                // The validation message is inserted into error E000A by replacing the %mensagem
                // placeholder.
                return new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// Three rules: the OID must be greater than 7, a service row must exist for it, and that
        /// row's Cancelamento must be null.
        /// </summary>
        private Validacoes.ResultadoValidacao<GerarDadosTributosNotaFiscalServicoInput> _ExecutarValidacoes(GerarDadosTributosNotaFiscalServicoInput input, EnterpriseDBContext dbContext)
        {
            return new Validacoes.PipelineValidacoes<GerarDadosTributosNotaFiscalServicoInput>(input)
                .Adicionar(r => { return r.OidDocDeorigem > 7; }, "Informe o OID do Doc. de Origem do serviço.")
                .Adicionar(r => { return _BuscarDadosDoServico(r.OidDocDeorigem, dbContext) != null; }, $"OID do Doc. de Origem [{input.OidDocDeorigem}] não foi encontrado nos serviços.")
                .Adicionar(r => { return _BuscarDadosDoServico(r.OidDocDeorigem, dbContext).Cancelamento == null; }, $"Nota Fiscal não pode estar cancelada.")
                .Executar();
        }

        private ResultadoOperacao<bool> _ContinuarAposValidacoes(GerarDadosTributosNotaFiscalServicoInput input, EnterpriseDBContext dbContext)
        {
            List<DadosNotaNFSe> dadosTributosNotasLista = new List<DadosNotaNFSe>();

            #region CALCULAR TRIBUTOS DA NOTA/SERVIÇO PARA A REFORMA TRIBUTÁRIA

            // Same OID as in validation, so this row exists here.
            var dadosServico = _BuscarDadosDoServico(input.OidDocDeorigem, dbContext);

            // Reads the TpO integration value for the service's TpO; the uppercase comparison
            // below makes "s" and "S" equivalent, and a null Valor does not match.
            var tpoReformaTributaria = new ObterValorIntegracaoTpO().Executar(new ObterValorIntegracaoTpOInput { TPO = dadosServico.TpO, OidTpoIntegracao = 41456 }, dbContext: dbContext, true).RBang();

            // When the flag is set, the method returns success without computing or recording
            // anything.
            if (tpoReformaTributaria.Valor?.ToUpper() == "S")
            {
                return new ResultadoOperacao<bool>
                {
                    Resultado = true,
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }

            // The byte from the lookup widens to int; values are 0 to 4.
            var tipoEnteGovernamental = _ObterTipoEntidadeGovernamental(dadosServico.OidCliente, dbContext);

            // When no saved record is returned, a new one is created for this OID with its
            // properties set to default values before the fields below overwrite them.
            var dadosTributos = ObterDadosNotaNFSeJaGravados(input.OidDocDeorigem, dbContext);
            if (dadosTributos == null)
            {
                dadosTributos = new DadosNotaNFSe { OidDocDeOrigem = input.OidDocDeorigem };
                dadosTributos.SetPropertiesDefaultValues();
            }

            // The taxation lookup uses the service's TpO, product, UF, city and emission date.
            var operacao = ObterTributacaoCBSIBSNota(dadosServico, dbContext);
            dadosTributos.CodigoClassificacaoTributariaCBSIBS = operacao.CodigoClassificacaoTributaria;
            dadosTributos.CSTCBSIBS = operacao.CST;
            // Only CST 000, 200, 510 and 515 carry the service base; for example CST "410" gives a
            // base of 0 and therefore zero amounts.
            dadosTributos.ValorBaseCalculoCBSIBS = dadosTributos.CSTCBSIBS.IsIn("000", "200", "510", "515") ? dadosServico.ValorBase : 0;
            // These fields are reset on every run, so the reducer used by CalcularCBSIBSDadosNota
            // is always 0 here.
            dadosTributos.FinalidadeNFSe = 0;
            dadosTributos.IndicadorOperacaoFinal = 0;
            dadosTributos.IndicadorDestinatario = 0;
            dadosTributos.CodigoOperacao = "";
            dadosTributos.PercentualRedutor = 0;
            dadosTributos.CodigoNBS = "";

            // Order matters: rates must be set before the calculation, and the public-body step
            // reads the computed amounts, so it must come last.
            AtualizarPercentuaisDeTributacao(dadosTributos, operacao);

            // Cálculo
            CalcularCBSIBSDadosNota(dadosTributos);

            // Tratativa para Orgão Público
            AtualizarValoresOrgaoPublico(tipoEnteGovernamental, dadosTributos);

            return GravarDados(dadosTributos, dbContext);
            #endregion
        }

        /// <summary>
        /// For CST 400, 410 and 550 the three rates are forced to 0; otherwise they come from the
        /// operation taxation. Reduction percentages are copied in every case, and both IBS
        /// components take the same IBS reduction.
        /// </summary>
        private void AtualizarPercentuaisDeTributacao(DadosNotaNFSe dadosTributos, ObterTributacaoCBSIBSPorOperacaoOutput tributacao)
        {
            if (dadosTributos.CSTCBSIBS.IsIn("400", "410", "550"))
            {
                dadosTributos.PercentualCBS = 0;
                dadosTributos.PercentualIBSEstado = 0;
                dadosTributos.PercentualIBSMunicipio = 0;
            }
            else
            {
                dadosTributos.PercentualCBS = tributacao.AliquotaCBS;
                dadosTributos.PercentualIBSEstado = tributacao.AliquotaIBSEstadual;
                dadosTributos.PercentualIBSMunicipio = tributacao.AliquotaIBSMunicipal;
            }
            dadosTributos.PercentualReducaoAliquotaCBS = tributacao.PercentualReducaoCBS;
            dadosTributos.PercentualReducaoAliquotaEstado = tributacao.PercentualReducaoIBS;
            dadosTributos.PercentualReducaoAliquotaMunicipio = tributacao.PercentualReducaoIBS;
        }
        /// <summary>
        /// Derives each effective rate from its rate, its reduction and the shared
        /// PercentualRedutor, then applies it to the common base. ValorIBSTotal sums only the state
        /// and municipal IBS amounts, never CBS.
        /// </summary>
        private void CalcularCBSIBSDadosNota(DadosNotaNFSe dadosTributos)
        {
            dadosTributos.AliquotaEfetivaCBS = CalculadoraCBSIBS.CalcularAliquotaEfetiva(dadosTributos.PercentualCBS, dadosTributos.PercentualReducaoAliquotaCBS, dadosTributos.PercentualRedutor);
            dadosTributos.AliquotaEfetivaEstado = CalculadoraCBSIBS.CalcularAliquotaEfetiva(dadosTributos.PercentualIBSEstado, dadosTributos.PercentualReducaoAliquotaEstado, dadosTributos.PercentualRedutor);
            dadosTributos.AliquotaEfetivaMunicipio = CalculadoraCBSIBS.CalcularAliquotaEfetiva(dadosTributos.PercentualIBSMunicipio, dadosTributos.PercentualReducaoAliquotaMunicipio, dadosTributos.PercentualRedutor);

            dadosTributos.ValorCBS = CalculadoraCBSIBS.CalcularValorImposto(dadosTributos.ValorBaseCalculoCBSIBS, dadosTributos.AliquotaEfetivaCBS);
            dadosTributos.ValorIBSEstado = CalculadoraCBSIBS.CalcularValorImposto(dadosTributos.ValorBaseCalculoCBSIBS, dadosTributos.AliquotaEfetivaEstado);
            dadosTributos.ValorIBSMunicipio = CalculadoraCBSIBS.CalcularValorImposto(dadosTributos.ValorBaseCalculoCBSIBS, dadosTributos.AliquotaEfetivaMunicipio);

            dadosTributos.ValorIBSTotal = dadosTributos.ValorIBSEstado + dadosTributos.ValorIBSMunicipio;
        }

        /// <summary>
        /// For government clients, the original rates and amounts are kept in the Governamental
        /// fields. All three are then concentrated into one slot chosen by the entity type: 1 moves
        /// everything into CBS, 2 or 3 into state IBS, and 4 into municipal IBS, zeroing the other
        /// two.
        /// </summary>
        private void AtualizarValoresOrgaoPublico(int tipoEnteGovernamental, DadosNotaNFSe dadosTributos)
        {
            // Example: type 1 with amounts CBS 10, state IBS 2 and municipal IBS 3 gives ValorCBS
            // 15, both IBS amounts 0 and ValorIBSTotal 0. Type 4 gives ValorIBSMunicipio 15 and
            // ValorIBSTotal 15.
            if (tipoEnteGovernamental > 0)
            {
                dadosTributos.AliquotaGovernamentalCBS = dadosTributos.PercentualCBS;
                dadosTributos.ValorGovernamentalCBS = dadosTributos.ValorCBS;
                dadosTributos.AliquotaGovernamentalIBSEstado = dadosTributos.PercentualIBSEstado;
                dadosTributos.ValorGovernamentalIBSEstado = dadosTributos.ValorIBSEstado;
                dadosTributos.AliquotaGovernamentalIBSMunicipio = dadosTributos.PercentualIBSMunicipio;
                dadosTributos.ValorGovernamentalIBSMunicipio = dadosTributos.ValorIBSMunicipio;

                dadosTributos.PercentualCBS = tipoEnteGovernamental == 1 ? (dadosTributos.AliquotaGovernamentalCBS + dadosTributos.AliquotaGovernamentalIBSEstado + dadosTributos.AliquotaGovernamentalIBSMunicipio) : 0;
                dadosTributos.ValorCBS = tipoEnteGovernamental == 1 ? (dadosTributos.ValorGovernamentalCBS + dadosTributos.ValorGovernamentalIBSEstado + dadosTributos.ValorGovernamentalIBSMunicipio) : 0;
                dadosTributos.PercentualIBSEstado = (tipoEnteGovernamental == 2 || tipoEnteGovernamental == 3) ? (dadosTributos.AliquotaGovernamentalCBS + dadosTributos.AliquotaGovernamentalIBSEstado + dadosTributos.AliquotaGovernamentalIBSMunicipio) : 0;
                dadosTributos.ValorIBSEstado = (tipoEnteGovernamental == 2 || tipoEnteGovernamental == 3) ? (dadosTributos.ValorGovernamentalCBS + dadosTributos.ValorGovernamentalIBSEstado + dadosTributos.ValorGovernamentalIBSMunicipio) : 0;
                dadosTributos.PercentualIBSMunicipio = tipoEnteGovernamental == 4 ? (dadosTributos.AliquotaGovernamentalCBS + dadosTributos.AliquotaGovernamentalIBSEstado + dadosTributos.AliquotaGovernamentalIBSMunicipio) : 0;
                dadosTributos.ValorIBSMunicipio = tipoEnteGovernamental == 4 ? (dadosTributos.ValorGovernamentalCBS + dadosTributos.ValorGovernamentalIBSEstado + dadosTributos.ValorGovernamentalIBSMunicipio) : 0;

                // Recomputed because the IBS components were just reassigned.
                dadosTributos.ValorIBSTotal = dadosTributos.ValorIBSEstado + dadosTributos.ValorIBSMunicipio;
            }
            else
            {
                // Non-government clients get zeroed Governamental fields, so values left on an
                // existing record do not survive.
                dadosTributos.AliquotaGovernamentalCBS = 0;
                dadosTributos.ValorGovernamentalCBS = 0;
                dadosTributos.AliquotaGovernamentalIBSEstado = 0;
                dadosTributos.ValorGovernamentalIBSEstado = 0;
                dadosTributos.AliquotaGovernamentalIBSMunicipio = 0;
                dadosTributos.ValorGovernamentalIBSMunicipio = 0;
            }

            // TipoOperacaoGovernamental is 1 for any nonzero entity type and 0 otherwise.
            dadosTributos.TipoEnteGovernamental = (byte)tipoEnteGovernamental;
            dadosTributos.TipoOperacaoGovernamental = (byte)(tipoEnteGovernamental > 0 ? 1 : 0);
        }

        /// <summary>
        /// Looks up CBS and IBS taxation by operation: TpO, product code, UF, city and emission
        /// date.
        /// </summary>
        private ObterTributacaoCBSIBSPorOperacaoOutput ObterTributacaoCBSIBSNota(DadosServico dadosServico, EnterpriseDBContext dbContext)
        {
            ObterTributacaoCBSIBSPorOperacaoOutput tribucacao = null;// default
            tribucacao = new ObterTributacaoCBSIBSPorOperacao().Executar(new ObterTributacaoCBSIBSPorOperacaoInput
            {
                TpO = dadosServico.TpO,
                CodigoProduto = dadosServico.CodigoProduto,
                SiglaUF = dadosServico.SiglaUF,
                OidCidade = dadosServico.OidCidade,
                DataOperacao = dadosServico.Emissao
            }, dbContext).RBang();

            return tribucacao;
        }
        /// <summary>
        /// Alternative lookup keyed by a tax classification code instead of TpO and product, with
        /// the same UF, city and date.
        /// </summary>
        private ObterTributacaoCBSIBSPorOperacaoOutput ObterTributacaoCBSIBSClassificacaoTributaria(string codigoClassificacaoTributaria, DadosServico dadosServico, EnterpriseDBContext dbContext)
        {
            ObterTributacaoCBSIBSPorOperacaoOutput tribucacao = null;// default
            tribucacao = new ObterTributacaoCBSIBSPorOperacao().Executar(new ObterTributacaoCBSIBSPorOperacaoInput
            {
                CodigoClassificacaoTributaria = codigoClassificacaoTributaria,
                SiglaUF = dadosServico.SiglaUF,
                OidCidade = dadosServico.OidCidade,
                DataOperacao = dadosServico.Emissao
            }, dbContext).RBang();

            return tribucacao;
        }

        /// <summary>
        /// Opens a transaction on the given context, commits when controle is true and rolls back
        /// otherwise. The result and its status mirror controle.
        /// </summary>
        private ResultadoOperacao<bool> GravarDados(DadosNotaNFSe dadosNotaSalvar, EnterpriseDBContext dbContext)
        {
            var resultado = new ResultadoOperacao<bool>();

            var transaction = new TransactionContext();
            transaction.BeginTransaction(dbContext);
            bool controle = true;
            try
            {
            }
            finally
            {
                // Done in finally so the transaction is ended even if the body throws.
                if (controle)
                    transaction.Commit();
                else
                    transaction.Rollback();

                resultado.Resultado = controle;
                resultado.Status = controle ? StatusOperacao.SUCESSO : StatusOperacao.ERRO;
            }

            return resultado;
        }

        /// <summary>
        /// True when NFENTRACAD has a row whose NUMORD equals the given number and that column's
        /// value is greater than 0.
        /// </summary>
        private Func<int, EnterpriseDBContext, bool> _VerificarNotaExiste = new Memoize<int, EnterpriseDBContext, bool>((numOrd, dbContext) =>
        {
            return ExecutarSQL.ObterColuna<int>("NUMORD", "NFENTRACAD", "NUMORD", numOrd, dbContext) > 0;
        }).Memoize();

        /// <summary>
        /// Returns null, so _ContinuarAposValidacoes always starts from a new default record.
        /// </summary>
        private DadosNotaNFSe ObterDadosNotaNFSeJaGravados(int oidDocDeOrigem, EnterpriseDBContext dbContext)
        {
            return null;
        }

        /// <summary>
        /// Loads the service row for a source document. ValorBase is the sum of BASEDECALCULO from
        /// VALORDOISS when a linked LIVROISS_R row has OID greater than 7, and VALORNAMOEDA1
        /// otherwise.
        /// </summary>
        private Func<int, EnterpriseDBContext, DadosServico> _BuscarDadosDoServico = new Memoize<int, EnterpriseDBContext, DadosServico>((oidDocDeOrigem, dbContext) =>
        {
            var dadosServico = ExecutarSQL.ReadAsObject<DadosServico>(
            @"SELECT DO.OID AS OidDocDeOrigem, DO.ValorNota, DO.RDESTINATARIO AS OidCliente, DO.REMITENTE AS OidFilial, 
            (CASE WHEN ISNULL(L.OID,0) > 7 THEN (SELECT SUM(BASEDECALCULO) FROM VALORDOISS V WHERE V.RLIVROISS = L.OID) ELSE DO.VALORNAMOEDA1 END) AS ValorBase,
            DO.Emissao, CLI.RAZAOSOCIAL AS RazaoSocialCliente, CLI.IDENTIFICADOR AS CPFCNPJCliente,
            TPO.HIERARQUIANUMERO AS TpO
            FROM DOCDEORIGEM DO
             LEFT JOIN LIVROISS_R L ON L.RDOCDEORIGEM = DO.OID
             JOIN PESSOA_R CLI ON CLI.OID = DO.RDESTINATARIO
             JOIN TPO TPO ON TPO.OID = DO.RTPO
            WHERE DO.OID = @OID ", dbContext, new List<ParametroSQL> { new ParametroSQL() { Nome = "@OID", Valor = oidDocDeOrigem } });

            // The LEFT JOIN can return several rows when several ISS book rows link to the
            // document; only the first is used, and null is returned when none match.
            return dadosServico.FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Returns the first address of the branch classified 1068, or null when there is none.
        /// </summary>
        private Func<string, EnterpriseDBContext, ObterEnderecosPessoaOutput> _BuscarEnderecoFilial = new Memoize<string, EnterpriseDBContext, ObterEnderecosPessoaOutput>((filial, dbContext) =>
        {
            return new ObterEnderecosPessoa().Executar(new ObterEnderecosPessoaInput { CodigoFilial = filial, OidClassificacaoEndereco = new[] { 1068 } /* Endereço Absoluto */ }, dbContext).RBang().FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Address choice: first an address classified 1069, then any address returned for 1069 or
        /// 1065, and finally an empty output object, so Endereco is never null.
        /// </summary>
        private Func<int, EnterpriseDBContext, DadosCliente> _BuscarDadosCliente = new Memoize<int, EnterpriseDBContext, DadosCliente>((oidCliente, dbContext) =>
        {
            var enderecos = new ObterEnderecosPessoa().Executar(new ObterEnderecosPessoaInput { OidPessoa = oidCliente, OidClassificacaoEndereco = new[] { 1069 /* Endereço de tributação */, 1065 /* Endereço de cobrança*/ } }, dbContext).RBang();
            var endereco = enderecos.Where(x => x.Classificacoes.Any(c => c.Oid == 1069)).ToList().FirstOrDefault();
            if (endereco == null)
                endereco = enderecos.FirstOrDefault();
            if (endereco == null)
                endereco = new ObterEnderecosPessoaOutput();

            var categorias = new[] { 1071 /*Telefone Fixo*/, 1073 /*Email de documento fiscal*/, 32979 /*Email XML*/, 1075 /*Telefone Comercial*/};

            // Keeps contacts tied to the chosen address or with EnderecoOid up to 7. Ordering by
            // EnderecoOid descending puts address-specific contacts before those general ones.
            var comunicacoes = dbContext.Comunicacoes.Where(x => x.ItemOid == oidCliente && categorias.Contains(x.CategoriaOid) && (x.EnderecoOid == endereco.OidEndereco || x.EnderecoOid <= 7)).OrderByDescending(x => x.EnderecoOid).ThenBy(x => x.CategoriaOid).ToList();
            var dadosCliente = new DadosCliente
            {
                Endereco = endereco,
                Telefone = comunicacoes.Where(x => x.CategoriaOid == 1071).FirstOrDefault()?.Valor,
                Email = comunicacoes.Where(x => x.CategoriaOid == 32979).FirstOrDefault()?.Valor
            };
            // Phone falls back from category 1071 to 1075, and email from 32979 to 1073, when the
            // first choice is blank.
            if (string.IsNullOrWhiteSpace(dadosCliente.Telefone))
                dadosCliente.Telefone = comunicacoes.Where(x => x.CategoriaOid == 1075).FirstOrDefault()?.Valor;
            if (string.IsNullOrWhiteSpace(dadosCliente.Email))
                dadosCliente.Email = comunicacoes.Where(x => x.CategoriaOid == 1073).FirstOrDefault()?.Valor;

            return dadosCliente;
        }).Memoize();

        /// <summary>
        /// Returns 0 for non-government clients and 1 to 4 for government ones; it throws when the
        /// client is marked as a public body but the entity type is missing or out of range.
        /// </summary>
        private Func<int, EnterpriseDBContext, byte> _ObterTipoEntidadeGovernamental = new Memoize<int, EnterpriseDBContext, byte>((oidCliente, dbContext) =>
        {
            // OIDs up to 7 are treated as branches and never checked.
            if (oidCliente <= 7) return 0;// Não confirma para filiais

            byte tipoEnteGovernamental = 0;
            string conteudoAdicional0005 = new Enterprise.UseCases.DadoAdicional.ObterValorDadoAdicional().Executar(new Enterprise.UseCases.DadoAdicional.ObterValorDadoAdicionalInput 
            { RItem = oidCliente, RDefinicao = Enterprise.Oids.Oid.DadoAdicional.OID_ADITIVO_ORGAO_PUBLICO }, dbContext, true).RBang().ValorTexto?.ToUpper() ?? "";

            // Any of the letters S, F, E, T or M anywhere in the uppercased text marks the client
            // as a public body; a null value becomes "" and matches none.
            if (conteudoAdicional0005.Contains("S") || conteudoAdicional0005.Contains("F") || conteudoAdicional0005.Contains("E") || conteudoAdicional0005.Contains("T") || conteudoAdicional0005.Contains("M"))
            {
                var conteudo = new Enterprise.UseCases.DadoAdicional.ObterValorDadoAdicional().Executar(new Enterprise.UseCases.DadoAdicional.ObterValorDadoAdicionalInput { RItem = oidCliente, RDefinicao = Enterprise.Oids.Oid.DadoAdicional.TIPO_ENTE_GOVERNAMENTAL }, dbContext, true).RBang().ValorTexto;

                // The thrown message says "não foi configurado" when the value is blank, and asks
                // for 1 to 4 otherwise.
                if (!conteudo.IsIn("1", "2", "3", "4"))// Administração direta da união, estado, df e municipios
                    throw new Exception($"Dado adicional \"Tipo de ente Governamental\" do cliente {(string.IsNullOrWhiteSpace(conteudo) ? "não foi configurado." : "deve ser 1, 2, 3 ou 4.")}");

                tipoEnteGovernamental = conteudo.ToByte();
            }

            return tipoEnteGovernamental;
        }).Memoize();


    }

    
}
