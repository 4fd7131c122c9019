/*
 * Looks up one supplier by id and wraps it in a ResultadoOperacao. The public Executar delegates
 * to the query method and turns any exception into an error result. The query method loads the
 * person with its classifications and additional data, checks that a match was found, and maps it
 * either to FornecedorOutput or to an E000A error.
 */
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Fornecedor
{
    public class BuscarFornecedor
    {
        public ResultadoOperacao<FornecedorOutput> Executar(int oidFornecedor, EnterpriseDBContext dbContext)
        {
            try
            {
                // Exceptions from the query or the mapping, including database errors, are caught
                // below, so callers always receive a ResultadoOperacao instead of an exception.
                var result = _ObterFornecedor(oidFornecedor, dbContext);
                return result;
            }
            catch (Exception ex)
            {
                var result = ObterResultadoOperacaoParaExcecao<FornecedorOutput>.Obter(ex);
                return result;
            }
        }

        private ResultadoOperacao<FornecedorOutput> _ObterFornecedor(int oidFornecedor, EnterpriseDBContext dbContext)
        {
            // A match must not be deleted, must carry the supplier category and must be a natural
            // or legal person, and Oid 7 is excluded outright; an id failing any of these returns
            // null and the validation below reports it as not found.
            var fornecedor = dbContext
            .Pessoas
            .Include(x => x.Classificacoes)
                .ThenInclude(x => x.Categoria)
            .Include(x => x.Aditivos)
            .Where(x =>
                x.Oid != 7 &&
                !x.Excluido &&
                x.Oid == oidFornecedor &&
                x.Classificacoes.Any(c => c.CategoriaOid == Oid.Classificacao.FORNECEDOR) &&
                (x.ClasseOid == Oid.Classificacao.Pessoa.FISICA || x.ClasseOid == Oid.Classificacao.Pessoa.JURIDICA)
            )
            .OrderBy(x => x.Nome)
            .FirstOrDefault();

            var validacao = new PipelineValidacoes<string>()
               .Adicionar(
                   _ => fornecedor != null,
                   $"Fornecedor {oidFornecedor} não encontrado"
                 )

               .Executar();

            // Each ternary checks DadosValidos before touching fornecedor, so a missing supplier
            // yields a null Resultado and status ERRO instead of a null dereference.
            var saida = new ResultadoOperacao<FornecedorOutput>
            {
                Resultado = validacao.DadosValidos ? new FornecedorOutput()
                {
                    Oid = fornecedor.Oid,
                    Codigo = fornecedor.Codigo?.PadLeft(6, '0'),
                    Nome = fornecedor.Nome,
                    RazaoSocial = fornecedor.RazaoSocial,
                    CpfCnpj = fornecedor.Identificador,
                    InscricaoEstadual = fornecedor.Aditivos.FirstOrDefault(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL || a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL)?.ValorTexto
                }
                : null,
                Erro = !validacao.DadosValidos ? new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacao.Mensagem } })
                } : null
                ,
                Status = validacao.DadosValidos ? StatusOperacao.SUCESSO : StatusOperacao.ERRO
            };

            return saida;
        }
    }

    public record FornecedorOutput
    {
        public int Oid { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string CpfCnpj { get; set; }
        public string InscricaoEstadual { get; set; }
    }
}
