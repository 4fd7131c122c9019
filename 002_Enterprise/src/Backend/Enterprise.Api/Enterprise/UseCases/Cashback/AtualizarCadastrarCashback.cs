/*
 * Creates or updates a client's single cashback control record inside one transaction, and records
 * each change as a detail entry. Executar begins the transaction, runs _ExecutarValidacoes, and
 * only when every rule passes calls _ContinuarAposValidacoes, which sends INCLUSAO to _Incluir and
 * any other operation to _Atualizar. A validation failure is returned as error E000A with the
 * pipeline's message and nothing written. Any exception rolls the transaction back and is turned
 * into an operation result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Cashback;

public class AtualizarCadastrarCashback
{
    public ResultadoOperacao<AtualizarCadastrarCashbackOutput> Executar(AtualizarCadastrarCashbackInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {

            // The transaction is opened before validation, so the balance and existence checks and
            // the later writes run in the same transaction.
            transactionContext.BeginTransaction(dbContext);


            var validacoes = this._ExecutarValidacoes(filtros, dbContext);
            var retorno = (validacoes.DadosValidos)
            ? this._ContinuarAposValidacoes(filtros, dbContext)
            : new ResultadoOperacao<AtualizarCadastrarCashbackOutput>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { {"%mensagem", validacoes.Mensagem}})
                }
            };

            // Commit also runs when validation failed; in that case nothing was added, so there is
            // nothing to persist.
            transactionContext.Commit();

            return retorno;
        }
        catch (System.Exception ex)
        {
            transactionContext.Rollback();
            return Utils.ObterResultadoOperacaoParaExcecao<AtualizarCadastrarCashbackOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<AtualizarCadastrarCashbackInput> _ExecutarValidacoes(AtualizarCadastrarCashbackInput filtros, EnterpriseDBContext dbContext)
    {
        var operacaoInclusao = filtros.Operacao == Operacao.INCLUSAO;
        var operacaoAtualizacao = filtros.Operacao == Operacao.ATUALIZACAO;

        // SingleOrDefault gives 0 when the client has no cashback row and throws if there is more
        // than one, which the catch in Executar turns into an error result.
        decimal saldoCliente = dbContext.ControleCashbacks.Where(i => i.OidCliente == filtros.OidCliente).Select(i => i.Saldo).SingleOrDefault();
        var clienteCadastrado = dbContext.Pessoas.Any(i => i.Oid == filtros.OidCliente);
        var clientePossuiCashback = dbContext.ControleCashbacks.Any(i => i.OidCliente == filtros.OidCliente);

        // Each rule passes when its operation does not apply. A null Valor makes the lifted
        // comparisons false, so an inclusion without Valor fails "maior que zero". For the
        // negative-value rule, with a balance of 10 a Valor of -10 gives 0 and is rejected, while
        // -5 leaves 5 and passes. The Validade rule returns false for any operation other than
        // INCLUSAO or ATUALIZACAO, including a null Operacao, so such requests never reach the
        // write step.
        return new PipelineValidacoes<AtualizarCadastrarCashbackInput>(filtros)
                .Adicionar(_ => !operacaoAtualizacao || (filtros.Validade != null || filtros.Valor != null), "Ao fazer uma operação de atualizar é necessário informar algum campo seja Validade ou Valor")
                .Adicionar(_ => !operacaoInclusao || filtros.Valor > 0, "Valor deve ser maior que zero.")
                .Adicionar(_ => { if (operacaoAtualizacao) { return filtros.Valor == null ? true : filtros.Valor.Value != decimal.Zero; } else return true; }, "Não é permitido informar valor igual à zero.")
                .Adicionar(_ => !(operacaoAtualizacao && filtros.Valor < 0 && (saldoCliente + filtros.Valor) <= 0),
                            $"Não é permitido valor negativo maior ou igual ao saldo de cashback do cliente {saldoCliente}")
                .Adicionar(_ => operacaoInclusao ? filtros.Validade != null && filtros.Validade >= DateTime.Today : operacaoAtualizacao ? filtros.Validade == null || filtros.Validade >= DateTime.Today : false,
                            $"Campo 'ValidadeFinal' {filtros.Validade} menor que data atual.")
                .Adicionar(_ => clienteCadastrado,
                            $"Cliente [{filtros.OidCliente}] não cadastrado.")
                .Adicionar(_ => operacaoAtualizacao ? clientePossuiCashback : true,
                            $"Cliente [{filtros.OidCliente}] não possui cashback.")
                .Adicionar(_ => operacaoInclusao ? !clientePossuiCashback : true,
                            $"Cliente [{filtros.OidCliente}] já possui cashback registrado.")
                .Adicionar(a => filtros.Valor == null || new ObterNumeroCasasDecimais()._(filtros.Valor.Value) <= 2,
                            $"Valor deve ter no máximo 2 casas decimais.")
                .Executar();
    }


    /// <summary>
    /// Valor and Validade are read with .Value because validation has already required both for an
    /// inclusion. OidUsuario is not part of validation, so a null user makes this throw, and
    /// Executar then rolls back.
    /// </summary>
    public AtualizarCadastrarCashbackOutput _Incluir(AtualizarCadastrarCashbackInput filtros, EnterpriseDBContext dbContext)
    {
        // The CPF/CNPJ is copied from the client's Pessoas row onto the new record; if no row
        // matched it would be null, but validation has already required the client to exist.
        var cnpjCPF = dbContext.Pessoas.Where(i => i.Oid == filtros.OidCliente).Select(i => i.Identificador).FirstOrDefault();
        var controleCashback = new ControleCashback
        {
            CNPJCPF = cnpjCPF,
            OidCliente = filtros.OidCliente,
            Saldo = filtros.Valor.Value,
            Utilizado = 0,
            Validade = filtros.Validade.Value,
            ValorInicial = filtros.Valor.Value
        };
        var controleCashbackDetalhe = new ControleCashbackDetalhe
        {
            OidCliente = filtros.OidCliente,
            Valor = filtros.Valor.Value,
            Observacao = $"Adicionado cashback no valor de R$ {filtros.Valor}, validade {filtros.Validade.Value.ToString("dd/MM/yyyy")}. Saldo = {filtros.Valor}",
            CriadoEm = new ObterDataHoraBD().Executar(dbContext),
            OidUsuario = filtros.OidUsuario.Value,
            Tipo = 0
        };

        dbContext.Add(controleCashback);
        dbContext.Add(controleCashbackDetalhe);
        dbContext.SaveChanges();

        return new AtualizarCadastrarCashbackOutput { ControleCashback = controleCashback };
    }

    /// <summary>
    /// Assumes a record exists, which validation requires for updates. ValorInicial is overwritten
    /// with the balance held before this change. Example: a balance of 10.00 and a Valor of 2.50
    /// give ValorInicial 10.00 and Saldo 12.50.
    /// </summary>
    public AtualizarCadastrarCashbackOutput _Atualizar(AtualizarCadastrarCashbackInput filtros, EnterpriseDBContext dbContext)
    {
        var controleCashback = dbContext.ControleCashbacks.Where(i => i.OidCliente == filtros.OidCliente).FirstOrDefault();
        controleCashback.ValorInicial = controleCashback.Saldo;
        // The sum is rounded to two decimal places; a null Valor keeps the current balance, which
        // lets a request change only the validity date.
        controleCashback.Saldo = filtros.Valor == null ? controleCashback.Saldo : Math.Round(controleCashback.Saldo + filtros.Valor.Value, 2);
        controleCashback.Validade = filtros.Validade == null ? controleCashback.Validade : filtros.Validade.Value as DateTime?;
        // A record marked Utilizado becomes Utilizavel again after any update; every other status
        // is kept.
        controleCashback.Utilizado = controleCashback.Utilizado == (byte)StatusUtilizacaoCashback.Utilizado ? (byte)StatusUtilizacaoCashback.Utilizavel : controleCashback.Utilizado;

        // The text is chosen by the sign of Valor. A null Valor makes both comparisons false, so
        // it falls through to the validity-change message.
        var observacao = filtros.Valor > 0 ? $"Adicionado cashback no valor de R$ {filtros.Valor}, validade {controleCashback.Validade?.ToString("dd/MM/yyyy")}. Saldo = {controleCashback.Saldo}." :
                     filtros.Valor < 0 ? $"Redução do cashback no valor de {filtros.Valor}, validade {controleCashback.Validade?.ToString("dd/MM/yyyy")}.  Saldo = {controleCashback.Saldo}." :
                                             $"Alteração da validade {controleCashback.Validade?.ToString("dd/MM/yyyy")}, Saldo = {controleCashback.Saldo}.";

        var controleCashbackDetalhe = new ControleCashbackDetalhe
        {
            OidCliente = filtros.OidCliente,
            Valor = filtros.Valor.GetValueOrDefault(),
            Observacao = observacao,
            CriadoEm = new ObterDataHoraBD().Executar(dbContext),
            OidUsuario = filtros.OidUsuario.Value,
            Tipo = 0
        };

        dbContext.Add(controleCashbackDetalhe);
        dbContext.Update(controleCashback);
        dbContext.SaveChanges();

        return new AtualizarCadastrarCashbackOutput { ControleCashback = controleCashback };
    }

    public ResultadoOperacao<AtualizarCadastrarCashbackOutput> _ContinuarAposValidacoes(AtualizarCadastrarCashbackInput filtros, EnterpriseDBContext dbContext)
    {
        // Every operation that is not INCLUSAO is handled as an update.
        var resultadoOperacao = filtros.Operacao == Operacao.INCLUSAO ? _Incluir(filtros, dbContext) : _Atualizar(filtros, dbContext);
        
        return new ResultadoOperacao<AtualizarCadastrarCashbackOutput>
        {
            Resultado = new AtualizarCadastrarCashbackOutput { ControleCashback = resultadoOperacao.ControleCashback },
            Erro = null,
            Status = StatusOperacao.SUCESSO            
        };
    }
}


public record AtualizarCadastrarCashbackInput
{
    /// <summary>
    /// These three properties are excluded from JSON, so the caller must fill them in rather than
    /// take them from the request body.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int OidCliente { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public Operacao? Operacao { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public int? OidUsuario { get; set; }

    /// <summary>
    /// Valor is a signed delta on update and the starting balance on inclusion; at most two decimal
    /// places are accepted.
    /// </summary>
    public decimal? Valor { get; set; }
    public DateTime? Validade { get; set; }
}

public record AtualizarCadastrarCashbackOutput
{
    public ControleCashback ControleCashback { get; set; }
}
