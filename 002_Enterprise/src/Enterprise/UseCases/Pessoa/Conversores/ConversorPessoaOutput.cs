/*
 * Maps a Pessoa model onto the PessoaOutput contract, copying the plain fields and pulling the
 * rest out of its additional-data and communication collections. Each derived field takes the
 * first entry whose key matches, so a missing collection or entry gives null rather than an error.
 * Addresses are converted one by one through ConversorEnderecoOutput and returned as an immutable
 * list. Communications and classifications are reduced to their Oid and CategoriaOid values.
 */
using System.Collections.Immutable;
using System.Linq;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Pessoa.Contratos;
using Enterprise.UseCases.Endereco.Conversores;

namespace Enterprise.UseCases.Pessoa.Conversores
{
    /// <summary>
    /// Conversor para transformar Model Pessoa em PessoaOutput
    /// </summary>
    public static class ConversorPessoaOutput
    {
        /// <summary>
        /// Converte um Model Pessoa em PessoaOutput
        /// </summary>
        public static PessoaOutput ConverterObjetoPessoaEmPessoaOutput(Models.Pessoa cliente)
        {
            // When ClasseOid is 46 the state registration is looked up under the PessoaJuridica
            // key, otherwise under the PessoaFisica key, and Suframa is only read in the 46 case.
            // Contribuinte defaults a missing entry or null text to "N", so it is true only when
            // the stored text is exactly "S".
            return new PessoaOutput
            {
                Oid = cliente.Oid,
                Codigo = cliente.Codigo,
                Nome = cliente.Nome,
                RazaoSocial = cliente.RazaoSocial,
                CpfCnpj = cliente.Identificador,
                InscricaoEstadual = cliente.Aditivos?.Where(x =>
                    x.DadoAdicionalOid == (cliente.ClasseOid == 46
                        ? Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL
                        : Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL)
                )?.FirstOrDefault()?.ValorTexto,
                InscricaoSuframa = cliente.ClasseOid == 46
                    ? cliente.Aditivos?.Where(x => x.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA).FirstOrDefault()?.ValorTexto
                    : null,
                Contribuinte = (cliente.Aditivos?.Where(x => x.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE)?.FirstOrDefault()?.ValorTexto ?? "N") == "S",
                DataNascimento = cliente.Aditivos?.Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO)?.FirstOrDefault()?.ValorDataHora,
                Telefone = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Oid.Comunicacao.TELEFONE)?.FirstOrDefault()?.Valor,
                Celular = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Oid.Comunicacao.CELULAR)?.FirstOrDefault()?.Valor,
                Email = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Oid.Comunicacao.EMAIL)?.FirstOrDefault()?.Valor,
                Comunicacoes = cliente.Comunicacoes?.Select(c => c.Oid).ToList(),
                Enderecos = cliente.Enderecos != null ? cliente.Enderecos.ToList().Select(e =>
                        ConversorEnderecoOutput.ConverterObjetoEnderecoEmEnderecoOutput(e))
                    .ToImmutableList() : null,
                Classificacoes = cliente.Classificacoes.Select(c => c.CategoriaOid).ToList(),
            };
        }
    }
}
