/*
 * Builds a ContaAReceberOutput from a ContaAReceber entity. It copies scalar fields, trims text,
 * and takes each related record's Oid and Nome through null-conditional access. Two values need
 * extra lookups: the address text comes from _ObterEndereco, which queries dbContext.Enderecos,
 * and the revenue source name comes from _ObterFonteReceita, which runs raw SQL. Both helpers are
 * static delegates wrapped by Utils.Memoize, and both return an empty string when the id is out of
 * range or nothing is found. The status enums are rendered as a code and a description.
 */
using Enterprise.Models;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.DB;
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Conversores
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.* de mesmo nome
    public static class ConversorContaAReceberOutput
    {
        /// <summary>
        /// dbContext is passed on to the two lookup helpers. cr must be non-null. Its
        /// SituacaoPrevisao and SituacaoProtesto must have values, since .Value is read on both.
        /// </summary>
        public static ContaAReceberOutput ConverterObjetoContaAReceberEmContaAReceberOutput(ContaAReceber cr, EnterpriseDBContext dbContext)
        {
            var output = new ContaAReceberOutput();

            //  1 - OID
            output.Oid = cr.Oid;

            //  2 - Documento de Origem de Receber => 284  - PK => ("DOADOid")
            output.DocumentoDeOrigemAReceberOid = cr.DocumentoDeOrigemAReceberOid;
            output.DocumentoDeOrigemAReceber = cr.DocumentoDeOrigemAReceber?.Codigo?.TrimEnd();

            //  3 - Número => ("CODI")
            output.Numero = cr.Codigo?.TrimEnd();

            //  4 - Série => ("SERI")
            output.Serie = cr.Serie?.TrimEnd();

            //  5 - Descrição => ("NOME")
            output.Descricao = cr.Nome?.TrimEnd();

            //  6 - Valor => ("VVNN")
            // Teria que ter dois valores ou na Moeda base ou na que esta sendo feito o cadastro.
            output.Valor = cr.ValorNaMoeda1.GetValueOrDefault();

            //  7 - Emissão => ("EMIS")
            output.Emissao = cr.Emissao;

            // Programação
            output.Programacao = cr.Programacao;

            //  8 - Valor Ma moeda2
            output.ValorNaMoeda2 = cr.ValorNaMoeda2;

            // Endereco
            output.EnderecoOid = cr.EnderecoOid;
            // The address lookup uses the id already copied into output. Ids of 7 or below give an
            // empty address without touching the database.
            output.Endereco = _ObterEndereco(output.EnderecoOid, dbContext);

            // 9 - TPO => 138  - PK => ("TPOOid")
            output.TpoOid = cr.TpoOid;
            output.TpoNome = cr.Tpo?.Nome?.TrimEnd();
            output.TpoHierarquiaMascara = cr.Tpo?.HierarquiaMascara?.TrimEnd();
            output.TpoHierarquiaNumero = cr.Tpo?.HierarquiaNumero?.TrimEnd();
            output.TpoCodigoReduzido = cr.Tpo?.Codigo?.TrimEnd();

            // 10 - Forma de Pagar => 287  - PK => ("BCCLOid")
            output.FormaDePagarOid = cr.FormaDePagarOid;
            output.FormaDePagar = cr.FormaDePagar?.Nome?.TrimEnd();

            // 11 - Filial => 288  - PK => ("GMOD")
            output.FilialOid = cr.EmitenteOid;
            // For receivables, Filial is the Emitente, whereas the payable converter takes it from
            // Destinatario. FilialOid and EmitenteOid below hold the same id.
            output.Filial = cr.Emitente?.Nome?.TrimEnd();

            // 12 - Grupo de Bordero => 290  - PK => ("CPPAOid")
            output.BorderoReceberOid = cr.BorderoReceberOid;
            output.BorderoReceber = cr.BorderoReceber?.Nome?.TrimEnd();

            // 13 - 
            output.ContaDeCobrancaOid = cr.ContaDeCobrancaOid;
            output.ContaDeCobranca = cr.ContaDeCobranca?.Nome?.TrimEnd();

            // 14 - 
            output.TipoDeCobrancaOid = cr.TipoDeCobrancaOid;
            output.TipoDeCobranca = cr.TipoDeCobranca?.Nome?.TrimEnd();

            // 15 - Tipo => 289  - PK => ("CTCROid")
            output.TipoOid = cr.TipoOid;
            output.Tipo = cr.Tipo?.Nome?.TrimEnd();

            // 16 - 
            output.PortadorOid = cr.PortadorOid;
            output.Portador = cr.Portador?.Nome?.TrimEnd();

            // 17 - Tipo do Vencimento => 291  - PK => ("TVGROid")
            output.TipoDeVencimentoOid = cr.TipoDeVencimentoOid;
            output.TipoDeVencimento = cr.TipoDeVencimento?.Nome?.TrimEnd();

            output.Vencimento = cr.Vencimento;

            output.Pagamento = cr.Pagamento;

            output.LimiteCartorio = cr.LimiteCartorio;

            // CreditoAcumulado is copied as is here, unlike the payable converter, which turns a
            // null into zero.
            output.CreditoAcumulado = cr.CreditoAcumulado;

            output.CotacaoData = cr.CotacaoData;

            output.CotacaoDaMoeda2 = cr.CotacaoDaMoeda2;

            // CodigoInterno is copied without TrimEnd, unlike most text fields in this method.
            output.CodigoInterno = cr.CodigoInterno;

            output.Autorizado = cr.Autorizado;

            output.NumeroCotacaoPedido = cr.NumeroCotacaoPedido;

            output.UltimaBaixaParcial = cr.UltimaBaixaParcial;

            output.FonteReceitaId = cr.FonteReceitaId;
            // FonteReceitaId is converted with ToInt32 before the lookup. An id of 0 or below
            // returns an empty name and runs no query.
            output.FonteReceita = _ObterFonteReceita(output.FonteReceitaId.ToInt32(), dbContext);

            output.DestinatarioOid = cr.DestinatarioOid;
            output.Destinatario = cr.Destinatario?.Nome?.TrimEnd();

            output.Formula = cr.Formula?.TrimEnd();

            output.CodigoBarra = cr.CodigoBarra?.TrimEnd();

            output.NotaFiscalEletronica = cr.NotaFiscalEletronica?.TrimEnd();

            // 18 - Situação => ("SITUOid")
            output.SituacaoOid = cr.SituacaoOid;
            output.Situacao = cr.Situacao?.Nome?.TrimEnd();

            // 19 - Moeda1 => ("VVNN")
            output.Moeda1Oid = cr.Moeda1Oid;
            output.Moeda1 = cr.Moeda1?.Nome?.TrimEnd();

            // 20 - Moeda2 => ("VVNN")
            output.Moeda2Oid = cr.Moeda2Oid;
            output.Moeda2 = cr.Moeda2?.Nome?.TrimEnd();

            // 21 - Emitente
            output.EmitenteOid = cr.EmitenteOid;
            output.Emitente = cr.Emitente?.Nome?.TrimEnd();

            // .Value throws InvalidOperationException when SituacaoPrevisao is null. The code is
            // then parsed back into the enum to fetch its description.
            output.SituacaoPrevisaoCodigo = cr.SituacaoPrevisao.Value.ToInt32();

            var situacaoPrevisao = (SituacaoPrevisao)Enum.Parse(typeof(SituacaoPrevisao), output.SituacaoPrevisaoCodigo.ToString());

            output.SituacaoPrevisao = EnumHelper.GetItemDescription(typeof(SituacaoPrevisao), situacaoPrevisao.ToString());

            // 17 - Situação do Protesto => ("NOVOSITUAPROT")
            output.SituacaoProtestoCodigo = cr.SituacaoProtesto.Value.ToInt32();

            // Uses the same pattern as SituacaoPrevisao. SituacaoProtesto must have a value, or
            // .Value throws.
            var situacaoProtesto = (SituacaoProtesto)Enum.Parse(typeof(SituacaoProtesto), output.SituacaoProtestoCodigo.ToString());

            output.SituacaoProtesto = EnumHelper.GetItemDescription(typeof(SituacaoProtesto), situacaoProtesto.ToString());

            return output;
        }

        /// <summary>
        /// Busca o primeiro endereco
        /// </summary>
        /// <returns></returns>
        public static Func<int, EnterpriseDBContext, string> _ObterEndereco = new Utils.Memoize<int, EnterpriseDBContext, string>((oid, dbContext) =>
        {
            // Ids up to 7 are treated as having no address and return an empty string at once. The
            // query below repeats the Oid > 7 filter.
            if (oid <= 7)
            {
                return "";
            }

            IQueryable<Endereco> query = dbContext.Enderecos.Where(e => e.Oid > 7 && e.Oid == oid);
            // FirstOrDefault returns null when no row has this Oid, and the next check turns that
            // into an empty string.
            Endereco? endereco = query.FirstOrDefault();

            if (endereco == null)
            {
                return "";
            }

            // Rua and Numero always appear, joined by a comma even when either is empty. For
            // example, Rua "Rua A" and Numero "10" give "Rua A, 10".
            var retorno = $"{endereco.Rua?.TrimEnd() ?? ""}, {endereco.Numero?.TrimEnd() ?? ""}";
            // Each optional part is appended after " - " only when it is non-empty. With Bairro
            // "Centro" and the other optional parts empty, the example becomes "Rua A, 10 -
            // Centro".
            retorno += !String.IsNullOrEmpty(endereco.Complemento) ? $" - {endereco.Complemento?.TrimEnd() ?? ""}" : "";
            retorno += !String.IsNullOrEmpty(endereco.Bairro) ? $" - {endereco.Bairro?.TrimEnd() ?? ""}" : "";
            // City and province names are reached through Cidade and then Cidade.Provincia. A null
            // at any step skips that part.
            retorno += !String.IsNullOrEmpty(endereco.Cidade?.Nome) ? $" - {endereco.Cidade?.Nome?.TrimEnd() ?? ""}" : "";
            retorno += !String.IsNullOrEmpty(endereco.Cidade?.Provincia?.Nome) ? $" - {endereco.Cidade?.Provincia?.Nome?.TrimEnd() ?? ""}" : "";

            return retorno;
        })._();

        /// <summary>
        /// Busca a FONTE DE RECEITA
        /// </summary>
        /// <returns></returns>
        public static Func<int, EnterpriseDBContext, string> _ObterFonteReceita = new Utils.Memoize<int, EnterpriseDBContext, string>((idFonteReceita, dbContext) =>
        {
            // Ids of 0 or below mean no revenue source and return empty without running SQL.
            if (idFonteReceita <= 0)
            {
                return "";
            }

            // Rtrim returns the name already right-trimmed. The nolock hint reads FONTERECEITA
            // without taking shared locks.
            string sql = $@"select Rtrim(nome) as nome from FONTERECEITA (nolock) where id >0 and id = {idFonteReceita}";

            var query = ExecutarSQL.Dict(sql, dbContext, null);

            // Only the first row's nome column is used. A null or empty result gives an empty
            // string.
            if (query != null && query.Count > 0)
            {
                return query[0]["nome"];
            }

            return "";
        })._();
    }
}
