/*
 * Inserts or updates the Agrupamento row with PapelOid PAPEL_FRETE_POR_PESO that links a filial
 * (GrupoOid) to a fornecedor (ItemOid) with a Valor. Executar starts a transaction on the given
 * context and validates the filial, fornecedor and valor. It then either saves through
 * _ContinuarAposValidacoes and _GravarRegistro or returns an E000A error carrying the validation
 * message. The transaction is committed on both branches and rolled back when an exception
 * escapes; that exception is then turned into the returned result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.AgrupamentoFrete;
using Enterprise.Validacoes;
using System;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Enterprise.UseCases.AgrupamentoFrete;

public class GravarAgrupamentoFretePorPeso
{

    public ResultadoOperacao<bool> Executar(int OidAgrupamento, int OidFilial, int OidFornecedor, decimal valor, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // OidAgrupamento is not validated. Any value, including 0, simply leads to the insert
            // branch when no matching row exists.
            ResultadoValidacao<string> resultadoValidacao = _ExecutarValidacoes(OidFilial, OidFornecedor, valor);

            ResultadoOperacao<bool> resultado;

            if (resultadoValidacao.DadosValidos)
            {
                resultado = _ContinuarAposValidacoes(OidAgrupamento, OidFilial, OidFornecedor, valor, dbContext);
            }
            else
            {
                resultado = new()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
            }
        
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return Utils.ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    private ResultadoValidacao<string> _ExecutarValidacoes(int OidFilial, int OidFornecedor, decimal valor)
    {
        PipelineValidacoes<string> pipelineValidacoes = new();

        // Filial and fornecedor ids must each be at least 7, while valor only has to be
        // non-negative, so a Valor of 0 passes. For example, filial 3 fails with the first
        // message.
        pipelineValidacoes.Adicionar(_ => OidFilial >= 7, "Filial deve ser informada");
        pipelineValidacoes.Adicionar(_ => OidFornecedor >= 7, "Fornecedor deve ser informado");
        pipelineValidacoes.Adicionar(_ => valor >= 0, "Valor de frete deve ser informado");

        
        return pipelineValidacoes.Executar();
    }

    public ResultadoOperacao<bool> _ContinuarAposValidacoes(int OidAgrupamento, int OidFilial, int OidFornecedor, decimal valor, EnterpriseDBContext dbContext)
    {
        return new()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = _GravarRegistro(OidAgrupamento, OidFilial, OidFornecedor, valor, dbContext),
            Erro = null,
        };

    }

    private bool _GravarRegistro(int OidAgrupamento, int OidFilial, int OidFornecedor, decimal valor, EnterpriseDBContext dbContext)
    {
        // The lookup requires both the id and PapelOid to match. An id that belongs to a row with
        // another PapelOid is therefore not updated, and a new row is inserted instead.
        Agrupamento? agrupamento = dbContext.Agrupamentos.FirstOrDefault(p => p.Oid == OidAgrupamento && p.PapelOid == Oids.Oid.Categoria.Papel.PAPEL_FRETE_POR_PESO);

        if (agrupamento == null)
        {
            // The new row gets a fresh Oid from GerarOid rather than OidAgrupamento, so the
            // caller's id is used only to find an existing row.
            Agrupamento novoAgrupamento = new()
            {
                Oid = new GerarOid().Executar<Agrupamento>(dbContext),
                GrupoOid = OidFilial,
                ItemOid = OidFornecedor,
                PapelOid = Oids.Oid.Categoria.Papel.PAPEL_FRETE_POR_PESO,
                Valor = valor
            };

            dbContext.Add(novoAgrupamento);
            dbContext.SaveChanges();
        }
        else
        {
            // Only GrupoOid, ItemOid and Valor are overwritten; the tracked entity keeps its Oid
            // and PapelOid, and SaveChanges writes the changed columns.
            agrupamento.GrupoOid = OidFilial;
            agrupamento.ItemOid = OidFornecedor;
            agrupamento.Valor = valor;

            dbContext.SaveChanges();
        }

        // Both branches return true. A failure in GerarOid or SaveChanges surfaces as an
        // exception, which Executar handles, not as false.
        return true;
    }

}
