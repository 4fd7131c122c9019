/*
 * Builds the data shown for one external price-collection link. The link text is URL-decoded and
 * its last path segment is used to find a HistoricoRecado row, and that row drives every later
 * query. Executar first checks that the row exists; _DadosColetaPrecosOutput then looks it up
 * again and gathers the supplier's address, e-mails and phones, a sales-representative contact,
 * the collection's products with any draft values, and the draft rows themselves. All queries run
 * on the caller's EnterpriseDBContext except the product list, which opens its own SqlConnection
 * from that context's connection string.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ColetaPrecos.Contratos;
using Microsoft.Data.SqlClient;

namespace Enterprise.UseCases.ColetaPrecos
{
    using Endereco = Enterprise.Models.Endereco;
    public class ObterDadosColetaPrecos
    {
        /// <summary>
        /// Returns an ERRO result with code E000A and the validation message when no record matches
        /// the link; otherwise it returns a SUCESSO result. The record lookup runs once during
        /// validation and again while the output is built, both times with the same argument tuple.
        /// </summary>
        public ResultadoOperacao<ObterDadosColetaPrecosOutput> Executar(string IdentificadorAcessoExterno, EnterpriseDBContext dbContext)
        {
            try
            {
                var passoValidacoes = _ExecutarValidacoes(IdentificadorAcessoExterno, dbContext);

                if (!passoValidacoes.DadosValidos)
                {
                    return new ResultadoOperacao<ObterDadosColetaPrecosOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(codigoErro: "E000A", parametros: new Dictionary<string, string>() {
                                { "%mensagem", passoValidacoes.Mensagem }
                            })
                        }
                    };
                }

                return _ContinuarAposValidacoes(IdentificadorAcessoExterno, dbContext);

            }
            catch (Exception erro)
            {
                // Catches failures from any step and converts them into a result object instead of
                // letting them propagate. Such failures include a SingleOrDefault that finds more
                // than one match, or a NULL read into a column that is cast directly.
                var erroResultado = ObterResultadoOperacaoParaExcecao<ObterDadosColetaPrecosOutput>.Obter(erro);
                return erroResultado;
            }
        }

        /// <summary>
        /// Has a single rule: the record looked up from the input must exist. The lookup runs
        /// before the pipeline is built, so the lambda only checks the captured value and ignores
        /// its own string argument.
        /// </summary>
        public ResultadoValidacao<String> _ExecutarValidacoes(string input, EnterpriseDBContext dbContext)
        {
            var historicoRecado = this._ObterDadosAposUrlTratada(input, dbContext);

            return new PipelineValidacoes<String>(input)
                .Adicionar((string _) => historicoRecado != null, "Coleta não encontrada.")
                .Executar();
        }

        /// <summary>
        /// Only reached after validation has found the record, so the output builder dereferences
        /// it without checking it again.
        /// </summary>
        private ResultadoOperacao<ObterDadosColetaPrecosOutput> _ContinuarAposValidacoes(String url, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ObterDadosColetaPrecosOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _DadosColetaPrecosOutput(url, dbContext),
                Erro = null
            };
        }
        private HistoricoRecado? _ObterDadosAposUrlTratada(String url, EnterpriseDBContext dbContext)
        {
            // Decodes the link and keeps the text after its last slash. For example,
            // "base%2Fcoleta%2FX1" decodes to "base/coleta/X1" and yields "X1", while a value with
            // no slash is used whole.
            string decodedUrl = WebUtility.UrlDecode(url);
            string identificadorAcessoExterno = decodedUrl.Split("/").Last();
            
            return this._ObterDadosHistoricoRecado((identificadorAcessoExterno, dbContext));
        }

        /// <summary>
        /// The lookup function is wrapped by MemoizeOneArgument and Memoize, with the (identifier,
        /// context) pair as its single argument. A different context instance therefore counts as a
        /// different argument. It is an instance field, so it lives as long as this object.
        /// </summary>
        Func<(String, EnterpriseDBContext), HistoricoRecado?> _ObterDadosHistoricoRecado = new MemoizeOneArgument<(String, EnterpriseDBContext), HistoricoRecado?>(((string, EnterpriseDBContext) input) =>
        {
            // SingleOrDefault yields null when nothing matches and throws when several rows share
            // the identifier. Rows whose FornecedorOid is 7 or lower are excluded. Item is loaded
            // eagerly because the output reads Item.Observacao.
            var historicoRecado = input.Item2.HistoricoRecado
                            .Where(x => x.IdentificadorAcessoExterno == input.Item1)
                            .Where(x => x.FornecedorOid > 7)
                            .Include(h => h.Item).SingleOrDefault();

            if (historicoRecado == null)
            {
                return null;
            }

            return historicoRecado;
        }).Memoize();

        private string _FormatarTempoFaltante(DateTime? validade)
        {
            // Subtracting from a null validade gives null, and every part then becomes "00". A
            // deadline 2 days, 3 h, 4 min and 5 s after local now gives "02 : 03 : 04 : 05". A
            // past deadline gives negative parts such as "-01", and more than 99 days shows three
            // digits.
            TimeSpan? TempoFaltanteParaPreenchimento = validade - DateTime.Now;
            string dias = TempoFaltanteParaPreenchimento.HasValue ? TempoFaltanteParaPreenchimento.Value.Days.ToString("D2") : "00";
            string horas = TempoFaltanteParaPreenchimento.HasValue ? TempoFaltanteParaPreenchimento.Value.Hours.ToString("D2") : "00";
            string minutos = TempoFaltanteParaPreenchimento.HasValue ? TempoFaltanteParaPreenchimento.Value.Minutes.ToString("D2") : "00";
            string segundos = TempoFaltanteParaPreenchimento.HasValue ? TempoFaltanteParaPreenchimento.Value.Seconds.ToString("D2") : "00";
            string resultado = $"{dias} : {horas} : {minutos} : {segundos}";
            return resultado;
        }
        /// <summary>
        /// Returns only the Valor strings of the supplier's communication rows. When telefone is
        /// true it selects the TELEFONE and FAX categories; when false it selects EMAIL. Rows are
        /// ordered by category, and within one category by EnderecoOid descending. An empty list
        /// comes back when nothing matches.
        /// </summary>
        private List<string> _ObterDadosComunicacaoColetaPrecos(int rFornecedor, bool telefone, EnterpriseDBContext dbContext)
        {
            List<string> listaComunicacao = dbContext.Comunicacoes
            .Where(c => c.Oid > 7 && (telefone == true ? c.CategoriaOid == Oids.Oid.Comunicacao.TELEFONE || c.CategoriaOid == Oids.Oid.Comunicacao.FAX : c.CategoriaOid == Oids.Oid.Comunicacao.EMAIL) && c.ItemOid == rFornecedor)
            .OrderBy(c => c.CategoriaOid) 
            .ThenByDescending(c => c.EnderecoOid) 
            .Select(c => c.Valor)       
            .ToList();

            return listaComunicacao;
        }
        /// <summary>
        /// Takes the first non-deleted address of the supplier, skipping the row with Oid 7, with
        /// its city, province and person loaded for the output fields. Returns null when none
        /// exists, and the caller reads it through null-conditional access.
        /// </summary>
        private Endereco _ObterEnderecoFornecedor(int rFornecedor, EnterpriseDBContext dbContext)
        {
            var Endereco = dbContext.Enderecos
            .Where(e => e.PessoaOid == rFornecedor && !e.Excluido && e.Oid != 7)
            .Include(c => c.Cidade)
            .ThenInclude(p => p.Provincia)
            .Include(x => x.Pessoa)
            .FirstOrDefault();
            return Endereco;
        }
        public List<RascunhoFornecedorColetaOutput> _ObterRascunhoFornecedorColeta(List<DadosProdutosColetaOutput> produtos, int fornecedorOid, EnterpriseDBContext dbContext)
        {        
            // The detail ids of the products listed for the link limit which draft rows are read.
            // Contains becomes an IN filter in SQL, so an empty product list yields an empty
            // result.
            var oids = produtos
                .Select(Produto => Produto.DetalheColetaOid)
                .ToList();
            // A draft counts as unavailable when its quantity is null or zero, and the rows come
            // back sorted by DetalheColetaOid.
            var rascunho = dbContext.RascunhoFornecedorColeta
                .Where(x => x.Oid > 7 && x.FornecedorOid == fornecedorOid)
                .Where(x => oids.Contains(x.DetalheColetaOid))
                .Select(p => new RascunhoFornecedorColetaOutput
                {
                    Oid = p.Oid,
                    FornecedorOid = p.FornecedorOid,
                    DetalheColetaOid = p.DetalheColetaOid,
                    Quantidade = p.Quantidade,
                    PrecoUnitario = p.PrecoUnitario,
                    PrazoEntregaEmDias = p.PrazoEntregaEmDias,
                    indisponivel = p.Quantidade == null || p.Quantidade == 0,
                })
                .OrderBy(x => x.DetalheColetaOid)
                .ToList();

            return rascunho;
        }
        public List<DadosProdutosColetaOutput> _ListarProdutosColetaRascunho(String identificadorAcessoExterno, EnterpriseDBContext dbContext)
        { 
            // Runs raw SQL on a separate SqlConnection built from the context's connection string.
            // The using blocks close the reader, command and connection even when reading throws.
            using (SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                connection.Open();
                // The INNER JOIN on FORNECEDORCOLETA keeps only the detail lines assigned to the
                // message's supplier. The LEFT JOIN on RascunhoFornecedorColeta adds that
                // supplier's draft values, which are NULL when no draft was saved. The brand comes
                // from the product's linked person and the model is right-trimmed.
                string query = @"SELECT  DC.OID AS DetalheColetaOid, DC.QUANTIDADE as Quantidade, B.NOME as Marca, RTRIM(PR.MODELO) as Modelo, INSUMO.NOME as ProdutoCodigo,
                        rfc.QUANTIDADE as QuantidadePreenchidaRascunho, Rfc.PRECOUNITARIO as PrecoUnitarioPreenchidoRascunho, rfc.PRAZOENTREGAEMDIAS as PrazoEntregaEmDiasPreenchidoRascunho
                        FROM COLETA_R C
                        LEFT JOIN DETALHECOLETA DC ON C.OID = DC.RCOLETA
                        LEFT JOIN DETALHESOLICITACAO DS ON DC.RDETALHESOLICITACAO = DS.OID
                        LEFT JOIN INSUMO_R INSUMO ON DS.RINSUMO = INSUMO.OID 
                        LEFT JOIN UNIDADE_R UNIDADE ON DS.RUNIDADE = UNIDADE.OID
                        LEFT JOIN HistoricoRecado HR ON C.OID = HR.rItem 
                        LEFT JOIN PRODUTOCAD PR ON PR.Codpro = INSUMO.CODIGOEXTERNO
                        LEFT JOIN PESSOA_R B ON PR.CODFOR = B.OID
                        INNER JOIN FORNECEDORCOLETA FC ON DC.OID = FC.RDETALHECOLETA and FC.RFORNECEDOR =  HR.rFornecedor
                        LEFT JOIN RascunhoFornecedorColeta RFC on RFC.rFornecedor = FC.rFornecedor and RFC.rDetalheColeta =  FC.rDetalheColeta
                        WHERE C.OID > 7 AND HR.IdentificadorAcessoExterno = @identificadorAcessoExterno";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    // The identifier is sent as a parameter, and a null is passed as DBNull, which
                    // matches no rows in the equality filter.
                    command.Parameters.AddWithValue("@identificadorAcessoExterno", (object)identificadorAcessoExterno ?? DBNull.Value);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        List<DadosProdutosColetaOutput> dadosProdutosColetaOutput = new List<DadosProdutosColetaOutput>();
                        while (reader.Read())
                        {
                            // Missing draft values map to zero and mark the line unavailable, and
                            // so does a saved quantity of zero. MarcaOuModelo uses the brand name
                            // and falls back to the model when the brand is NULL. ProdutoCodigo,
                            // Quantidade and DetalheColetaOid are cast directly, so a NULL in any
                            // of them throws.
                            var produtoColetaOutput = new DadosProdutosColetaOutput()
                            {
                                ProdutoCodigo = (string)reader["ProdutoCodigo"],
                                MarcaOuModelo = reader["Marca"] as string ?? reader["Modelo"] as string,
                                Quantidade = (decimal)reader["Quantidade"],
                                DetalheColetaOid = (int)reader["DetalheColetaOid"],
                                QuantidadePreenchidaRascunho = reader["QuantidadePreenchidaRascunho"] == DBNull.Value ? decimal.Zero : (decimal)reader["QuantidadePreenchidaRascunho"],
                                PrecoUnitarioPreenchidoRascunho = reader["PrecoUnitarioPreenchidoRascunho"] == DBNull.Value ? decimal.Zero: (decimal)reader["PrecoUnitarioPreenchidoRascunho"],
                                PrazoEntregaEmDiasPreenchidoRascunho = reader["PrazoEntregaEmDiasPreenchidoRascunho"] == DBNull.Value ? 0 : (int)reader["PrazoEntregaEmDiasPreenchidoRascunho"],
                                indisponivel = reader["QuantidadePreenchidaRascunho"] == DBNull.Value || (decimal)reader["QuantidadePreenchidaRascunho"] == decimal.Zero
                            };

                            dadosProdutosColetaOutput.Add(produtoColetaOutput);
                        }
                        reader.Close();
                        return dadosProdutosColetaOutput;
                    }
                }
            }
        }
        /// <summary>
        /// Joins groupings to people on ItemOid and keeps groupings whose GrupoOid is in the list
        /// and whose item has a classification with CategoriaOid 1000. Returns the name from the
        /// match with the lowest GrupoOid, in an output object that has only Contato set, or null
        /// when nothing matches.
        /// </summary>
        public ObterDadosColetaPrecosOutput _ObterContatoRepresentanteComercial(EnterpriseDBContext dbContext, List<int> historicoRecadoRFornecedor)
        {         
            var ContatoRepresentanteComercial =dbContext.Agrupamentos
            .Join(dbContext.Pessoas,
                  a => a.ItemOid,
                  f => f.Oid,
                  (a, f) => new { a, f })
            .Where(h => historicoRecadoRFornecedor.Contains(h.a.GrupoOid)
                        && dbContext.Classificacoes
                            .Any(c => c.CategoriaOid == 1000 && c.ItemOid == h.a.ItemOid))
            .OrderBy(h => h.a.GrupoOid)
            .Select(h => new ObterDadosColetaPrecosOutput
            {
                Contato = h.f.Nome
            })
            .FirstOrDefault();

            return ContatoRepresentanteComercial;
        }
        private ObterDadosColetaPrecosOutput _DadosColetaPrecosOutput(String url, EnterpriseDBContext dbContext)
        {

            // Looks the record up again with the same arguments used during validation, and
            // dereferences it without a null check.
            var historicoRecado = this._ObterDadosAposUrlTratada(url, dbContext);
            var Endereco = this._ObterEnderecoFornecedor(historicoRecado.FornecedorOid, dbContext);
            var produtos = this._ListarProdutosColetaRascunho(historicoRecado.IdentificadorAcessoExterno, dbContext);
            var contatoRepre = this._ObterContatoRepresentanteComercial(dbContext, new List<int>() { historicoRecado.FornecedorOid });
            // Must come after the product list, because the draft query filters on the products'
            // detail ids.
            var rascunhoProduto = this._ObterRascunhoFornecedorColeta(produtos, historicoRecado.FornecedorOid, dbContext);
            // The supplier id drives the address, contact and communication lookups. E-mails and
            // phones are queried separately while the object is built, and the contact name is
            // placed both in the supplier block and at the top level.
            ObterDadosColetaPrecosOutput result = new ObterDadosColetaPrecosOutput()
            {
                HistoricoRecado = new HistoricoRecadoOutput()
                {
                    Oid = historicoRecado.Oid,
                    ItemOid = historicoRecado.ItemOid,
                    CategoriaOid = historicoRecado.CategoriaOid,
                    CriadoPorOid = historicoRecado.CriadoPorOid,
                    LidoPorOid = historicoRecado.LidoPorOid,
                    Assunto = historicoRecado.Assunto,
                    Texto = historicoRecado.Texto,
                    Contato = historicoRecado.Contato,
                    TelefoneContato = historicoRecado.TelefoneContato,
                    DataCriacao = historicoRecado.DataCriacao,
                    DataLeitura = historicoRecado.DataLeitura,
                    IdentificadorAcessoExterno = historicoRecado.IdentificadorAcessoExterno,                   
                    FornecedorOid = historicoRecado.FornecedorOid,
                    Validade = historicoRecado.Validade,
                    FormaDePagarOid = historicoRecado.FormaDePagarOid,
                    ValorFrete = historicoRecado.ValorFrete,
                    ValorOutrasDespesas = historicoRecado.ValorOutrasDespesas,
                    Encerrado = historicoRecado.Encerrado,
                    ObservacaoRascunho = historicoRecado.ObservacaoRascunho,
                    ObservacaoColeta = historicoRecado.Item?.Observacao,
                    TempoFaltanteParaPreenchimento = _FormatarTempoFaltante(historicoRecado.Validade),   
                },
                DadosDoFornecedorColeta = new DadosDoFornecedorColetaOutput()
                {
                    Rua = Endereco?.Rua,
                    Numero = Endereco?.Numero,
                    Bairro = Endereco?.Bairro,
                    CidadeProvincia = Endereco?.Cidade?.Nome,
                    Sigla = Endereco?.Cidade?.Provincia?.Sigla,
                    Cep = Endereco?.Cep,
                    Nome = Endereco?.Pessoa?.RazaoSocial,
                    Contato = contatoRepre?.Contato,
                    CNPJ = Endereco?.Pessoa?.Identificador,
                    Emails = _ObterDadosComunicacaoColetaPrecos(historicoRecado.FornecedorOid, false, dbContext),
                    Telefones = _ObterDadosComunicacaoColetaPrecos(historicoRecado.FornecedorOid, true, dbContext)
                },
                ProdutosColetaERascunho = new ProdutosColetaERascunhoOutput()
                {
                    DadosProdutosColeta= produtos,
                    RascunhoFornecedorColeta= rascunhoProduto,
                },
                Contato = contatoRepre?.Contato
            };

            return result;
        }
    }
}
