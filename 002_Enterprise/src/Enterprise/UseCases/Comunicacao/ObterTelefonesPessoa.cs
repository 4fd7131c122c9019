/*
 * Looks up a person's phone-type communication records, optionally limited to one address, and
 * returns them trimmed and ordered, with an area code optionally put in front. Executar validates
 * the input first and turns any rule failure into an E000A error result and any thrown exception
 * into a failed result; only then does it run the query. The area code comes from the city of the
 * record's linked address. It is added only when the caller does not opt out, the number does not
 * already seem to carry one, and the requesting user's branch has the include-area-code parameter
 * set to S. User data and that branch parameter are fetched through static memoized function
 * fields that every call of the class shares.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComum;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Enterprise.UseCases.Comunicacao
{
    /// <summary>
    /// Caso de uso que obtém telefones de uma pessoa.
    /// </summary>
    public class ObterTelefonesPessoa : IObterTelefonesPessoa
    {
        public record Input
        {
            /// <summary>
            /// Identificador único da pessoa.
            /// </summary>
            public int PessoaOid
            {
                get;
                set;
            }

            /// <summary>
            /// Tipo da comunicação pode ser uma das seguintes:
            ///     TipoComunicacao.Telefone
            ///     TipoComunicacao.TelefoneCelular
            ///     TipoComunicacao.Fax
            ///     TipoComunicacao.WhatsApp
            /// Se não informado, são considerados TipoComunicacao.Telefone e TipoComunicacao.TelefoneCelular.
            /// </summary>
            public List<TipoComunicacao> Tipos
            {
                get;
                set;
            }

            /// <summary>
            /// Identificador único do endereço da pessoa. É um parâmetro <b>opcional</b>. Deve ser NULL para retornar telefones da pessoa e 
            /// <u>não</u> os telefones de um endereço específico da mesma.
            /// </summary>
            public int? EnderecoOid
            {
                get;
                set;
            }

            /// <summary>
            /// Indica se o telefone com DDD será incluído na resposta. Deve informar TRUE quando o objetivo for ignorar a inclusão do DDD.
            /// </summary>
            /// <remarks>
            /// A inclusão do DDD no telefone é controlada pelo parâmetro "Incluir o DDD do Endereço no Número do Telefone" da filial do usuário;
            /// o DDD é incluído quando o valor do parâmetro for "S".
            /// </remarks>
            public bool NaoIncluirDdd
            {
                get;
                set;
            }

            /// <summary>
            /// Identificador único do usuário que está solicitando a execução deste caso de uso.
            /// </summary>
            public int UsuarioOid
            {
                get;
                set;
            }
        }

        public record Output
        {
            public List<OutputItem> Telefones
            {
                get;
                set;
            }
        }

        public record OutputItem
        {
            public string Numero
            {
                get;
                set;
            }

            public TipoComunicacao Tipo
            {
                get;
                set;
            }
        }

        /// <inheritdoc/>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            // Exceptions from validation, the query or the parameter lookups are converted by
            // ObterResultadoOperacaoParaExcecao, so callers get a failed result instead of an
            // exception.
            try
            {
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDadosUsuario));
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        /// <inheritdoc cref="IObterTelefonesPessoa.ExecutarValidacoes(Input, out ErroSistema)"/>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The null check comes first so the later rules can read properties. PessoaOid and,
            // when given, EnderecoOid must exceed 7. UsuarioOid must exceed 7 or be exactly 1. A
            // null or empty Tipos passes here and is defaulted later.
            ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")

                .Adicionar(p => p.PessoaOid > 7, p => $@"Campo ""{nameof(p.PessoaOid)}"" deve ser maior que {7}.")

                .Adicionar(p => p.Tipos == null || p.Tipos.Count == 0 || p.Tipos.All(q => _ObterTiposComunicacaoValidos().Contains(q)), "Tipo de comunicação inválido.")

                .Adicionar(p => !p.EnderecoOid.HasValue || p.EnderecoOid > 7, p => $@"Se informado, campo ""{nameof(p.EnderecoOid)}"" deve ser maior que {7}.")

                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")

                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The validation pipeline's message is put in place of the %mensagem placeholder
                // of the E000A template.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { {"%mensagem", resultadoValidacao.Mensagem } })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        /// <inheritdoc cref="IObterTelefonesPessoa.ContinuarAposValidacoes(Input, EnterpriseDBContext)"/>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            List<TipoComunicacao> tipos = input.Tipos;

            // A null or empty list means Telefone plus TelefoneCelular, as the Input documentation
            // states.
            if (tipos == null || tipos.Count == 0)
            {
                tipos = new List<TipoComunicacao> { TipoComunicacao.Telefone, TipoComunicacao.TelefoneCelular };
            }

            // CategoriaOid holds the enum's integer value, so the requested types are cast to int
            // before comparing. Records of the person (ItemOid) with a blank Valor are dropped.
            IQueryable<Enterprise.Models.Comunicacao> queryComunicacao = dbContext.Comunicacoes
                .Where(p => p.ItemOid == input.PessoaOid)
                .Where(p => tipos.Select(q => (int)q).Contains(p.CategoriaOid))
                .Where(p => !string.IsNullOrWhiteSpace(p.Valor))
                ;

            // Without EnderecoOid, the person's records are returned whatever address they are
            // linked to.
            if (input.EnderecoOid.HasValue)
            {
                queryComunicacao = queryComunicacao.Where(p => p.EnderecoOid == input.EnderecoOid);
            }

            // Sorting by type and then by Oid gives a stable order, for example all Telefone
            // records before TelefoneCelular ones, if the enum values follow that order.
            IOrderedQueryable<Enterprise.Models.Comunicacao> orderedQueryable = queryComunicacao
                .OrderBy(p => p.CategoriaOid)
                .ThenBy(p => p.Oid)
                ;

            // The Ddd subquery looks at the address whose Oid equals the record's EnderecoOid, and
            // only if that Oid is above 7. It trims the city's DDD and keeps its last two
            // characters, e.g. " 011 " becomes "011", then "11". ToList runs the whole projection
            // in one query.
            var comunicacoes = orderedQueryable
                .Select(p => new
                {
                    Ddd = dbContext.Enderecos.Where(q => q.Oid == p.EnderecoOid).Where(q => q.Oid > 7).Select(p => p.Cidade.DDD.Trim().Substring(p.Cidade.DDD.Trim().Length - 2)).First(),
                    Numero = p.Valor.Trim(),
                    Tipo = (TipoComunicacao)p.CategoriaOid
                }).ToList()
                ;

            // With NaoIncluirDdd set, each trimmed Valor is returned unchanged; otherwise every
            // item goes through _AdicionarDddTelefone.
            return new Output
            {
                Telefones = comunicacoes.Select(p => new OutputItem
                {
                    Numero = input.NaoIncluirDdd ? p.Numero : _AdicionarDddTelefone(p.Ddd, p.Numero, input.UsuarioOid, dbContext, obterDadosUsuario),
                    Tipo = p.Tipo
                }).ToList()
            };
        }

        /// <inheritdoc cref="IObterTelefonesPessoa.AdicionarDddTelefone(string, string, int, EnterpriseDBContext, IObterDadosUsuario)"/>
        public static string _AdicionarDddTelefone(string ddd, string numero, int usuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            // A blank ddd, or a number that already looks prefixed, returns the number unchanged
            // and skips the user and parameter lookups.
            if (!string.IsNullOrWhiteSpace(ddd) && !_VerificarNumeroTemDdd(ddd, numero))
            {
                ObterDadosUsuarioOutput dadosUsuario = _ObterDadosUsuario((usuarioOid, dbContext, obterDadosUsuario));

                // The requesting user's OidFilial picks the branch whose parameter decides. With
                // ddd "11" and number "91234-5678" the result is "(11) 91234-5678".
                if (_ObterParametroIncluirDddEnderecoNumeroTelefone((dadosUsuario.OidFilial, dbContext)))
                {
                    return $"({ddd}) {numero}";
                }
            }

            return numero;
        }

        /// <inheritdoc cref="IObterTelefonesPessoa._VerificarNumeroTitemDdd"/>
        public static bool _VerificarNumeroTemDdd(string ddd, string numero)
        {
            // A leading parenthesis counts as an area code unless, once spaces are removed, it is
            // empty: "(11)9..." counts, "( ) 9..." does not.
            if (numero.StartsWith("("))
            {
                if (!new string(numero.Where(p => p != ' ').ToArray()).StartsWith("()"))
                {
                    return true;
                }
            }

            // Only letters and digits are counted, so spaces, dashes and parentheses are ignored.
            // "11 91234-5678" gives "11912345678", 11 characters, so it is treated as already
            // prefixed. A 12-character value starting with 0, such as "011912345678", also counts.
            string numeroDigitos = new string(numero.Where(char.IsLetterOrDigit).ToArray());

            if (numeroDigitos.Length is 11 or 10)
            {
                return true;
            }
            else if (numeroDigitos.Length == 12 && numeroDigitos.StartsWith("0"))
            {
                return true;
            }

            // Shorter numbers count as prefixed only with an explicit form of the given ddd:
            // "(11)", "(011)", "11-" or "011-". "91234-5678" with ddd "11" has 9 digits and none
            // of these forms, so it returns false.
            if (numero.StartsWith($@"({ddd})") || numero.StartsWith($@"(0{ddd})") || numero.StartsWith($@"{ddd}-") || numero.StartsWith($@"0{ddd}-"))
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IObterTelefonesPessoa.ObterTiposComunicacaoValidos"/>
        private static IEnumerable<TipoComunicacao> _ObterTiposComunicacaoValidos()
        {
            // Validation checks each requested type against these four values; any other enum
            // value fails with "Tipo de comunicação inválido."
            yield return TipoComunicacao.Telefone;
            yield return TipoComunicacao.TelefoneCelular;
            yield return TipoComunicacao.Fax;
            yield return TipoComunicacao.WhatsApp;
        }

        /// <summary>
        /// The user lookup is wrapped with MemoizeOneArgument and kept in a static field. Its
        /// argument is the whole tuple, so the context and the service instance are part of the key
        /// as well as the user id.
        /// </summary>
        private static readonly Func<(int, EnterpriseDBContext, IObterDadosUsuario), ObterDadosUsuarioOutput> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext, IObterDadosUsuario), ObterDadosUsuarioOutput>(p =>
        {
            var (usuarioOid, dbContext, obterDadosUsuario) = p;
            return obterDadosUsuario.Executar(usuarioOid, dbContext).RBang();
        })
        .Memoize()
        ;

        /// <summary>
        /// Keyed on the branch id together with the context. It reads the branch's
        /// INCLUIR_DDD_DO_ENDERECO_NO_TELEFONE parameter for use by _AdicionarDddTelefone.
        /// </summary>
        private static readonly Func<(int oidFilial, EnterpriseDBContext), bool> _ObterParametroIncluirDddEnderecoNumeroTelefone = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(p =>
        {
            var (oidFilial, dbContext) = p;

            ObterParametroInput inputParametro = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComum.Filial.INCLUIR_DDD_DO_ENDERECO_NO_TELEFONE,
                OidItem = oidFilial
            };

            ObterParametroOutput outputParametro = new ObterParametros().Executar(inputParametro, dbContext, true).RBang();
            var valorParametro = outputParametro?.Valor;

            // The comparison ignores case, so "S" and "s" both enable the area code. A null value,
            // or any other value, yields false.
            if (valorParametro != null && string.Compare(valorParametro, "S", true) == 0)
            {
                return true;
            }

            return false;
        })
        .Memoize();
    }
}
