/*
 * Registers or edits a person, then writes the person's addresses and three contact entries, all
 * inside one transaction begun on the given context. The person is saved first because its Oid is
 * needed by the addresses and the communications. Any failed step or exception rolls back and
 * returns the failure. After all writes, the saved person is read back and only then is the
 * transaction committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco;
using Enterprise.UseCases.Comunicacao.Helpers;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa;

/// <summary>
/// Cadastro/atualização de pessoa num só passo (POST /api/pessoas, obsoleto):
/// cadastra (Oid vazio) ou edita (Oid informado) a pessoa com CadastrarPessoa/EditarPessoa,
/// grava os endereços pelo caso de uso de endereço recebido e o telefone, o celular e o e-mail
/// como comunicações da pessoa. Tudo numa transação.
/// </summary>
public class CadastrarAtualizarPessoa : ICadastrarAtualizarPessoa
{
    public ResultadoOperacao<CadastrarAtualizarPessoaOutput> Executar(
        CadastrarAtualizarPessoaInput dados,
        EnterpriseDBContext dBContext,
        ICadastrarAtualizarEndereco cadastrarEndereco,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dBContext);

            // An Oid that is null or not greater than 7 takes the register path with
            // CadastrarPessoa; any larger Oid is passed to EditarPessoa as the person to edit.
            ResultadoOperacao<PessoaOutput> resultadoPessoa = dados.Oid.GetValueOrDefault() <= 7
                ? new CadastrarPessoa().Executar(_ObterDadosCadastro(dados), dBContext, transactionContext)
                : new EditarPessoa().Executar(_ObterDadosEdicao(dados), dBContext, transactionContext);

            if (resultadoPessoa.Status != StatusOperacao.SUCESSO)
            {
                transactionContext.Rollback();
                return ResultadoOperacao<CadastrarAtualizarPessoaOutput>.Falha(resultadoPessoa.Erro);
            }

            int oidPessoa = resultadoPessoa.Resultado.Oid;

            // A null address list is treated as empty. Each address is a copy of the input with
            // PessoaOid set to the saved person, and with UsuarioOid falling back to the request's
            // user. The first failing address stops the whole operation.
            foreach (var endereco in dados.Enderecos ?? Enumerable.Empty<CadastrarAtualizarEnderecoInput>())
            {
                var resultadoEndereco = cadastrarEndereco.Executar(
                    endereco with { PessoaOid = oidPessoa, UsuarioOid = endereco.UsuarioOid ?? dados.UsuarioOid },
                    dBContext,
                    transactionContext);

                if (resultadoEndereco.Status != StatusOperacao.SUCESSO)
                {
                    transactionContext.Rollback();
                    return ResultadoOperacao<CadastrarAtualizarPessoaOutput>.Falha(resultadoEndereco.Erro);
                }
            }

            // Each call saves on its own and is skipped for a blank value; the same
            // OidEndereComercial is used for telephone, mobile and e-mail.
            _GravarComunicacao(oidPessoa, Oids.Oid.Comunicacao.TELEFONE, dados.Telefone, dados.OidEndereComercial, dBContext);
            _GravarComunicacao(oidPessoa, Oids.Oid.Comunicacao.CELULAR, dados.Celular, dados.OidEndereComercial, dBContext);
            _GravarComunicacao(oidPessoa, Oids.Oid.Comunicacao.EMAIL, dados.Email, dados.OidEndereComercial, dBContext);

            // Read before Commit, inside the same transaction, so the output reflects the person,
            // addresses and communications just written.
            var pessoa = new EditarPessoa()._ObterPessoaSalva(oidPessoa, dBContext);

            transactionContext.Commit();

            return ResultadoOperacao<CadastrarAtualizarPessoaOutput>.Sucesso(new CadastrarAtualizarPessoaOutput { Pessoa = pessoa });
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarPessoaOutput>.Obter(ex);
        }
    }

    private static CadastrarPessoaInput _ObterDadosCadastro(CadastrarAtualizarPessoaInput dados) => new()
    {
        Codigo = dados.Codigo,
        Nome = dados.Nome,
        RazaoSocial = dados.RazaoSocial,
        CpfCnpj = dados.CpfCnpj,
        TipoPessoa = dados.TipoPessoa,
        InscricaoEstadual = dados.InscricaoEstadual,
        InscricaoSuframa = dados.InscricaoSuframa,
        Contribuinte = dados.Contribuinte,
        DataNascimento = dados.DataNascimento,
        Classificacoes = dados.Classificacoes?.ToList(),
        UsuarioOid = dados.UsuarioOid ?? 0
    };

    /// <summary>
    /// Unlike the register input, TipoPessoa is not copied, as EditarPessoaInput has no such
    /// property; a null UsuarioOid becomes 0 in both inputs.
    /// </summary>
    private static EditarPessoaInput _ObterDadosEdicao(CadastrarAtualizarPessoaInput dados) => new()
    {
        Oid = dados.Oid.GetValueOrDefault(),
        Codigo = dados.Codigo,
        Nome = dados.Nome,
        RazaoSocial = dados.RazaoSocial,
        CpfCnpj = dados.CpfCnpj,
        InscricaoEstadual = dados.InscricaoEstadual,
        InscricaoSuframa = dados.InscricaoSuframa,
        Contribuinte = dados.Contribuinte,
        DataNascimento = dados.DataNascimento,
        Classificacoes = dados.Classificacoes?.ToList(),
        UsuarioOid = dados.UsuarioOid ?? 0
    };

    /// <summary>
    /// Grava (inclui ou altera) a comunicação da categoria informada; valor vazio não altera nada.
    /// </summary>
    private static void _GravarComunicacao(int oidPessoa, int categoriaOid, string? valor, int? oidEndereco, EnterpriseDBContext dBContext)
    {
        // Blank or null values return without touching an existing communication, so an empty
        // e-mail in the request doesn't clear a stored one.
        if (string.IsNullOrWhiteSpace(valor))
            return;

        // Only the first communication found for this person and category is updated; when there
        // is none, a new one is created with a new Oid.
        var comunicacao = dBContext.Comunicacoes
            .Where(c => c.ItemOid == oidPessoa && c.CategoriaOid == categoriaOid)
            .FirstOrDefault();

        if (comunicacao == null)
        {
            // A new record points to the given address only when that oid is greater than
            // ENDERECO_PADRAO; a null or smaller oid falls back to ENDERECO_PADRAO. An existing
            // record keeps its address and only gets the new value.
            comunicacao = new Models.Comunicacao
            {
                Oid = new GerarOid().Executar<Models.Comunicacao>(dBContext),
                ItemOid = oidPessoa,
                CategoriaOid = categoriaOid,
                EnderecoOid = oidEndereco > EnderecoDefault.ENDERECO_PADRAO ? oidEndereco : EnderecoDefault.ENDERECO_PADRAO
            };
            dBContext.Add(comunicacao);
        }

        comunicacao.Valor = valor.Trim();
        dBContext.SaveChanges();
    }
}
