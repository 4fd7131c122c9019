/*
 * Builds the tree of receiving locations that a logged-in user may choose from, with up to three
 * levels read from the database. Top-level entries are banks that reach a current account in one
 * of the user's authorized branches, plus cash boxes that sit directly at the top. Banks hold
 * their agencies, and agencies hold their accounts or cash boxes. Four queries load each level as
 * a flat list. The tree is then joined in memory by matching each child's EscopoOid to its
 * parent's Oid. The public method wraps the result, or any thrown exception, in a
 * ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.PessoaBancaria
{
    public class ListarLocalDeRecebimento
    {
        /// <summary>
        /// Any exception raised while listing is turned into a failed ResultadoOperacao by
        /// ObterResultadoOperacaoParaExcecao; otherwise the status is SUCESSO and Erro is null.
        /// </summary>
        public ResultadoOperacao<ListarLocalDeRecebimentoOutput> Executar(UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                List<ItemLocalDeRecebimentoOutput> localDeRecebimento = _ListarPessoasBancarias(usuario, dbContext);

                return new ResultadoOperacao<ListarLocalDeRecebimentoOutput>()
                {
                    Resultado = new ListarLocalDeRecebimentoOutput()
                    {
                        LocalDeRecebimento = localDeRecebimento,
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO,
                };
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ListarLocalDeRecebimentoOutput>.Obter(e);
            }
        }

        private List<ItemLocalDeRecebimentoOutput> _ListarPessoasBancarias(UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // Keeps only the Oids of authorized branches that belong to the user's current
            // company, so accounts in other companies' branches never qualify; the list is null
            // when usuario or its FiliaisAutorizadas is null.
            List<int> filialAutorizada = usuario?.FiliaisAutorizadas?.Where(x => x.EmpresaOid == usuario.OidEmpresa).Select(x => x.Oid).ToList();

            // Candidate banks are PessoaBancaria rows of Tipo 1 that are not deleted, have an Oid
            // above 7 and have an EscopoOid equal to 7.
            IQueryable<Models.PessoaBancaria> pessoasBancarias = dbContext.PessoasBancarias.Where(b => b.Oid > 7 && b.Excluido == false && b.EscopoOid == 7 && b.Tipo == 1);

            // A bank is kept only if some current account in an authorized branch is scoped to an
            // agency (Tipo 2) whose EscopoOid is the bank. For example, bank 20 qualifies through
            // agency 30 (EscopoOid 20), which holds account 40 (EscopoOid 30).
            IQueryable<ItemLocalDeRecebimentoOutput> itensPessoaBancariaLocalDeRecebimento = pessoasBancarias.Where(b =>
                dbContext.CaixaBancaria.Where(c => c.Oid > 7 && filialAutorizada.Contains(c.ItemOid) && c.Tipo == TipoDeCaixaBancaria.ContaCorrente && dbContext.PessoasBancarias.Any(pb2 => pb2.Tipo == 2 && pb2.EscopoOid == b.Oid && pb2.Oid == c.EscopoOid)).Any())
                .Select(b => new ItemLocalDeRecebimentoOutput
                {
                    Oid = b.Oid,
                    Nome = b.Nome,
                    Codigo = b.Codigo,
                    Tipo = (byte)b.Tipo,
                    TipoDescricao = "Banco",
                    EscopoOid = (int)b.EscopoOid,
                    UltimoNivel = false,
                }).AsNoTracking();

            // Cash boxes scoped directly to 7 in authorized branches sit at the top level beside
            // the banks. Both sets are then concatenated, sorted by Nome and then EscopoOid, and
            // run as one query.
            IQueryable<ItemLocalDeRecebimentoOutput> itensCaixaBancariaLocalDeRecebimento = dbContext.CaixaBancaria.Where(c => c.Oid > 7 && c.Excluido == false && c.EscopoOid == 7)
                .Where(c => c.Tipo == TipoDeCaixaBancaria.Caixa)
                .Where(c => filialAutorizada.Contains(c.ItemOid))
                .Select(c => new ItemLocalDeRecebimentoOutput
                {
                    Oid = c.Oid,
                    Nome = c.Nome,
                    Codigo = c.Codigo,
                    Tipo = (byte)c.Tipo,
                    TipoDescricao = "Caixa",
                    EscopoOid = (int)c.EscopoOid,
                    UltimoNivel = true,
                }).AsNoTracking();

            ///BancoCaixaOut
            List<ItemLocalDeRecebimentoOutput> nivel1 = itensPessoaBancariaLocalDeRecebimento.Concat(itensCaixaBancariaLocalDeRecebimento).OrderBy(r => r.Nome).ThenBy(r => r.EscopoOid).ToList();

            IQueryable<Models.PessoaBancaria> nivel2AgenciaOut = dbContext.PessoasBancarias.Where(b => b.Oid > 7 && b.Excluido == false).Where(b => b.Tipo == 2);

            // An agency is kept only when a current account in an authorized branch is scoped to
            // it. There is no EscopoOid filter here, so each agency is attached to its bank later
            // by matching EscopoOid.
            List<ItemLocalDeRecebimentoOutput> itensPessoaBancariaLocalDeRecebimentoAgencia = nivel2AgenciaOut.Where(b =>
                    dbContext.CaixaBancaria.Where(c => c.Oid > 7 && filialAutorizada.Contains(c.ItemOid) && c.Tipo == TipoDeCaixaBancaria.ContaCorrente && c.EscopoOid == b.Oid).Any())
                .Select(b => new ItemLocalDeRecebimentoOutput
                {
                    Oid = b.Oid,
                    Nome = b.Nome,
                    Codigo = b.Codigo,
                    Tipo = (byte)b.Tipo,
                    TipoDescricao = "Agência",
                    EscopoOid = (int)b.EscopoOid,
                    UltimoNivel = false,
                }).AsNoTracking().ToList();

            // Loads every non-deleted cash box or account in an authorized branch whose EscopoOid
            // is above 7, which covers all nested leaves. Any type other than ContaCorrente is
            // labelled Caixa.
            List<ItemLocalDeRecebimentoOutput> itensCaixaBancariaLocalDeRecebimentoContaOut = dbContext.CaixaBancaria.Where(c => c.Oid > 7 && c.Excluido == false && c.EscopoOid > 7)
                .Where(c => filialAutorizada.Contains(c.ItemOid))
                .Select(c => new ItemLocalDeRecebimentoOutput
                {
                    Oid = c.Oid,
                    Nome = c.Nome,
                    Codigo = c.Codigo,
                    Tipo = (byte)c.Tipo,
                    TipoDescricao = c.Tipo == TipoDeCaixaBancaria.ContaCorrente ? "Conta" : "Caixa",
                    EscopoOid = (int)c.EscopoOid,
                    UltimoNivel = true,
                }).AsNoTracking().ToList();

            List<ItemLocalDeRecebimentoOutput> localDeRecebimento = new List<ItemLocalDeRecebimentoOutput>();
            if (nivel1 != null && nivel1.Count > 0)
                foreach (var nivel1itens in nivel1)
                {
                    // Each top-level entry is copied into a new object, and its children are first
                    // looked up among the agencies scoped to it, sorted by name.
                    ItemLocalDeRecebimentoOutput bancoCaixa = new ItemLocalDeRecebimentoOutput
                    {
                        Oid = nivel1itens.Oid,
                        Nome = nivel1itens.Nome,
                        Codigo = nivel1itens.Codigo,
                        Tipo = nivel1itens.Tipo,
                        TipoDescricao = nivel1itens.TipoDescricao,
                        EscopoOid = nivel1itens.EscopoOid,
                        UltimoNivel = nivel1itens.UltimoNivel,
                        Itens = itensPessoaBancariaLocalDeRecebimentoAgencia.Where(a => a.EscopoOid == nivel1itens.Oid).OrderBy(a => a.Nome).ToList()
                    };

                    // A top-level entry with no agencies, such as a top-level cash box, instead
                    // takes the accounts or cash boxes scoped directly to it.
                    if (bancoCaixa.Itens == null || bancoCaixa.Itens.Count == 0)
                    {
                        bancoCaixa.Itens = itensCaixaBancariaLocalDeRecebimentoContaOut.Where(a => a.EscopoOid == bancoCaixa.Oid)
                            .OrderBy(a => a.Nome).ToList();
                    }

                    if (bancoCaixa.Itens != null && bancoCaixa.Itens.Count > 0)
                        foreach (var agencia in bancoCaixa.Itens)
                        {
                            // Fills the next level from the flat account list, which for an agency
                            // means its accounts. Children taken from that same list are the same
                            // object instances, so this assignment sets Itens on those shared
                            // objects.
                            agencia.Itens = itensCaixaBancariaLocalDeRecebimentoContaOut.Where(c => c.EscopoOid == agencia.Oid).OrderBy(c => c.Nome).ToList();
                            // A child is marked as a leaf exactly when nothing is scoped under it.
                            agencia.UltimoNivel = agencia.Itens != null && agencia.Itens.Count == 0;
                        }

                    // Replaces the UltimoNivel set by the queries: a top-level bank or cash box is
                    // a leaf only when it ended up with no children.
                    bancoCaixa.UltimoNivel = bancoCaixa.Itens != null && bancoCaixa.Itens.Count == 0;

                    localDeRecebimento.Add(bancoCaixa);
                }

            return localDeRecebimento;
        }
    }
}
