using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Busca aniversariantes da data atual e enfileira uma mensagem por pessoa com o evento ANIVERSARIO.
    /// </summary>
    public class EnfileirarAniversariantesDoDia
    {
        private const string _NOME_INTERNO_EVENTO_ANIVERSARIO = "ANIVERSARIO";
        private readonly IObterDataHoraBD _obterDataHoraBD;

        public EnfileirarAniversariantesDoDia(
            IObterDataHoraBD obterDataHoraBD = null)
        {
            _obterDataHoraBD = obterDataHoraBD ?? new ObterDataHoraBD();
        }

        public ResultadoOperacao<EnfileirarAniversariantesDoDiaOutput> Executar(
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            UsuarioLogado usuario = null)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                if (usuario == null)
                {
                    usuario = new UsuarioLogado
                    {
                        OidUsuario = 1,
                        Nome = "renretra",
                        Logado = true
                    };
                }

                DateTime dataReferencia = _obterDataHoraBD
                    .Executar(dbContext)
                    .Date;

                string codigoFilial = _ResolverCodigoFilialRenreTra(dbContext);

                List<AniversarianteDoDia> aniversariantesDoDia = _ListarAniversariantes(
                    dataReferencia,
                    dbContext);
                HashSet<int> oidsJaEnfileirados = _ObterOidsJaEnfileirados(
                    dataReferencia,
                    dbContext);

                List<AniversarianteDoDia> aniversariantesSelecionados =
                    aniversariantesDoDia
                        .Where(a => !oidsJaEnfileirados.Contains(a.OidPessoa))
                        .ToList();

                EnfileirarAniversariantesDoDiaOutput output =
                    new EnfileirarAniversariantesDoDiaOutput
                    {
                        DataReferencia = dataReferencia,
                        CodigoFilial = codigoFilial,
                        TotalAniversariantesEncontrados = aniversariantesDoDia.Count,
                        ItensIgnoradosJaEnfileirados = aniversariantesDoDia.Count - aniversariantesSelecionados.Count,
                        ItensEnfileirados = aniversariantesSelecionados.Count
                    };

                if (!aniversariantesSelecionados.Any())
                {
                    transactionContext.Commit();

                    return ResultadoOperacao<EnfileirarAniversariantesDoDiaOutput>
                        .Sucesso(output);
                }

                List<EnfileirarMensagemItemInput> enfileiramentos = aniversariantesSelecionados
                    .Select(aniversariante => new EnfileirarMensagemItemInput
                    {
                        NomeInternoEvento = _NOME_INTERNO_EVENTO_ANIVERSARIO,
                        ContextoOperacao = JObject.FromObject(new
                        {
                            OidPessoa = aniversariante.OidPessoa,
                            CodigoFilial = codigoFilial
                        })
                    })
                    .ToList();

                var useCase = new EnfileirarMensagens();
                ResultadoOperacao<EnfileirarMensagensOutput> resultadoEnfileiramento =
                    useCase.Executar(
                        enfileiramentos,
                        usuario,
                        dbContext,
                        transactionContext);

                if (resultadoEnfileiramento.Status == StatusOperacao.ERRO)
                {
                    transactionContext.Rollback();

                    return ResultadoOperacao<EnfileirarAniversariantesDoDiaOutput>
                        .Falha(resultadoEnfileiramento.Erro);
                }

                output.ResultadoEnfileiramento = resultadoEnfileiramento.Resultado;
                transactionContext.Commit();

                return ResultadoOperacao<EnfileirarAniversariantesDoDiaOutput>
                    .Sucesso(output);
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EnfileirarAniversariantesDoDiaOutput>
                    .Obter(ex);
            }
        }

        private static string _ResolverCodigoFilialRenreTra(EnterpriseDBContext dbContext)
        {
            var useCaseObterDadosUsuario = new Enterprise.UseCases.Usuario.ObterDadosUsuario();
            ResultadoOperacao<Enterprise.UseCases.Usuario.ObterDadosUsuarioOutput> resultadoDadosUsuario =
                useCaseObterDadosUsuario.Executar(1, dbContext);

            string codigoFilial = resultadoDadosUsuario.Status == StatusOperacao.SUCESSO
                ? resultadoDadosUsuario.Resultado?.CodigoFilial
                : null;

            return (codigoFilial ?? string.Empty).Trim();
        }

        private static List<AniversarianteDoDia> _ListarAniversariantes(
            DateTime dataReferencia,
            EnterpriseDBContext dbContext)
        {
            bool deveConsiderar29FevereiroEm28Fevereiro = _DeveConsiderarAniversario29Fevereiro(dataReferencia);

            var queryAditivos = dbContext.Aditivos
                .AsNoTracking()
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO)
                .Where(a => a.ValorDataHora.HasValue)
                .Where(a =>
                    (a.ValorDataHora.Value.Month == dataReferencia.Month && a.ValorDataHora.Value.Day == dataReferencia.Day) ||
                    (deveConsiderar29FevereiroEm28Fevereiro
                        && a.ValorDataHora.Value.Month == 2
                        && a.ValorDataHora.Value.Day == 29));

            var queryPessoas = dbContext.Pessoas
                .AsNoTracking()
                .Where(p => !p.Excluido);

            List<AniversarianteDoDia> aniversariantesDoDia = queryAditivos
                .Join(
                    queryPessoas,
                    aditivo => aditivo.ItemOid,
                    pessoa => pessoa.Oid,
                    (aditivo, pessoa) => new AniversarianteDoDia
                    {
                        OidPessoa = pessoa.Oid,
                        NomePessoa = pessoa.Nome
                    })
                .ToList();

            return aniversariantesDoDia
                .GroupBy(a => a.OidPessoa)
                .Select(g => g.First())
                .ToList();
        }

        private static bool _DeveConsiderarAniversario29Fevereiro(DateTime dataReferencia)
        {
            return dataReferencia.Month == 2
                && dataReferencia.Day == 28
                && !DateTime.IsLeapYear(dataReferencia.Year);
        }

        private static HashSet<int> _ObterOidsJaEnfileirados(
            DateTime dataReferencia,
            EnterpriseDBContext dbContext)
        {
            int? idEvento = dbContext.EventosMensagerias
                .AsNoTracking()
                .Where(e => e.NomeInterno == _NOME_INTERNO_EVENTO_ANIVERSARIO)
                .Select(e => (int?)e.Id)
                .SingleOrDefault();

            if (!idEvento.HasValue)
            {
                return new HashSet<int>();
            }

            DateTime inicioDia = dataReferencia.Date;
            DateTime fimDia = inicioDia.AddDays(1);

            List<string> payloadsEntrada = dbContext.ControleMensageria
                .AsNoTracking()
                .Where(c => c.IdEvento == idEvento.Value)
                .Where(c => c.CriadoEm >= inicioDia && c.CriadoEm < fimDia)
                .Select(c => c.PayloadEntradaItem)
                .ToList();

            return payloadsEntrada
                .Select(_ExtrairOidPessoaPayloadAniversario)
                .Where(oidPessoa => oidPessoa > 0)
                .ToHashSet();
        }

        private static int _ExtrairOidPessoaPayloadAniversario(string payloadEntradaItem)
        {
            if (string.IsNullOrWhiteSpace(payloadEntradaItem))
            {
                return 0;
            }

            try
            {
                var payload = JObject.Parse(payloadEntradaItem);
                string nomeInternoEvento = payload["NomeInternoEvento"]?.Value<string>() ?? string.Empty;

                if (!string.Equals(
                        nomeInternoEvento,
                        _NOME_INTERNO_EVENTO_ANIVERSARIO,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                return payload["ContextoOperacao"]?["OidPessoa"]?.Value<int?>() ?? 0;
            }
            catch
            {
                return 0;
            }
        }

        private class AniversarianteDoDia
        {
            public int OidPessoa { get; set; }

            public string NomePessoa { get; set; }
        }
    }

    public class EnfileirarAniversariantesDoDiaOutput
    {
        public DateTime DataReferencia { get; set; }

        public string CodigoFilial { get; set; }

        public int TotalAniversariantesEncontrados { get; set; }

        public int ItensIgnoradosJaEnfileirados { get; set; }

        public int ItensEnfileirados { get; set; }

        public EnfileirarMensagensOutput ResultadoEnfileiramento { get; set; }
    }
}
