/*
 * Builds the Aditivo records that hold a person's extra data (CPF/CNPJ, state registration,
 * taxpayer flag, birth date, Suframa registration). Every builder first searches
 * dbContext.Aditivos for a record with the same DadoAdicionalOid and ItemOid and reuses it. If
 * none is found, it creates one with a fresh Oid from GerarOid, then overwrites its value. The
 * methods only return the objects; nothing here adds the new ones to dbContext or saves changes,
 * so the caller must persist them. Creation fills every field with defaults, while the update path
 * touches only the fields the input supplies.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.Pessoa.Helpers
{
    /// <summary>
    /// Helper responsável por criar/atualizar aditivos de pessoa
    /// </summary>
    public static class AditivosPessoaHelper
    {
        /// <summary>
        /// Cria ou obtém aditivo para CPF/CNPJ
        /// </summary>
        public static Aditivo CriarOuObterAditivoCpfCnpj(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            // Any TipoPessoa other than "PJ", including null, is handled as a natural person and
            // uses the CPF key.
            var oidDadoAdicional = dados.TipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.CNPJ : Oid.DadoAdicional.PessoaFisica.CPF;

            // If several rows share the same key and item, FirstOrDefault reuses whichever comes
            // first; a new Aditivo gets its own Oid from GerarOid.
            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == oidDadoAdicional && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidItem,
                    DadoAdicionalOid = oidDadoAdicional
                };

            // A blank identifier, or one that is all zeros after the mask is removed, is stored as
            // an empty string. Otherwise it is stored masked, e.g. "12345678909" for PF becomes
            // "123.456.789-09". ObterIdentificadorCorrigido throws if the digits do not match the
            // expected count.
            aditivo.ValorTexto = IdentificadorPessoaHelper.NecessarioValidar(dados.CpfCnpj, dados.TipoPessoa)
                                ? IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj, dados.TipoPessoa)
                                : string.Empty;

            return aditivo;
        }

        /// <summary>
        /// Cria ou obtém aditivo para Inscrição Estadual
        /// </summary>
        public static Aditivo CriarOuObterAditivoInscricaoEstadual(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            var oidDadoAdicional = dados.TipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL : Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL;

            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == oidDadoAdicional && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidItem,
                    DadoAdicionalOid = oidDadoAdicional
                };

            // Blank or whitespace-only input is stored as "ISENTO" instead of being left empty.
            aditivo.ValorTexto = !string.IsNullOrWhiteSpace(dados.InscricaoEstadual) ? dados.InscricaoEstadual : "ISENTO";

            return aditivo;
        }

        /// <summary>
        /// Cria ou obtém aditivo para Contribuinte
        /// </summary>
        public static Aditivo CriarOuObterAditivoContribuinte(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE
                };

            // Contribuinte is compared with true, so both null and false are stored as "N",
            // matching how ConversorPessoaOutput reads it back.
            aditivo.ValorTexto = dados.Contribuinte == true ? "S" : "N";

            return aditivo;
        }

        /// <summary>
        /// Cria ou obtém aditivo para Data de Nascimento
        /// </summary>
        public static Aditivo CriarOuObterAditivoDataNascimento(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO
                };

            // A null birth date is written as well, which clears any date already stored on a
            // reused record.
            aditivo.ValorDataHora = dados.DataNascimento;

            return aditivo;
        }

        /// <summary>
        /// Cria ou obtém aditivo para Inscrição Suframa (apenas PJ)
        /// </summary>
        public static Aditivo CriarOuObterAditivoInscricaoSuframa(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            var aditivo = dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA && a.ItemOid == oidItem)
                .FirstOrDefault() ?? new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    ItemOid = oidItem,
                    DadoAdicionalOid = Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA
                };

            // The value is copied as given, so null or blank input replaces a stored registration.
            aditivo.ValorTexto = dados.InscricaoSuframa;

            return aditivo;
        }

        /// <summary>
        /// Cria lista de aditivos para uma pessoa
        /// </summary>
        public static List<Aditivo> CriarListaDeAditivos(CadastrarPessoaInput dados, int oidItem, EnterpriseDBContext dbContext)
        {
            var aditivos = new List<Aditivo>();

            // On creation all four common records are always returned, even when the input leaves
            // their fields empty.
            aditivos.Add(CriarOuObterAditivoCpfCnpj(dados, oidItem, dbContext));
            aditivos.Add(CriarOuObterAditivoInscricaoEstadual(dados, oidItem, dbContext));
            aditivos.Add(CriarOuObterAditivoContribuinte(dados, oidItem, dbContext));
            aditivos.Add(CriarOuObterAditivoDataNascimento(dados, oidItem, dbContext));

            // Suframa is added only when TipoPessoa is exactly "PJ".
            if (dados.TipoPessoa == "PJ")
            {
                aditivos.Add(CriarOuObterAditivoInscricaoSuframa(dados, oidItem, dbContext));
            }

            // Each builder above returns an object, so this filter keeps every entry.
            return aditivos.Where(a => a != null).ToList();
        }

        /// <summary>
        /// Cria lista de aditivos para atualização de pessoa existente
        /// </summary>
        public static List<Aditivo> CriarListaDeAditivosParaAtualizar(EditarPessoaInput dados, int oidItem, string tipoPessoa, EnterpriseDBContext dbContext)
        {
            // Each field is updated only when the input supplies it. A blank string or a null
            // value means "leave unchanged", so this path cannot clear a stored value, and the
            // list is empty when nothing is supplied.
            var aditivos = new List<Aditivo>();

            // The person type comes from the tipoPessoa parameter, not from the input.
            if (!string.IsNullOrWhiteSpace(dados.CpfCnpj))
            {
                var oidDadoAdicional = tipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.CNPJ : Oid.DadoAdicional.PessoaFisica.CPF;
                var aditivo = dbContext.Aditivos
                    .Where(a => a.DadoAdicionalOid == oidDadoAdicional && a.ItemOid == oidItem)
                    .FirstOrDefault() ?? new Aditivo
                    {
                        Oid = new GerarOid().Executar<Aditivo>(dbContext),
                        ItemOid = oidItem,
                        DadoAdicionalOid = oidDadoAdicional
                    };
                // Unlike creation, NecessarioValidar is not consulted here. An all-zero identifier
                // is stored masked (e.g. "000.000.000-00" for PF), and a value that is not 11 or
                // 14 digits after unmasking makes ObterIdentificadorCorrigido throw.
                aditivo.ValorTexto = IdentificadorPessoaHelper.ObterIdentificadorCorrigido(dados.CpfCnpj, tipoPessoa);
                aditivos.Add(aditivo);
            }

            if (!string.IsNullOrWhiteSpace(dados.InscricaoEstadual))
            {
                var oidDadoAdicional = tipoPessoa == "PJ" ? Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL : Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL;
                var aditivo = dbContext.Aditivos
                    .Where(a => a.DadoAdicionalOid == oidDadoAdicional && a.ItemOid == oidItem)
                    .FirstOrDefault() ?? new Aditivo
                    {
                        Oid = new GerarOid().Executar<Aditivo>(dbContext),
                        ItemOid = oidItem,
                        DadoAdicionalOid = oidDadoAdicional
                    };
                // The state registration is stored as typed; the "ISENTO" default from creation
                // does not apply to updates.
                aditivo.ValorTexto = dados.InscricaoEstadual;
                aditivos.Add(aditivo);
            }

            // Contribuinte is nullable here, so false is written as "N" while null skips the
            // record entirely.
            if (dados.Contribuinte.HasValue)
            {
                var aditivo = dbContext.Aditivos
                    .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE && a.ItemOid == oidItem)
                    .FirstOrDefault() ?? new Aditivo
                    {
                        Oid = new GerarOid().Executar<Aditivo>(dbContext),
                        ItemOid = oidItem,
                        DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.CONTRIBUINTE
                    };
                aditivo.ValorTexto = dados.Contribuinte.Value ? "S" : "N";
                aditivos.Add(aditivo);
            }

            // Only a supplied date is written, so an existing birth date cannot be cleared through
            // this path.
            if (dados.DataNascimento.HasValue)
            {
                var aditivo = dbContext.Aditivos
                    .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO && a.ItemOid == oidItem)
                    .FirstOrDefault() ?? new Aditivo
                    {
                        Oid = new GerarOid().Executar<Aditivo>(dbContext),
                        ItemOid = oidItem,
                        DadoAdicionalOid = Oid.DadoAdicional.PessoaFisicaJuridica.DATA_NASCIMENTO
                    };
                aditivo.ValorDataHora = dados.DataNascimento;
                aditivos.Add(aditivo);
            }

            // Suframa is updated only for "PJ" and only when a non-blank value is sent.
            if (tipoPessoa == "PJ" && !string.IsNullOrWhiteSpace(dados.InscricaoSuframa))
            {
                var aditivo = dbContext.Aditivos
                    .Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA && a.ItemOid == oidItem)
                    .FirstOrDefault() ?? new Aditivo
                    {
                        Oid = new GerarOid().Executar<Aditivo>(dbContext),
                        ItemOid = oidItem,
                        DadoAdicionalOid = Oid.DadoAdicional.PessoaJuridica.INSCRICAO_SUFRAMA
                    };
                aditivo.ValorTexto = dados.InscricaoSuframa;
                aditivos.Add(aditivo);
            }

            // Records come out in a fixed order: identifier, state registration, taxpayer, birth
            // date, Suframa, each only if its field was supplied.
            return aditivos;
        }
    }
}
