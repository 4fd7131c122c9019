/*
 * Looks up, for a CPF, the outgoing invoices issued to that individual and returns them as
 * display-ready text rows. Executar first validates the CPF and finds the matching PessoaFisica
 * through a lookup wrapped by MemoizeOneArgument. Only if both checks pass does _ObterNoBanco
 * query NotasFiscaisSaidas by that person's Oid. It then formats the fields as strings and orders
 * them newest first. Every outcome, including exceptions, comes back as a ResultadoOperacao rather
 * than being thrown.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.LGPD
{
    public class BuscarBaseLegal
    {
        /// <summary>
        /// The key is the (cpf, context) pair. Identificador is trimmed before comparing but the
        /// CPF argument is not, so an argument with padding finds no one.
        /// </summary>
        public Func<(string, EnterpriseDBContext), PessoaFisica?> _ObterPessoaFisicaPorCpf = new MemoizeOneArgument<(string, EnterpriseDBContext), PessoaFisica?>((input) =>
        {
            return input.Item2.PessoasFisicas.Where(x => x.Identificador.Trim() == input.Item1).FirstOrDefault();
        }).Memoize();

        public ResultadoOperacao<List<BuscarBaseLegalOutput>> Executar(string cpf, EnterpriseDBContext dbContext, int? quantidadeAnosConsulta = null)
        {
            try
            {
                if (Validadores.ValidarCpf(cpf)
                    && _ObterPessoaFisicaPorCpf((cpf, dbContext)) != null)
                {
                    return _ObterNoBanco(cpf, dbContext, quantidadeAnosConsulta);
                }

                // An invalid CPF and a valid CPF with no registered person both end here with the
                // same E000A error.
                return new ResultadoOperacao<List<BuscarBaseLegalOutput>>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", "CPF informado inválido ou inexistente." } })
                    }
                };
            }
            catch (Exception exec)
            {
                return ObterResultadoOperacaoParaExcecao<List<BuscarBaseLegalOutput>>.Obter(exec);
            }
        }

        private ResultadoOperacao<List<BuscarBaseLegalOutput>> _ObterNoBanco(string cpf, EnterpriseDBContext dbContext, int? quantidadeAnosConsulta = null)
        {
            var listaRetorno = new List<BuscarBaseLegalOutput>();

            // For example, 5 gives now minus 5 years; null, 0 or negatives fail the pattern and
            // fall back to GetMinDate._().
            var dataFilterEspecial = quantidadeAnosConsulta is > 0
                ? DateTime.Now.AddYears((int)quantidadeAnosConsulta * (-1))
                : GetMinDate._();

            var pessoa = _ObterPessoaFisicaPorCpf((cpf, dbContext));
            // Not null-checked here, because Executar only calls this after the same lookup
            // returned a person.
            var oidCliente = pessoa.Oid;

            listaRetorno.AddRange(dbContext.NotasFiscaisSaidas
                .Where(x => x.Atualizado == true && x.DataEmissao >= dataFilterEspecial && x.CodigoCliente == oidCliente)
                .Select(x => new BuscarBaseLegalOutput()
                {
                    Filial = x.CodigoFilial.Trim().ToUpper(),
                    Nota = x.NumeroNota.Trim().ToUpper(),
                    Serie = x.Serie.Trim().ToUpper(),
                    DataEmissao = x.DataEmissao.ToString("dd/MM/yyyy").ToUpper(),
                    Valor = $"R$ {x.ValorContabil}".Replace(".", ",").ToUpper()
                })
            );

            // The date is parsed back from its dd/MM/yyyy text, because sorting that string
            // directly would order by day first.
            return new() { Resultado = listaRetorno.OrderByDescending(x => DateTime.ParseExact(x.DataEmissao, "dd/MM/yyyy", null)).ToList(), Erro = null, Status = StatusOperacao.SUCESSO };
        }
    }

    public record BuscarBaseLegalOutput
    {
        public string Filial { get; set; }
        public string Nota { get; set; }
        public string Serie { get; set; }
        public string DataEmissao { get; set; }
        public string Valor { get; set; }
    }
}
