/*
 * Flattens a Pessoa entity into a PessoaETLOutput contract. Registration data and the birth date
 * come from the person's additional data, phone, mobile and email come from its communications,
 * and each address is passed through ConversorEnderecoETLOutput. When Aditivos or Comunicacoes is
 * null, the fields read from it come out null.
 */
using Enterprise.Models;
using Enterprise.UseCases.ETL.Contratos;
using System.Collections.Immutable;
using System.Linq;

namespace Enterprise.UseCases.ETL.Conversores
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    public static class ConversorPessoaETLOutput
    {
        public static PessoaETLOutput ConverterObjetoPessoaEmPessoaOutput(Pessoa cliente)
        {
            #region PessoaETLOutput
            var contratoCliente = new PessoaETLOutput();

            contratoCliente.Oid = cliente.Oid;
            contratoCliente.Codigo = cliente.Codigo;
            contratoCliente.Nome = cliente.Nome;
            contratoCliente.RazaoSocial = cliente.RazaoSocial;
            contratoCliente.CpfCnpj = cliente.Identificador;
            // The additional-data Oid depends on the person's class: JURIDICA reads the
            // legal-entity state registration, and any other class reads the individual one.
            contratoCliente.InscricaoEstadual = cliente.Aditivos?.Where(x => x.DadoAdicionalOid == (cliente.ClasseOid == Enterprise.Oids.Oid.Classificacao.Pessoa.JURIDICA ? Enterprise.Oids.Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL : Enterprise.Oids.Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL)).FirstOrDefault()?.ValorTexto;
            // The SUFRAMA registration is only read for JURIDICA persons and is null for everyone
            // else.
            contratoCliente.InscricaoSuframa = cliente.ClasseOid == Enterprise.Oids.Oid.Classificacao.Pessoa.JURIDICA ? cliente.Aditivos?.Where(x => x.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA).FirstOrDefault()?.ValorTexto : null;
            // The flag is true only when the stored text is exactly "S". A missing entry defaults
            // to "N" and gives false, and so does a lowercase "s".
            contratoCliente.Contribuinte =  (cliente.Aditivos?.Where(x => x.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE).FirstOrDefault()?.ValorTexto ?? "N") == "S";
            contratoCliente.DataNascimento = cliente.Aditivos?.Where(a => a.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO).FirstOrDefault()?.ValorDataHora;
            contratoCliente.Telefone = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Enterprise.Oids.Oid.Comunicacao.TELEFONE).FirstOrDefault()?.Valor;
            contratoCliente.Celular = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Enterprise.Oids.Oid.Comunicacao.CELULAR).FirstOrDefault()?.Valor;
            contratoCliente.Email = cliente.Comunicacoes?.Where(c => c.CategoriaOid == Enterprise.Oids.Oid.Comunicacao.EMAIL).FirstOrDefault()?.Valor;
            // Each address is converted one by one into an immutable list. A null Enderecos
            // collection stays null and is not turned into an empty list.
            contratoCliente.Enderecos = cliente.Enderecos != null ? ImmutableList.ToImmutableList(
                                            cliente.Enderecos.ToList().Select(e => ConversorEnderecoETLOutput.ConverterObjetoEnderecoEmEnderecoOutput(e))) : null;
            // Keeps the category Oids in their source order, with no sorting, and gives null when
            // Classificacoes is null.
            contratoCliente.Classificacoes = cliente.Classificacoes?
                .Select(c => c.CategoriaOid).ToList();
            #endregion

            return contratoCliente;
        }
    }
}
