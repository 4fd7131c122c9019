/*
 * Creates or updates one e-commerce SKU variation of a product inside a single transaction.
 * Executar opens the transaction and runs _ExecutarValidacoes, a pipeline of rules over the input
 * and database lookups. Only when those rules pass does it call _ContinuarAposValidacoes, which
 * either builds a new SkuProdutoECommerce or patches the stored one, then saves. The idVariacao
 * argument picks the mode: a positive value means update, and zero means inclusion. Database
 * lookups go through per-instance MemoizeOneArgument wrappers keyed on the argument and the
 * DbContext, and validation and persistence both use them. Any exception rolls the transaction
 * back and is turned into an error result.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using static Enterprise.Utils.Parametros;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.Semente;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.ProdutoECommerce
{
    using Produto = Enterprise.Models.Produto;
    /// <summary>
    /// Holds the lookup wrappers as instance fields, so whatever state they keep belongs to one
    /// instance and the DbContext passed with each call.
    /// </summary>
    public class CadastrarAtualizarVariacao
    {
        /// <summary>
        /// Entry point; idVariacao 0 creates a variation under idProdutoECommerce, a positive
        /// idVariacao updates that variation. Returns SUCESSO with the saved entity, or ERRO with a
        /// message.
        /// </summary>
        public ResultadoOperacao<CadastrarAtualizarVariacaoOutput> Executar(int idProdutoECommerce, int idVariacao, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The try opens before BeginTransaction so that a failure anywhere, including in
            // validation queries or ID generation, reaches the Rollback in the catch.
            try
            {
                // Validation runs inside the transaction, so its reads, the ID seed request and
                // the final writes belong to the same unit of work.
                transactionContext.BeginTransaction(dbContext);

                // This helper is only used when dados is null, to produce an "invalid input"
                // validation result without running any rule (each rule dereferences dados).
                var dadosInvalidosValidacao = new DadosInvalidosValidacao<CadastrarAtualizarVariacaoInput>();
                // A null payload skips the rule pipeline entirely, because the rules and the
                // OidPlataforma normalisation would throw on a null dados.
                var resultadoValidacao = dados != null ? _ExecutarValidacoes(idProdutoECommerce, idVariacao, dados, dbContext) : dadosInvalidosValidacao.ObterResutadoInvalidoInputDados();
                // On failed validation the rule's message is placed into the E000A template
                // through the "%mensagem" placeholder, and no entity is added or updated.
                var resultadoOperacao = !resultadoValidacao.DadosValidos 
                 ? new ResultadoOperacao<CadastrarAtualizarVariacaoOutput> { 
                        Resultado = null,
                        Status = StatusOperacao.ERRO, 
                        Erro = new ErroSistema { 
                            CodigoErro = "E000A", 
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) 
                        }
                    } 
                 : _ContinuarAposValidacoes(idProdutoECommerce, idVariacao, dados, dbContext, transactionContext);
                
                // Commit also runs on the validation-error path; nothing was written then, so it
                // simply closes the transaction opened above.
                transactionContext.Commit();
                                
                return resultadoOperacao;
            }
            catch(Exception e)
            {
                // Undoes everything done in the transaction, for example an entity added before
                // SaveChanges failed, or a seed obtained by _ObterNovoId.
                transactionContext.Rollback();

                // Converts the exception into a ResultadoOperacao, so callers get a result object
                // instead of an exception.
                return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarVariacaoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Builds and runs the rule pipeline for both modes. It also mutates dados.OidPlataforma
        /// (see the normalisation below), and later steps read that changed value.
        /// </summary>
        public ResultadoValidacao<CadastrarAtualizarVariacaoInput> _ExecutarValidacoes(int idProdutoECommerce, int idVariacao, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext)
        {
            // The four freight codes accepted for VTEX platforms whose parameter for the new
            // product and price API is not "S".
            List<string> modalidadesFreteValidasOLD = new List<string> { Constantes.ModalidadeFreteVTEX_OLD.LEVE, Constantes.ModalidadeFreteVTEX_OLD.PESADO, Constantes.ModalidadeFreteVTEX_OLD.REFRIGERADO, Constantes.ModalidadeFreteVTEX_OLD.QUIMICO };
            // Freight rule, called only when ModalidadeFrete is non-null. For a VTEX-origin
            // platform with the parameter "S", a non-blank value must exist in
            // ModalidadesFreteVTEX, and a blank value passes. Without "S", the value must match
            // the old list. For any other platform, only blank or "--" passes.
            Func<bool> ValidarModalidadeFrete = () => 
            {
                // The origin is used instead of the raw Oid, so platforms with Oid above 100000
                // are judged as their parent category (see _ObterOrigemPlataforma).
                if (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.VTEX) 
                {
                    // "S" selects the table-driven freight codes; any other value selects the
                    // fixed old list.
                    if (_ObterParametroNovaApiVTEX((dados.OidPlataforma!.Value, dbContext)).Valor == "S") 
                    {
                        // A blank value under the new API falls through to return true, so
                        // ModalidadeFrete is optional there.
                        if (!string.IsNullOrWhiteSpace(dados.ModalidadeFrete)) {
                            // Find returns the matching code or null, so the comparison is true
                            // only for an exact match. Example: "X" not in the table gives null ==
                            // "X", which is false, so the value is rejected.
                            return _ObterModalidadesFreteValidas(dbContext).Find(x => x == dados.ModalidadeFrete) == dados.ModalidadeFrete;
                        }
                    } else {
                        // The list is searched with the trimmed value but the result is compared
                        // with the untrimmed one. Example: " 2" finds "2", but "2" == " 2" is
                        // false, so only an exactly listed value passes.
                        return modalidadesFreteValidasOLD.Find(x => x == dados.ModalidadeFrete?.Trim()) == dados.ModalidadeFrete;
                    }
                } 
                else if (!string.IsNullOrWhiteSpace(dados.ModalidadeFrete) && dados.ModalidadeFrete != "--") {
                    // Platforms that are not VTEX accept no freight code except blank or the "--"
                    // placeholder.
                    return false;
                }
                // Reached for VTEX with the new API and a blank value, and for other platforms
                // with blank or "--".
                return true;
            };
            // Checks whether another variation on the same platform already uses the given
            // e-commerce code. SingleOrDefault throws if the table holds more than one match, and
            // the catch in Executar turns that into an error result.
            Func<SkuProdutoECommerce?> ObterVariacaoPorCodigoProdutoECommerce = () => dbContext.SkusProdutosECommerce.Where(x => x.Codigo == dados.CodigoProdutoECommerce && x.PlataformaECommerceOid == dados.OidPlataforma).SingleOrDefault();

            // Same duplicate check, keyed on the product code and platform, used only on inclusion
            // when CodigoProduto is given.
            Func<SkuProdutoECommerce?> ObterVariacaoPorCodigoProduto = () => dbContext.SkusProdutosECommerce.Where(x => x.CodigoProduto == dados.CodigoProduto && x.PlataformaECommerceOid == dados.OidPlataforma).SingleOrDefault();
            // Same duplicate check, keyed on Referencia and platform, used only on inclusion when
            // Referencia is given.
            Func<SkuProdutoECommerce?> ObterVariacaoPorReferencia = () => dbContext.SkusProdutosECommerce.Where(x => x.Referencia == dados.Referencia && x.PlataformaECommerceOid == dados.OidPlataforma).SingleOrDefault();           
            
            // On update with no OidPlataforma, the stored variation's platform is copied into
            // dados, so the platform-dependent freight rules below still run. An inclusion keeps
            // exactly what was sent. Example: update of id 15 with OidPlataforma null takes the
            // platform of SKU 15.
            dados.OidPlataforma = _ObterTipoOpercao(idVariacao) == Operacao.INCLUSAO ? dados.OidPlataforma : dados.OidPlataforma ?? _ObterVariacao((idVariacao, dbContext))?.PlataformaECommerceOid;

            // Most rules read "not this mode OR condition", so a rule applies only to inclusion or
            // only to update. Inclusion requires OidPlataforma > 7, an existing platform,
            // CodigoProduto or Referencia but not both, an existing product, and no duplicates.
            // Update forbids changing platform, product, CodigoProduto, Referencia or offer dates.
            // Numeric fields must be >= 0 (null allowed on update), and Variacao1/Variacao2 must
            // match the characteristics configured on the ProdutoECommerce.
            return new PipelineValidacoes<CadastrarAtualizarVariacaoInput>(dados)
                            .Adicionar(_ => idProdutoECommerce > 0, _ => "É obrigatório informar o 'idProdutoECommerce' (> 0) na inclusão e alteração de uma variação.")
                            .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) != null, _ => $"ProdutoECommerce não encontrado para o IdProdutoECommerce ({idProdutoECommerce}) informado.")
                            .Adicionar(_ => idVariacao >= 0, _ => "O 'idVariacao' informado dever ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.OidPlataforma > 7, _ => "É obrigatório informar o OidPlataforma na inclusão da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || _ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)) != null, $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || _ObterVariacao((idVariacao, dbContext)) != null, _ => $"Variação de ID ({idVariacao}) não encontrada.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.OidPlataforma == null || _ObterVariacao((idVariacao, dbContext)).PlataformaECommerceOid == dados.OidPlataforma, _ => $"A PlataformaECommerce ({_ObterVariacao((idVariacao, dbContext)).PlataformaECommerce.Oid} - {_ObterVariacao((idVariacao, dbContext)).PlataformaECommerce.Nome}) da Variação de Id {idVariacao} a ser atualizada " 
                                                                                                                           + $"difere da PlataformaECommerce informada ({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || _ObterVariacao((idVariacao, dbContext)).ProdutoECommerceId == idProdutoECommerce, _ => $"O IdProdutoECommerce ({_ObterVariacao((idVariacao, dbContext)).ProdutoECommerceId}) da variação de Id ({idVariacao}) não coincide com 'idProdutoECommerce' ({idProdutoECommerce}) informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || string.IsNullOrEmpty(dados.CodigoProduto) || _ObterVariacao((idVariacao, dbContext)).CodigoProduto == dados.CodigoProduto, _ => "Não é permitido modificar o CodigoProduto na alteração de uma da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || string.IsNullOrEmpty(dados.Referencia) || _ObterVariacao((idVariacao, dbContext)).Referencia == dados.Referencia, _ => "Não é permitido modificar o Referencia na alteração de uma da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || !dados.IntegradoSite.GetValueOrDefault() || _ObterVariacao((idVariacao, dbContext)).Codigo > 0 || dados.CodigoProdutoECommerce.GetValueOrDefault() > 0, _ => $"O campo 'IntegradoSite' somente poderá ser TRUE na alteração de uma da variação se a mesma já tiver o Codigo definido ou o campo CodigoProdutoEcommerce estiver preenchido.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || !dados.OfertaInicio.HasValue, _ => "Não é permitido atualizar a Data de Início da Oferta na alteração de uma da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || !dados.OfertaFim.HasValue, _ => "Não é permitido atualizar a Data de Fim da Oferta na alteração de uma da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.IDERIS || dados.CodigoProdutoECommerce.GetValueOrDefault() > 0, _ => "O campo 'CodigoProdutoECommerce' é obrigatório (deve ser maior que 0) para a plataforma IDERIS.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.CodigoProdutoECommerce.GetValueOrDefault() <= 0 || ObterVariacaoPorCodigoProdutoECommerce() == null, _ => $"Já existe registro de variação para o CodigoProdutoECommerce ({dados.CodigoProdutoECommerce}) e OidPlataforma ({dados.OidPlataforma}) informados.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || !string.IsNullOrWhiteSpace(dados.CodigoProduto) || !string.IsNullOrWhiteSpace(dados.Referencia), _ => "É obrigatório informar o CodigoProduto OU a Referencia na inclusão da variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || string.IsNullOrWhiteSpace(dados.CodigoProduto) || string.IsNullOrWhiteSpace(dados.Referencia), _ => "Não é permitido informar o CodigoProduto E a Referencia simultâneamente na inclusão de variação.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || string.IsNullOrWhiteSpace(dados.CodigoProduto) || _ObterProdutoPorCodigo((dados.CodigoProduto, dbContext)) != null, _ => $"Não foi encontrado produto para o CodigoProduto ({dados.CodigoProduto}) informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || string.IsNullOrWhiteSpace(dados.CodigoProduto) || ObterVariacaoPorCodigoProduto() == null, _ => $"Já existe registro de variação para o CodigoProduto ({dados.CodigoProduto}) e OidPlataforma ({dados.OidPlataforma}) informados.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || string.IsNullOrWhiteSpace(dados.Referencia) || _ObterProdutoPorReferencia((dados.Referencia, dbContext)) != null, _ => $"Não foi encontrado produto para a Referencia ({dados.Referencia}) informada.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || string.IsNullOrWhiteSpace(dados.Referencia) || ObterVariacaoPorReferencia() == null, _ => $"Já existe registro de variação para a Referencia ({dados.Referencia}) e OidPlataforma ({dados.OidPlataforma}) informados.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || !dados.IntegradoSite.HasValue || !dados.IntegradoSite.Value || dados.CodigoProdutoECommerce.GetValueOrDefault() > 0, _ => $"O campo 'IntegradoSite' somente poderá ser TRUE se CodigoProdutoEcommerce estiver preenchido.")
                            .Adicionar(_ => dados.OidPlataforma == null || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.VTEX || _ObterParametroNovaApiVTEX((dados.OidPlataforma!.Value, dbContext)).Valor == "S" || !string.IsNullOrWhiteSpace(dados.ModalidadeFrete), _ => $"É obrigatório informar a ModalidadeFrete (1, 2, 3 ou 4) para a plataforma VTEX.")
                            .Adicionar(_ => dados.ModalidadeFrete == null  || ValidarModalidadeFrete(), _ => "A ModalidadeFrete informada (" + dados.ModalidadeFrete + ") não é valida." + (_ObterParametroNovaApiVTEX((dados.OidPlataforma!.Value, dbContext)).Valor != "S" ? " Valores aceitos: (1 - LEVE, 2 - PESADO, 3 - REFRIGERADO ou 4 - QUIMICO)." : ""))
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.Preco >= 0, _ => $"O 'Preco' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Preco == null || dados.Preco >= 0, _ => $"O 'Preco' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PrecoLista >= 0, _ => $"O 'PrecoLista' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.PrecoLista == null || dados.PrecoLista >= 0, _ => $"O 'PrecoLista' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PrecoLista >= dados.Preco, _ => $"O PrecoLista ({dados.PrecoLista}) deve ser MAIOR OU IGUAL (>=) ao Preco ({dados.Preco}).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || _ValidarAtualizaoPreco(idVariacao, dados, dbContext), _ => $"O PrecoLista deve ser MAIOR OU IGUAL (>=) ao Preco. Verifique os valores informados e os dados já cadastrados.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PercentualAcrescimoPrecoLista >= 0, _ => $"O 'PercentualAcrescimoPrecoLista' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || (dados.PercentualAcrescimoPrecoLista == null || dados.PercentualAcrescimoPrecoLista != null && dados.PercentualAcrescimoPrecoLista >= 0), _ => $"O 'PercentualAcrescimoPrecoLista' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.Altura >= 0, _ => $"A 'Altura' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Altura == null || dados.Altura >= 0, _ => $"A 'Altura' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.Largura >= 0, _ => $"A 'Largura' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Largura == null || dados.Largura >= 0, _ => $"A 'Largura' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.Comprimento >= 0, _ => $"O 'Comprimento' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Comprimento == null || dados.Comprimento >= 0, _ => $"O 'Comprimento' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PesoKg >= 0, _ => $"O 'PesoKg' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.PesoKg == null || dados.PesoKg >= 0, _ => $"O 'PesoKg' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PesoCubico >= 0, _ => $"O 'PesoCubico' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.PesoCubico == null || dados.PesoCubico >= 0, _ => $"O 'PesoCubico' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.AlturaReal >= 0, _ => $"A 'AlturaReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.AlturaReal == null || dados.AlturaReal >= 0, _ => $"A 'AlturaReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.LarguraReal >= 0, _ => $"A 'LarguraReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.LarguraReal == null || dados.LarguraReal >= 0, _ => $"A 'LarguraReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.ComprimentoReal >= 0, _ => $"O 'ComprimentoReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.ComprimentoReal == null || dados.ComprimentoReal >= 0, _ => $"O 'ComprimentoReal' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || dados.PesoRealKg >= 0, _ => $"O 'PesoRealKg' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.PesoRealKg == null || dados.PesoRealKg >= 0, _ => $"O 'PesoRealKg' deve ser maior ou igual a zero (>= 0).")
                            .Adicionar(_ => string.IsNullOrWhiteSpace(dados.Unidade) || dados.Unidade.Length <= 50, _ => $"O campo 'Unidade' pode ter no máximo 50 caracteres.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.IDERIS && _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.VTEX || string.IsNullOrEmpty(dados.Variacao1) && string.IsNullOrEmpty(dados.Variacao2), _ => $"Esta plataforma não aceita dados de variação (Variacao1 e Variacao2).")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.IDERIS || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.VTEX) || !string.IsNullOrEmpty(dados.Variacao1) || !string.IsNullOrEmpty(dados.Variacao2), _ => $"Esta plataforma não aceita dados de variação (Variacao1 e Variacao2).")
                            .Adicionar(_ => !string.IsNullOrEmpty(dados.Variacao1) || string.IsNullOrEmpty(dados.Variacao2) ? true : false, _ => $"O campo Variacao1 não foi informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoUm.GetValueOrDefault() <= 0 || !string.IsNullOrEmpty(dados.Variacao1), _ => $"O campo Variacao1 precisa ser informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Variacao1 == null || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoUm.GetValueOrDefault() <= 0 || dados.Variacao1.TrimEnd().Length > 0, _ => $"O campo Variacao1 não pode ficar vazio.")
                            .Adicionar(_ => string.IsNullOrEmpty(dados.Variacao1) || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoUm > 0, _ => $"O campo Variacao1 não pode ser informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.INCLUSAO || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoDois.GetValueOrDefault() <= 0 || !string.IsNullOrEmpty(dados.Variacao2), _ => $"O campo Variacao2 precisa ser informado.")
                            .Adicionar(_ => _ObterTipoOpercao(idVariacao) != Operacao.ATUALIZACAO || dados.Variacao2 == null || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoDois.GetValueOrDefault() <= 0 || dados.Variacao2.TrimEnd().Length > 0, _ => $"O campo Variacao2 não pode ficar vazio.") 
                            .Adicionar(_ => string.IsNullOrEmpty(dados.Variacao2) || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).IdCaracteristicaVariacaoDois > 0, _ => $"O campo Variacao2 não pode ser informado.")
                            .Executar();
        }
        /// <summary>
        /// Price rule for updates, where either price may be omitted. A missing side is taken from
        /// the stored variation. Example: stored Preco 50 and PrecoDeLista 60; sending only
        /// PrecoLista 40 gives 40 &gt;= 50, so it fails; sending only Preco 55 gives 60 &gt;= 55,
        /// so it passes.
        /// </summary>
        private bool _ValidarAtualizaoPreco(int idVaricao, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext) 
        {
            // Uses the same lookup wrapper as the existence rule in the pipeline.
            var variacao = _ObterVariacao((idVaricao, dbContext));

            // When both prices are sent, the stored values are ignored. If a needed stored price
            // is null, the lifted >= comparison yields false and the rule fails.
            return 
                (dados.PrecoLista == null && dados.Preco == null)
                || (dados.PrecoLista != null && dados.Preco != null && dados.PrecoLista >= dados.Preco)
                || (dados.PrecoLista != null && dados.Preco == null && dados.PrecoLista >= variacao.Preco)
                || (dados.PrecoLista == null && dados.Preco != null && variacao.PrecoDeLista >= dados.Preco);
        }

        /// <summary>
        /// Runs only after every rule passed. It dispatches on the same idVariacao test as
        /// validation, so the mode cannot differ between the two phases.
        /// </summary>
        public ResultadoOperacao<CadastrarAtualizarVariacaoOutput> _ContinuarAposValidacoes(int idProdutoECommerce, int idVariacao, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext) 
        {
            // Both branches only register the entity with the context; nothing reaches the
            // database until the SaveChanges below.
            var variacao = _ObterTipoOpercao(idVariacao) == Operacao.INCLUSAO ? _IncluirVaricao(idProdutoECommerce, dados, dbContext, transactionContext)
                                                                              : _AtualizarVaricao(idVariacao, dados, dbContext);
            // Persists the insert or update inside the transaction that Executar commits.
            dbContext.SaveChanges();

            return new ResultadoOperacao<CadastrarAtualizarVariacaoOutput> {
                Resultado = new CadastrarAtualizarVariacaoOutput {
                    Variacao = variacao
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        /// <summary>
        /// Builds a new SKU from the input. Missing fields are filled from the matched Produto or
        /// the ProdutoECommerce, and flags default to false when omitted. Kit and
        /// ProdutoSemVariacao are always false here. The returned entity is tracked as Added.
        /// </summary>
        private SkuProdutoECommerce _IncluirVaricao(int idProdutoECommerce, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext) 
        {
            // Existence was checked by the pipeline, so Nome can fall back to this record's
            // trimmed name.
            var produtoECommerce = _ObterProdutoECommercePorId((idProdutoECommerce, dbContext));
            // OidStatusCatalogo keeps values above 7, turns any other non-null value into 7, and
            // leaves null as null (3 becomes 7, 9 stays 9). Referencia stores the product code
            // when the platform's ChaveReferenciaProduto is "C" (after trim and upper-casing),
            // otherwise the product reference. MultiplicadorUnidade comes from the product's
            // Complemento.VendaMinima, or 0 when absent.
            var variacao = dbContext.Add(new SkuProdutoECommerce 
                                        {
                                            Id = _ObterNovoId(dbContext, transactionContext),
                                            PlataformaECommerceOid = dados.OidPlataforma!.Value,
                                            CodigoProduto = !string.IsNullOrWhiteSpace(dados.CodigoProduto) ? dados.CodigoProduto : _ObterProdutoPorReferencia((dados.Referencia, dbContext)).Codigo.Trim(),
                                            Codigo = dados.CodigoProdutoECommerce.GetValueOrDefault() <= 0 ? 0 : dados.CodigoProdutoECommerce.Value,
                                            ProdutoECommerceId = idProdutoECommerce,
                                            Nome = !string.IsNullOrWhiteSpace(dados.Nome) ? dados.Nome : produtoECommerce.Nome.Trim(),
                                            Preco = dados.Preco,
                                            PrecoDeLista = dados.PrecoLista,
                                            PercentualAcrescimoPrecoLista = dados.PercentualAcrescimoPrecoLista,
                                            Altura = dados.Altura,
                                            Comprimento = dados.Comprimento,
                                            Largura = dados.Largura,
                                            PesoKilos = dados.PesoKg,
                                            PesoCubico = dados.PesoCubico,
                                            Unidade = dados.Unidade,
                                            ModalidadeFrete = dados.ModalidadeFrete ?? "",
                                            Kit = false,
                                            AlturaReal = dados.AlturaReal,
                                            ComprimentoReal = dados.ComprimentoReal,
                                            LarguraReal = dados.LarguraReal,
                                            PesoRealKilos = dados.PesoRealKg,
                                            EstoqueInfinito = dados.EstoqueInfinito.GetValueOrDefault(),
                                            Desativado = dados.Desativado.GetValueOrDefault(),
                                            IntegradoSite = dados.IntegradoSite.GetValueOrDefault(),
                                            ProdutoSemVariacao = false,
                                            DataAtualizacaoCadastro = new ObterDataHoraBD().Executar(dbContext),
                                            InicioOferta = dados.OfertaInicio,
                                            FimOferta = dados.OfertaFim,
                                            CodigoCatalogo = dados.CodigoCatalogo,
                                            OidStatusCatalogo =  dados.OidStatusCatalogo > 7 ? dados.OidStatusCatalogo : (dados.OidStatusCatalogo != null ? 7 : dados.OidStatusCatalogo),
                                            Variacao1 = dados.Variacao1,
                                            Variacao2 = dados.Variacao2,
                                            Referencia = _ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).ChaveReferenciaProduto.Trim().ToUpper().Equals("C") ? (!string.IsNullOrWhiteSpace(dados.CodigoProduto) ? dados.CodigoProduto : _ObterProdutoPorReferencia((dados.Referencia, dbContext)).Codigo.Trim())
                                                                                                                                                                          : (!string.IsNullOrWhiteSpace(dados.Referencia) ? dados.Referencia : _ObterProdutoPorCodigo((dados.CodigoProduto, dbContext)).Referencia.Trim()),
                                            MultiplicadorUnidade = (!string.IsNullOrWhiteSpace(dados.CodigoProduto) ? _ObterProdutoPorCodigo((dados.CodigoProduto, dbContext)).Complemento.VendaMinima : _ObterProdutoPorReferencia((dados.Referencia, dbContext)).Complemento.VendaMinima).GetValueOrDefault()
                                        }).Entity;
            // The entity is returned unsaved; the caller's SaveChanges persists it.
            return variacao;
        }
        /// <summary>
        /// Takes the next SKU id from the numbering seed of type SKU_PRODUTO_ECOMMERCE with
        /// OidGrupo 7.
        /// </summary>
        private int _ObterNovoId(EnterpriseDBContext dbContext,ITransactionContext transactionContext) 
        {
            var sementeResult = new ObterSementeNumeracao().Executar(new SementeInput { Tipo = Constantes.Semente.SKU_PRODUTO_ECOMMERCE, OidGrupo = 7 }, dbContext);
            // The seed result itself becomes the new Id.
            if(sementeResult.Status == StatusOperacao.SUCESSO) return sementeResult.Resultado;
            // A failed seed aborts the inclusion by throwing. Executar then rolls back and reports
            // the seed's message prefixed by this text.
            throw new Exception("Erro ao obter ID a partir da SEMENTE: " + sementeResult.Erro!.Mensagem);
        }
        /// <summary>
        /// Partial update: a null input field keeps the stored value. CodigoProduto, platform and
        /// offer dates are never changed here, and the pipeline already rejected attempts to change
        /// them.
        /// </summary>
        private SkuProdutoECommerce _AtualizarVaricao(int idVariacao, CadastrarAtualizarVariacaoInput dados, EnterpriseDBContext dbContext) 
        {
            // Loads the tracked variation. The pipeline ensured it exists and belongs to
            // idProdutoECommerce.
            var variacao = _ObterVariacao((idVariacao, dbContext));
            
            // Any non-null code overwrites the stored one, including 0 or negative values.
            variacao.Codigo = dados.CodigoProdutoECommerce != null ? dados.CodigoProdutoECommerce.Value : variacao.Codigo;
            variacao.Nome = dados.Nome != null ? dados.Nome : variacao.Nome;
            // A blank Referencia is treated like null here, so an empty string never clears the
            // stored reference.
            variacao.Referencia = !string.IsNullOrWhiteSpace(dados.Referencia) ? dados.Referencia : variacao.Referencia;
            variacao.Preco = dados.Preco ?? variacao.Preco;
            variacao.PrecoDeLista = dados.PrecoLista ?? variacao.PrecoDeLista;
            variacao.PercentualAcrescimoPrecoLista = dados.PercentualAcrescimoPrecoLista != null ? dados.PercentualAcrescimoPrecoLista : variacao.PercentualAcrescimoPrecoLista;
            variacao.Altura = dados.Altura != null ? dados.Altura : variacao.Altura;
            variacao.Comprimento = dados.Comprimento != null ? dados.Comprimento : variacao.Comprimento;
            variacao.Largura = dados.Largura != null ? dados.Largura : variacao.Largura;
            variacao.PesoKilos = dados.PesoKg != null ? dados.PesoKg : variacao.PesoKilos;
            variacao.PesoCubico = dados.PesoCubico != null ? dados.PesoCubico : variacao.PesoCubico;
            // Unidade is trimmed only on update; an inclusion stores it as sent.
            variacao.Unidade = dados.Unidade != null ? dados.Unidade.Trim() : variacao.Unidade;
            // An empty string is non-null and does overwrite the stored freight code.
            variacao.ModalidadeFrete = dados.ModalidadeFrete != null ? dados.ModalidadeFrete : variacao.ModalidadeFrete;
            variacao.AlturaReal = dados.AlturaReal != null ? dados.AlturaReal : variacao.AlturaReal;
            variacao.ComprimentoReal = dados.ComprimentoReal != null ? dados.ComprimentoReal : variacao.ComprimentoReal;
            variacao.LarguraReal = dados.LarguraReal != null ? dados.LarguraReal : variacao.LarguraReal;
            variacao.PesoRealKilos = dados.PesoRealKg != null ? dados.PesoRealKg : variacao.PesoRealKilos;
            variacao.EstoqueInfinito = dados.EstoqueInfinito != null ? (dados.EstoqueInfinito.Value) : variacao.EstoqueInfinito;
            variacao.Desativado = dados.Desativado != null ? (dados.Desativado.Value) : variacao.Desativado;
            variacao.IntegradoSite = dados.IntegradoSite != null ? (dados.IntegradoSite.Value) : variacao.IntegradoSite;
            variacao.CodigoCatalogo = dados.CodigoCatalogo != null ? dados.CodigoCatalogo.Value : variacao.CodigoCatalogo;
            variacao.OidStatusCatalogo = dados.OidStatusCatalogo != null ? dados.OidStatusCatalogo.Value : variacao.OidStatusCatalogo;
            // An empty Variacao1 or Variacao2 overwrites the stored value; the pipeline's "não
            // pode ficar vazio" rules limit this when the product has the matching characteristic.
            variacao.Variacao1 = dados.Variacao1 != null ? dados.Variacao1 : variacao.Variacao1;
            variacao.Variacao2 = dados.Variacao2 != null ? dados.Variacao2 : variacao.Variacao2;
            // Every update refreshes the timestamp from the database clock, even when no other
            // field changed.
            variacao.DataAtualizacaoCadastro = new ObterDataHoraBD().Executar(dbContext);

            // Update marks the whole entity as modified, so SaveChanges writes all of its columns.
            return dbContext.Update<SkuProdutoECommerce>(variacao).Entity;
        }
        /// <summary>
        /// Mode selector: a positive id means ATUALIZACAO; zero, negative or null mean INCLUSAO. A
        /// negative id is rejected by the pipeline's "&gt;= 0" rule.
        /// </summary>
        private Func<int?, Operacao> _ObterTipoOpercao = (int? idVariacao) => 
        {
            return idVariacao.GetValueOrDefault() > 0 ? Operacao.ATUALIZACAO : Operacao.INCLUSAO;
        };
        /// <summary>
        /// Platform by Oid, or null when none exists. SingleOrDefault throws if the Oid is
        /// duplicated.
        /// </summary>
        private Func<(int, EnterpriseDBContext), PlataformaECommerce> _ObterPlataformaECommerce = new MemoizeOneArgument<(int, EnterpriseDBContext), PlataformaECommerce>((input) =>
            input.Item2.PlataformasECommerce.Where(x => x.Oid == input.Item1).SingleOrDefault()
        ).Memoize();
        /// <summary>
        /// Loads the SKU together with its PlataformaECommerce, which the pipeline's
        /// platform-mismatch message reads.
        /// </summary>
        private Func<(int, EnterpriseDBContext), SkuProdutoECommerce> _ObterVariacao = new MemoizeOneArgument<(int, EnterpriseDBContext), SkuProdutoECommerce>((input) =>
            input.Item2.SkusProdutosECommerce.Include(x => x.PlataformaECommerce).Where(x => x.Id == input.Item1).SingleOrDefault()
        ).Memoize();
        /// <summary>
        /// ProdutoECommerce by Id, or null. The variation rules read its IdCaracteristicaVariacaoUm
        /// and IdCaracteristicaVariacaoDois.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Enterprise.Models.ProdutoECommerce> _ObterProdutoECommercePorId = new MemoizeOneArgument<(int, EnterpriseDBContext), Enterprise.Models.ProdutoECommerce>((input) =>
            input.Item2.ProdutosECommerce.Where(x => x.Id == input.Item1).SingleOrDefault()
        ).Memoize();
        /// <summary>
        /// Product by code with its Complemento, which inclusion needs for VendaMinima.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Produto> _ObterProdutoPorCodigo = new MemoizeOneArgument<(string, EnterpriseDBContext), Produto>((input) => {
            var produto = input.Item2.Produtos.Include(x => x.Complemento).Where(x => x.Codigo == input.Item1).SingleOrDefault();
            // The loaded product is passed to the context's DisposeEntity before it is returned.
            input.Item2.DisposeEntity(produto);
            return produto;
        }).Memoize();
        /// <summary>
        /// Same as the code lookup, but matched on Referencia.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Produto> _ObterProdutoPorReferencia = new MemoizeOneArgument<(string, EnterpriseDBContext), Produto>((input) => {
            var produto = input.Item2.Produtos.Include(x => x.Complemento).Where(x => x.Referencia == input.Item1).SingleOrDefault();
            input.Item2.DisposeEntity(produto);
            return produto;
        }).Memoize();
        /// <summary>
        /// Resolves a platform to its origin. Oids above 100000 are looked up and replaced by their
        /// CategoriaPaiOid; smaller or unknown Oids map to themselves. This lets the rules compare
        /// with the VTEX and IDERIS Oids directly.
        /// </summary>
        private Func<(int, EnterpriseDBContext), int> _ObterOrigemPlataforma = new MemoizeOneArgument<(int, EnterpriseDBContext), int>((input) => {
            // At or below 100000 the database is not queried at all.
            var plataforma = input.Item1 > 100000 ? input.Item2.PlataformasECommerce.Where(x => x.Oid == input.Item1).SingleOrDefault() : null;
            if(plataforma != null) return plataforma.CategoriaPaiOid;
            return input.Item1;
        }).Memoize();
        /// <summary>
        /// Loads every freight code from ModalidadesFreteVTEX, keyed only on the DbContext.
        /// </summary>
        private Func<EnterpriseDBContext, List<string>> _ObterModalidadesFreteValidas = new MemoizeOneArgument<EnterpriseDBContext, List<string>>((dbContext) => 
        {
            var modalidadesFrete = dbContext.ModalidadesFreteVTEX.Select(x => x.Codigo).ToList();
            return modalidadesFrete;
        }).Memoize();
        /// <summary>
        /// Reads the e-commerce parameter USAR_API_PARA_PRODUTO_E_PRECO for the given platform. Its
        /// Valor "S" switches freight validation to the table-driven codes.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ObterParametroECommerceOutput> _ObterParametroNovaApiVTEX = new MemoizeOneArgument<(int, EnterpriseDBContext), ObterParametroECommerceOutput>((input) => {
            var parametroECommerceInput = new ObterParametroECommerceInput { NomeInterno = ECommerce.USAR_API_PARA_PRODUTO_E_PRECO, PlataformaECommerceOid = input.Item1 };
            return new ObterParametroECommerce().Executar(parametroECommerceInput, input.Item2).RBang();
        }).Memoize();
    }
}
