/*
 * Handles a request to remove one of a person's addresses inside a single transaction. Executar
 * checks the oids, that the person exists, that the address belongs to that person and that it is
 * not commercial. _ContinuarAposValidacoes then repoints the address's comunicações, removes its
 * classificações and aditivos, saves and removes an Excluido record, and writes an exclusion log.
 * A rejected request yields an E000A error after a commit with no writes, and any exception rolls
 * back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.Oids;

namespace Enterprise.UseCases.Endereco
{
    public class DeletarEnderecoPessoa : IDeletarEnderecoPessoa
    {
        public ResultadoOperacao<DeletarEnderecoPessoaOutput> Executar(
            int oidPessoa, 
            int oidEndereco, 
            int oidUsuario,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultado = _ExecutarValidacoes(oidPessoa, oidEndereco, oidUsuario, dbContext);

                ResultadoOperacao<DeletarEnderecoPessoaOutput> retorno;
                
                if (resultado.DadosValidos)
                    retorno = _ContinuarAposValidacoes(oidPessoa, oidEndereco, oidUsuario, dbContext, transactionContext);
                else
                    retorno = new()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultado.Mensagem } })
                        }
                    };

                // Also reached for a rejected request, when only reads have happened.
                transactionContext.Commit();

                return retorno;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<DeletarEnderecoPessoaOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The tuple is only the pipeline's subject; each rule reads the captured parameters
        /// directly. The commercial rule also passes when the address is absent, so it only blocks
        /// a commercial address of this person.
        /// </summary>
        public ResultadoValidacao<(int oidPessoa, int oidEndereco, int oidUsuario)> _ExecutarValidacoes(int oidPessoa, int oidEndereco, int oidUsuario, EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<(int oidPessoa, int oidEndereco, int oidUsuario)> pipeline =
                new PipelineValidacoes<(int oidPessoa, int oidEndereco, int oidUsuario)>((oidPessoa, oidEndereco, oidUsuario))
                        .Adicionar(_ => oidPessoa > 0, "Oid da pessoa é obrigatório.")
                        .Adicionar(_ => oidEndereco > 0, "Oid do endereço é obrigatório.")
                        .Adicionar(_ => oidUsuario > 0, "Oid do usuário é obrigatório.")
                        .Adicionar(_ => dbContext.Pessoas.Any(p => p.Oid == oidPessoa), $"Pessoa de Oid [{oidPessoa}] não encontrada.")
                        .Adicionar(_ => dbContext.Enderecos.Any(e => e.Oid == oidEndereco && e.PessoaOid == oidPessoa), $"Endereço de Oid [{oidEndereco}] para Pessoa Oid [{oidPessoa}] não encontrado.")
                        .Adicionar(_ => !_EhEnderecoComercial(oidPessoa, oidEndereco, dbContext), $"Endereço comercial não pode ser excluído. Atualize outro antes.");

            return pipeline.Executar();
        }

        public ResultadoOperacao<DeletarEnderecoPessoaOutput> _ContinuarAposValidacoes(int oidPessoa, int oidEndereco, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var enderecoADeletar = dbContext.Enderecos
                .Where(e => e.Oid == oidEndereco && e.PessoaOid == oidPessoa)
                .FirstOrDefault();

            // The commercial check repeats here, so a direct call still refuses a commercial
            // address and returns a validation error before any row changes.
            if (_EhEnderecoComercial(oidPessoa, oidEndereco, dbContext))
                return ResultadoOperacao<DeletarEnderecoPessoaOutput>.ErroValidacao("Endereço comercial não pode ser excluído. Atualize outro antes.");

            var comunicacoesEndereco = dbContext.Comunicacoes
                .Where(c => c.EnderecoOid == oidEndereco)
                .ToList();

            foreach(var comunicacao in comunicacoesEndereco)
            {
                // Every comunicação pointing at this address is moved to address Oid 7 and saved
                // before the classificações and aditivos are removed.
                comunicacao.EnderecoOid = 7;
                
                dbContext.Update(comunicacao);
            }
            dbContext.SaveChanges();

            // Classificações and aditivos match on ItemOid equal to the address Oid, and both
            // removals are saved together at the next SaveChanges.
            var classificacoes = dbContext.Classificacoes.Where(cl => cl.ItemOid == oidEndereco).ToList();
            dbContext.RemoveRange(classificacoes);

            var aditivos = dbContext.Aditivos.Where(a => a.ItemOid == oidEndereco).ToList(); 
            dbContext.RemoveRange(aditivos);
            
            dbContext.SaveChanges();

            // Copies the address Oid, the street as Nome and the CEP as Codigo, with ClasseOid 26,
            // AplicativoOid 7 and the local time.
            var excluido = new Excluido
            {
                Oid = enderecoADeletar.Oid,
                ClasseOid = 26,
                AplicativoOid = 7,
                ExcluidoPor = oidUsuario,
                ExcluidoEm = DateTime.Now,
                Nome = enderecoADeletar.Rua,
                Codigo = enderecoADeletar.Cep
            };

            dbContext.Excluidos.Add(excluido);
            dbContext.SaveChanges();

            // The entity is removed and saved right after its insert was saved. Both statements
            // run inside the open transaction, and the row does not remain once the transaction
            // commits.
            dbContext.Excluidos.Remove(excluido);
            dbContext.SaveChanges();

            new GravarLogOperacao().Executar(_GerarDadosLog(oidPessoa, oidEndereco, oidUsuario, Operacao.EXCLUSAO), dbContext, transactionContext);

            return new()
            {
                Resultado = new DeletarEnderecoPessoaOutput()
                {
                    OidEnderecoExcluido = oidEndereco,
                    Excluido = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// True only when an address with this Oid belongs to this person and has a classificação
        /// under the COMERCIAL category.
        /// </summary>
        private bool _EhEnderecoComercial(int oidPessoa, int oidEndereco, EnterpriseDBContext dbContext)
            => dbContext.Enderecos.Any(e => e.Oid == oidEndereco && e.PessoaOid == oidPessoa
                && dbContext.Classificacoes.Any(c => c.ItemOid == e.Oid && c.CategoriaOid == Oid.Classificacao.Endereco.COMERCIAL));

        /// <summary>
        /// For address 15 of person 3 and user 8, Historico reads "Exclusão Endereço [15] - Pessoa
        /// [3]", and the log is attributed to user 8.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(int oidPessoa, int oidEndereco, int oidUsuario, Operacao tipo)
            => new()
            {
                Tipo = tipo,
                Historico = $"Exclusão Endereço [{oidEndereco}] - Pessoa [{oidPessoa}]",
                Filial = string.Empty,
                Opcao = "Enterprise API - Pessoa Endereço - Exclusão",
                Arquivo = "EnderecoDel",
                UsuarioOid = oidUsuario
            };
    }
}
