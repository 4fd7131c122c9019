/*
 * Creates or updates an obra record and its related lists, then returns the saved obra as output.
 * Executar opens a transaction and runs _ExecutarValidacoes, which builds one rule per field and
 * per list item. If every rule passes, _ContinuarAposValidacoes takes a snapshot of the stored
 * obra and calls _CriarAtualizarObra to write the row and sync each relation table. It then writes
 * CRM data when the obra has just become COMPLETO, and adds change logs when an obra that was
 * already COMPLETO is edited. Every step shares the one dbContext, and most helpers call
 * SaveChanges right away, so the writes stay inside the transaction that Executar commits or rolls
 * back.
 */
using Enterprise.UseCases.Obra.Contratos;
using Enterprise.UseCases.Obra.Conversores;
using Enterprise.Models;
using System.Linq;
using System;
using System.Collections.Generic;
using static Enterprise.Utils.Constantes.LogOperacao;
using Microsoft.EntityFrameworkCore;
using System.Text;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Enterprise.Oids;
using Enterprise.UseCases.CRM;
using Enterprise.UseCases.Roteiro;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Performance;
using Enterprise.Logging;

namespace Enterprise.UseCases.Obra
{
    using Enterprise.Models;

    /// <summary>
    /// Holds no state besides the delegate fields near the end of the class. Those fields are built
    /// per instance through the MemoizeOneArgument helper and are called from both the validation
    /// phase and the persistence phase.
    /// </summary>
    public class CadastrarAtualizarObra
    {
        /// <summary>
        /// Entry point. It returns either the saved obra with SUCESSO, a validation error coded
        /// E000A, or the result built by ObterResultadoOperacaoParaExcecao when anything throws.
        /// </summary>
        public ResultadoOperacao<ObraOutput> Executar(CadastrarAtualizarObraInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction, validation, persistence and commit all run inside the lambda
                // given to MeasureExecutionTime.Execute, and the value handed back is read through
                // its Result property.
                var resultado = MeasureExecutionTime.Execute<ResultadoOperacao<ObraOutput>>(() =>
                {
                    // The transaction must start before any query or write, so that the validation
                    // reads and the later SaveChanges calls belong to the same transaction that is
                    // committed below or rolled back in the catch.
                    transactionContext.BeginTransaction(dbContext);
                    // Returns a ResultadoValidacao whose DadosValidos flag picks the branch below,
                    // and whose Mensagem is inserted into the E000A text through the %mensagem
                    // placeholder.
                    var validacoesDados = _ExecutarValidacoes(dados, dbContext);

                    // Persistence runs only when validation passes; otherwise nothing is written
                    // and an ERRO result with a null Resultado is built.
                    var resultado = validacoesDados.DadosValidos
                        ? _ContinuarAposValidacoes(dados, dbContext, transactionContext)
                        : new ResultadoOperacao<ObraOutput>()
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema()
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A",
                                new System.Collections.Generic.Dictionary<string, string>() { { "%mensagem", validacoesDados.Mensagem } })
                            }
                        };

                    // Commit runs in both branches, so a failed validation still ends the
                    // transaction normally rather than rolling it back.
                    transactionContext.Commit();
                    return resultado;
                });

                var log = new Log(nameof(CadastrarAtualizarObra));

                return resultado.Result;
            }
            catch (Exception ex)
            {
                // Reached for any exception thrown inside the measured block, including the one
                // raised when the CRM write fails, so every partial write made through the shared
                // context is rolled back.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<ObraOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Gathers every business rule into a PipelineValidacoes over the input and returns its
        /// result. Some rules are fixed, some are added once per list item, and the lookups they
        /// need are prepared here as lambdas so the database is queried only when a rule runs.
        /// </summary>
        public ResultadoValidacao<CadastrarAtualizarObraInput> _ExecutarValidacoes(CadastrarAtualizarObraInput dados, EnterpriseDBContext dbContext)
        {
            // Values of 7 or below, as well as null, count as "client not informed" throughout
            // this class; the same threshold decides later whether ClienteOid is stored as 7.
            Func<bool> ValidarCliente = () => dados.DadosClienteObra?.OidClienteProprietario != null
                && dados.DadosClienteObra?.OidClienteProprietario > 7;
            Func<bool> ValidarEnderecoCliente = () => dados.DadosClienteObra?.OidEnderecoClienteProprietario != null
                && dados.DadosClienteObra?.OidEnderecoClienteProprietario > 7;
            // The route is validated only when the client data exists and an address above the
            // threshold was given, since the route check needs the loaded Endereco.
            Func<bool> ValidarRota = () => dados.DadosClienteObra != null
                && dados.DadosClienteObra?.OidEnderecoClienteProprietario > 7;

            // The client lookup is built through MemoizeNoArguments and returns null without
            // querying when ValidarCliente fails, so rules that call it must first test
            // ValidarCliente.
            Func<Pessoa> ObterClienteObra = new MemoizeNoArguments<Pessoa>(() =>
            {
                if (!ValidarCliente())
                    return null;
                return dbContext.Pessoas.Where(c => c.Oid == dados.DadosClienteObra.OidClienteProprietario).SingleOrDefault();
            }).Memoize();

            // Loads the address together with its Classificacoes, because a later rule checks for
            // the delivery category on that collection.
            Func<Endereco> ObterEnderecoClienteObra = new MemoizeNoArguments<Endereco>(() =>
            {
                if (!ValidarEnderecoCliente())
                    return null;
                return dbContext.Enderecos
                    .Where(e => e.Oid == dados.DadosClienteObra.OidEnderecoClienteProprietario)
                    .Include(x => x.Classificacoes)
                    .SingleOrDefault();
            }).Memoize();

            // The stored obra is loaded only for an update (IdObra > 0) with DadosGerais present;
            // for an insert it stays null, and every "already COMPLETO" rule below then passes
            // trivially.
            Models.Obra obra = dados.DadosGerais != null && _ObterTipoOpercao(dados) == Operacao.ATUALIZACAO
                ? dbContext.Obras.Where(x => x.Id == dados.DadosGerais.IdObra).SingleOrDefault()
                : null;
            dbContext.DisposeEntity(obra);

            // Rules are added in order. Later rules read dados.DadosGerais and
            // dados.DadosClienteObra directly, so the presence checks are placed ahead of them.
            var pipelineValidacoes = new PipelineValidacoes<CadastrarAtualizarObraInput>(dados);

            // The second rule fails only for an update whose IdObra matched no row, e.g. IdObra 42
            // with no obra 42 stored.
            pipelineValidacoes.Adicionar(x => dados.DadosGerais != null, "É necessário informar os dados gerais básicos (Apelido e Código Vendedor), para salvar uma obra INCOMPLETA.")
                .Adicionar(_ => _ObterTipoOpercao(dados) == Operacao.INCLUSAO || obra != null, _ => $"Obra Nº Ficha(ID) [{dados.DadosGerais.IdObra}] não encontrada.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.DadosGerais.Apelido), "O campo 'Apelido' é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.DadosGerais.CodigoVendedor), "O campo 'CodigoVendedor' é obrigatório.")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra))
                    || (!_ObterParamentroIndicacaoProfissional(((int)dados.DadosGerais.OidFilial, dbContext))
                        || (dados.DadosGerais.ProfissionaisIndicadores != null && dados.DadosGerais.ProfissionaisIndicadores.Count > 0)),
                        "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Profissional(is) indicador(es) não informado(s)].")
                .Adicionar(_ => obra == null || !_ObraEstaCompleta(obra) || (dados.DadosGerais.DestinosImovel != null && dados.DadosGerais.DestinosImovel.Count > 0),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Destino(s) do imóvel não informado(s)].")
                .Adicionar(_ => obra == null || !_ObraEstaCompleta(obra) || dados.DadosClienteObra != null,
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Dados do Cliente não informado].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || dados.DadosClienteObra.OidClienteProprietario.GetValueOrDefault() > 7,
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Cliente (proprietário) não informado].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || dados.DadosClienteObra.OidEnderecoClienteProprietario.GetValueOrDefault() > 7,
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Endereço não informado].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || dados.DadosClienteObra.AreaTerreno.GetValueOrDefault() > decimal.Zero,
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Área do terreno não informada].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || (dados.DadosClienteObra.AreaConstruida.GetValueOrDefault() > decimal.Zero
                              || dados.DadosClienteObra.AreaReformada.GetValueOrDefault() > decimal.Zero),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Área Construída e Área reformada não informadas].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || dados.IdTipoImovel.GetValueOrDefault() > 0,
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Tipo Imóvel não informado].")
                .Adicionar(_ => obra == null || !_ObraEstaCompleta(obra) || (dados.FasesObra != null && dados.FasesObra.Count > 0),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Fase(s) Obra não informada].")
                .Adicionar(_ => obra == null || !_ObraEstaCompleta(obra) || (dados.ProfissionaisTecnicos != null && dados.ProfissionaisTecnicos.Count > 0),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Profissional(is) técnico(s) não informado(s)].")
                .Adicionar(_ => obra == null || !_ObraEstaCompleta(obra) || (dados.LojasComprasObra != null && dados.LojasComprasObra.Count > 0),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Loja(s) compra(s) não informada(s)].")
                .Adicionar(_ => (obra == null || !_ObraEstaCompleta(obra)) || (dados.ListaStatusObra != null && dados.ListaStatusObra.Count > 0),
                    "É necessário informar todos os dados para atualizar uma obra já COMPLETA [Status obra não informado(s)].")
                .Adicionar(_ => string.IsNullOrWhiteSpace(dados.DadosGerais.CodigoVendedorVinculado) || dbContext.Vendedores
                    .Where(x => x.Codigo == dados.DadosGerais.CodigoVendedorVinculado && !x.Inativo.GetValueOrDefault()).SingleOrDefault() != null,
                    _ => "Vendedor inexiste ou inativo para CodigoVendedorVinculado [" + dados.DadosGerais.CodigoVendedorVinculado + "] informado.")
                .Adicionar(_ => _ObterTipoOpercao(dados) == Operacao.INCLUSAO || obra.CodigoVendedor == dados.DadosGerais.CodigoVendedor,
                    _ => "Não é possível alterar o vendedor de uma obra.")
                .Adicionar(_ => dbContext.Vendedores.SingleOrDefault(x => x.Codigo == dados.DadosGerais.CodigoVendedor) != null,
                    _ => "Vendedor não encontrado para o 'CodigoVendedor' [" + dados.DadosGerais.CodigoVendedor + "] informado.")
                .Adicionar(_ => !dbContext.Vendedores.SingleOrDefault(x => x.Codigo == dados.DadosGerais.CodigoVendedor).Inativo.GetValueOrDefault(),
                    _ => "O Vendedor de 'CodigoVendedor' [" + dados.DadosGerais.CodigoVendedor + "] informado, está INATIVO.")
                .Adicionar(_ => !ValidarCliente() || _ValidarApelidoObraClienteInexistente(dados, dbContext),
                    _ => $"Apelido de obra [{dados.DadosGerais.Apelido}] já cadastrado para outra obra do Cliente Oid [{dados.DadosClienteObra.OidClienteProprietario}] informado.");

            // One rule is added per informed indicator Oid, so the error message names the exact
            // Oid that failed. A null list adds no rules.
            dados.DadosGerais?.ProfissionaisIndicadores?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarProfissionalIndicadorValido(x, dbContext),
                    _ => $"Profissional Indicador de Oid [{x}] inválido (Profissional Indicador inexistente ou Oid não pertence " +
                         $"a um Profissional Indicador [Oid Categoria: 2128 e/ou registro na tabela 'ComissaoProfissional']).")
            );

            dados.DadosGerais?.DestinosImovel?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarDestinoImovelValido(x, dbContext), _ => $"Destino do Imóvel de id [{x}] não encontrado ou inativo.")
            );

            // On update with an informed client, the client may change only while the stored obra
            // is not COMPLETO.
            pipelineValidacoes.Adicionar(_ => _ObterTipoOpercao(dados) == Operacao.INCLUSAO || !ValidarCliente() || _ValidarClienteInalterado(dados, obra, dbContext),
                    "Impossível alterar o cliente (proprietário)")
                    .Adicionar(_ => !ValidarCliente() || ObterClienteObra() != null, _ => $"Cliente (Proprietário) de Oid [{dados.DadosClienteObra.OidClienteProprietario}] inexistente.")
                    .Adicionar(_ => !ValidarEnderecoCliente() || ObterEnderecoClienteObra() != null, _ => $"Endereço Oid [{dados.DadosClienteObra.OidEnderecoClienteProprietario}] inexistente.")
                    .Adicionar(_ => !ValidarEnderecoCliente() || ObterEnderecoClienteObra().PessoaOid == dados.DadosClienteObra.OidClienteProprietario,
                        _ => $"Endereço Oid [{dados.DadosClienteObra.OidEnderecoClienteProprietario}] " +
                        $"não pertence ao Cliente (Proprietário) de Oid [{dados.DadosClienteObra.OidClienteProprietario}].")
                    .Adicionar(_ => !ValidarEnderecoCliente() || ObterEnderecoClienteObra().Classificacoes.
                        Where(x => x.CategoriaOid == Oid.Classificacao.Endereco.ENTREGA).FirstOrDefault() != null,
                        _ => $"Endereço Oid [{dados.DadosClienteObra.OidEnderecoClienteProprietario}] não possui categoria 'Entrega' (Oid: 1065).")
                    .Adicionar(_ => !ValidarRota() || _ValidarRoteiroObra((dados, ObterEnderecoClienteObra(), dbContext)).Resultado,
                               _ => _ValidarRoteiroObra((dados, ObterEnderecoClienteObra(), dbContext)).Erro.Mensagem)
                    .Adicionar(_ => (dados.DadosClienteObra?.AreaConstruida == 0 && dados.DadosClienteObra?.AreaReformada == 0)
                                    || !(dados.DadosClienteObra?.AreaConstruida > 0 && dados.DadosClienteObra?.AreaReformada > 0),
                        _ => "Não é permitido informar a Àrea Construída e Àrea Reformada simultânemente.")
                    .Adicionar(_ => dados.IdTipoImovel.GetValueOrDefault() == 0
                        || dbContext.TiposImoveis.SingleOrDefault(x => x.Id == dados.IdTipoImovel && !x.Inativo) != null,
                        _ => $"Tipo Imóvel de IdTipoImovel [{dados.IdTipoImovel}] informado não encontrado ou inativo.");

            dados.FasesObra?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarFaseObralValida(x, dbContext),
                    _ => $"Fase da Obra de id [{x}] informado não encontrada ou inativa."
                )
            );

            // The descendant category Oids are loaded only when technicians were sent. Per-item
            // rules are added only in that case, so _ValidarTrabalhadorTecnicoValido never
            // receives the null branch.
            var listaOidsDescendeciaTrabalhadoresTecnicos = dados.ProfissionaisTecnicos?.Count() > 0 ? dbContext.Descendencias
                                                            .Where(x => x.OidCategoriaSuperior == Oid.Categoria.TRABALHADOR_TECNICO
                                                            ).Select(x => x.OidCategoriaInferior).ToList()
                                                            : null;

            dados.ProfissionaisTecnicos?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarTrabalhadorTecnicoValido(x, listaOidsDescendeciaTrabalhadoresTecnicos, dbContext),
                    _ => $"Trabalhador Técnico de Oid [{x}] inválido (Trabalhador Técnico inexistente ou Oid não pertence a um Trabalhador Técnico [Oid Categoria: 39860 ou Descendente de 39860])."
                )
            );

            // The same pattern is used for purchase stores: the descendant list is loaded once and
            // shared by every per-store rule.
            var listaOidsDescendeciaLojasCompra = dados.LojasComprasObra?.Count() > 0 ? dbContext.Descendencias
                                                            .Where(x => x.OidCategoriaSuperior == Oid.Categoria.LOJA_COMPRA
                                                            ).Select(x => x.OidCategoriaInferior).ToList()
                                                            : null;

            dados.LojasComprasObra?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarLojaCompraValida(x, listaOidsDescendeciaLojasCompra, dbContext),
                    _ => $"Loja Compra de Oid [{x}] inválida (Loja Compra inexistente ou Oid não pertence a uma Loja Compra [Oid Categoria: 39861])."
                )
            );

            dados.ListaStatusObra?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarStatusObraValido(x, dbContext),
                    _ => $"Status Obra Id [{x}] inválido ou inativo."
                )
            );

            dados.MotivosPerdaVenda?.ToList().ForEach(x =>
                pipelineValidacoes.Adicionar(_ => _ValidarMotivoPerdaVendaValido(x, dbContext),
                    _ => $"Motivo Perda Venda de código [{x}] não encontrado ou inativo."
                )
            );

            // Caps Observacao at 254 characters; an empty or null value passes.
            pipelineValidacoes.Adicionar(_ => string.IsNullOrEmpty(dados.Observacao) || !(dados.Observacao.Length > 254),
                    "Observação não pode ter mais que 254 caracteres.");

            // Runs all the rules added above over the input and returns their combined result.
            return pipelineValidacoes.Executar();
        }

        /// <summary>
        /// Returns false only when the informed client differs from the stored ClienteOid and the
        /// stored obra is COMPLETO. Any unchanged client, or a change on an incomplete obra,
        /// passes. Despite its name, apelidoExiste holds the client comparison.
        /// </summary>
        private bool _ValidarClienteInalterado(CadastrarAtualizarObraInput dados, Models.Obra obra, EnterpriseDBContext dBContext)
        {
            var apelidoExiste = obra.ClienteOid != dados.DadosClienteObra.OidClienteProprietario;
            var obraClienteCommpleta = _ObraEstaCompleta(obra);

            if (apelidoExiste && !obraClienteCommpleta)
                return true;
            else if (apelidoExiste && obraClienteCommpleta)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Finds the first obra with the same Apelido and client. The rule passes when there is
        /// none, or when that match is the obra being edited (same Id), so re-saving an obra with
        /// its own nickname is allowed.
        /// </summary>
        private bool _ValidarApelidoObraClienteInexistente(CadastrarAtualizarObraInput dados, EnterpriseDBContext dBContext)
        {
            var obraExistente = dBContext.Obras
                .Where(o => o.Apelido == dados.DadosGerais.Apelido && o.ClienteOid == dados.DadosClienteObra.OidClienteProprietario)
                .FirstOrDefault();
            return obraExistente == null ? true : obraExistente.Id == dados.DadosGerais.IdObra;
        }

        private bool _ValidarProfissionalIndicadorValido(int oidProfissionalIndicador, EnterpriseDBContext dbContext)
        {
            // Loads every ComissaoProfissional row into memory and keeps only their category Oids,
            // which the commission test below matches against.
            var listaComissaoProfissional = dbContext.ComissoesProfissionais.ToList()
                .Select(x => x.CategoriaOid).ToList();

            var profissional = dbContext.Pessoas
                                .Select(x => x)
                                .Include(x => x.Classificacoes)
                                .Where(x => x.Oid == oidProfissionalIndicador)
                                .SingleOrDefault();
            // A person qualifies through either the PROFISSIONAL_INDICADOR classification or any
            // classification whose category appears in the commission list. A person that does not
            // exist fails both tests.
            Classificacao categoriaProfissionalIndicador = profissional?.Classificacoes.Where(x => x.CategoriaOid == Oid.Categoria.PROFISSIONAL_INDICADOR)
                .FirstOrDefault();
            Classificacao categoriaComissao = profissional?.Classificacoes.Where(x => x.CategoriaOid != null
                && listaComissaoProfissional.Contains(Convert.ToInt32(x.CategoriaOid))).FirstOrDefault();

            return profissional != null && (categoriaProfissionalIndicador != null || categoriaComissao != null);
        }

        /// <summary>
        /// Looks only in PessoasFisicas, so an Oid belonging to a legal entity fails. The person
        /// passes when any classification category is in oidsDescendencias, the list built in
        /// _ExecutarValidacoes.
        /// </summary>
        private bool _ValidarTrabalhadorTecnicoValido(int oidTecnico, List<int> oidsDescendencias, EnterpriseDBContext dBContext)
        {
            var tecnico = dBContext.PessoasFisicas.Select(x => x).Include(x => x.Classificacoes).Where(x => x.Oid == oidTecnico).SingleOrDefault();
            Classificacao categoriaTecnico = tecnico?.Classificacoes.Where(x => x.CategoriaOid != null
                && oidsDescendencias.Contains(Convert.ToInt32(x.CategoriaOid))).FirstOrDefault();

            return tecnico != null && categoriaTecnico != null;
        }

        /// <summary>
        /// Same test as for technicians, but against PessoasJuridicas and the purchase-store
        /// descendant list, keyed by idLojaCompra. The phase ids inside the item are not checked
        /// here.
        /// </summary>
        private bool _ValidarLojaCompraValida(LojaCompraFasesObra lojaCompraFaseObra, List<int> oidsDescendencias, EnterpriseDBContext dBContext)
        {
            var lojaCompra = dBContext.PessoasJuridicas.Select(x => x).Include(x => x.Classificacoes).Where(x => x.Oid == lojaCompraFaseObra.idLojaCompra).SingleOrDefault();
            Classificacao categoriaLojaCompra = lojaCompra?.Classificacoes.Where(x => x.CategoriaOid != null
                && oidsDescendencias.Contains(Convert.ToInt32(x.CategoriaOid))).FirstOrDefault();

            return lojaCompra != null && categoriaLojaCompra != null;
        }

        /// <summary>
        /// Only checks that the code exists; unlike the other lookups there is no inactive filter,
        /// and the phase ids of the item are not checked.
        /// </summary>
        private bool _ValidarMotivoPerdaVendaValido(MotivoPerdaVendaObra motivoPerdaVendaObra, EnterpriseDBContext dbContext)
        {
            Motivo motivo = dbContext.Motivos.Where(x => x.Codigo == motivoPerdaVendaObra.codigoMotivoPerdaVenda)
                .SingleOrDefault();

            return motivo != null;
        }

        /// <summary>
        /// Valid when an active DestinoImovel with that id exists; SingleOrDefault throws if the id
        /// matches several active rows.
        /// </summary>
        private bool _ValidarDestinoImovelValido(int idDestinoImovel, EnterpriseDBContext dbContext)
        {
            DestinoImovel destinoImovel = dbContext.DestinoImoveis.Where(x => x.Id == idDestinoImovel && !x.Inativo)
                .SingleOrDefault();
            return destinoImovel != null;
        }

        /// <summary>
        /// Validates only idFase against active FasesObras; dataReferencia is parsed later during
        /// persistence.
        /// </summary>
        private bool _ValidarFaseObralValida(FaseObraObra FaseObra, EnterpriseDBContext dbContext)
        {
            var faseObra = dbContext.FasesObras.Where(x => x.Id == FaseObra.idFase && !x.Inativo)
                .SingleOrDefault();
            return faseObra != null;
        }

        private bool _ValidarStatusObraValido(int idStatusObra, EnterpriseDBContext dbContext)
        {
            StatusObra statusObra = dbContext.StatusObras.Where(x => x.Id == idStatusObra && !x.Inativo)
                .SingleOrDefault();
            return statusObra != null;
        }

        /// <summary>
        /// Reads the TRABALHA_COM_INDICACAO_PROFISSIONAIS parameter for the filial Oid in Item1,
        /// using the context in Item2, and returns true only when its Valor is exactly "S". It is
        /// built through MemoizeOneArgument keyed by the tuple.
        /// </summary>
        Func<ValueTuple<int, EnterpriseDBContext>, bool> _ObterParamentroIndicacaoProfissional = new MemoizeOneArgument<ValueTuple<int, EnterpriseDBContext>, bool>((ValueTuple<int, EnterpriseDBContext> input) =>
        {
            var dadosObterParametro = new ObterParametroInput()
            {
                NomeInterno = "TRABALHA_COM_INDICACAO_PROFISSIONAIS",
                OidItem = input.Item1
            };
            var resultadoParametro = new ObterParametros().Executar(dadosObterParametro, input.Item2, true);
            return resultadoParametro.Resultado.Valor == "S";
        }).Memoize();

        /// <summary>
        /// Runs after validation has passed. It snapshots the stored obra, applies the input,
        /// writes CRM data when needed, and adds the change logs, all inside the caller's
        /// transaction.
        /// </summary>
        public ResultadoOperacao<ObraOutput> _ContinuarAposValidacoes(CadastrarAtualizarObraInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // All relation collections are included so that ConversorObraOutput can build a
            // complete "before" snapshot, which _GerarListaLogsOperacao later compares with the
            // "after" state.
            var obraInicial = dados.DadosGerais.IdObra != null ? dbContext.Obras
                .Include(o => o.RelacionamentoObrasDestinoImoveis)
                .ThenInclude(x => x.DestinoImovel)
                .Include(o => o.RelacionamentoObrasIndicadores)
                .ThenInclude(x => x.ProfissionalIndicador)
                .Include(o => o.RelacionamentoObrasLojasCompra)
                .ThenInclude(x => x.LojaCompra)
                .Include(o => o.RelacionamentoObrasMotivosPerdaVenda)
                .ThenInclude(x => x.Motivo)
                .Include(o => o.RelacionamentoObrasTecnicos)
                .ThenInclude(x => x.Tecnico)
                .Include(o => o.RelacionamentoObrasStatus)
                .ThenInclude(x => x.Status)
                .Include(x => x.RelacionamentoObrasFases)
                .ThenInclude(x => x.FaseObra)
                .Where(o => o.Id == dados.DadosGerais.IdObra).SingleOrDefault()
                : null;
            // The snapshot is converted before DisposeEntity is called on the loaded entity and
            // before any write, so it reflects the stored state prior to this call.
            var obraOutputInicial = obraInicial != null ? ConversorObraOutput.ConverterObjetoObraEmObraOutput(obraInicial, dbContext) : null;
            dbContext.DisposeEntity(obraInicial);

            // True when there was no stored obra or it was INCOMPLETO. Combined with the new
            // status, it means CRM is written only when an obra first becomes COMPLETO, not on
            // later edits of a complete one.
            Func<bool> _verificarStatusObraCompleta = () =>
            {
                return obraInicial == null || obraInicial.StatusCadastro == StatusCadastro.INCOMPLETO.ToString();
            };

            var obraAlterada = _CriarAtualizarObra(dados, dbContext);
            var statusCadastroCompleto = obraAlterada.StatusCadastro == StatusCadastro.COMPLETO.ToString() && _verificarStatusObraCompleta();

            // A CRM failure is turned into an exception so the catch in Executar rolls back the
            // obra and relation writes already saved.
            var resultadoCrm = statusCadastroCompleto ? new GravarCrmObra().Executar(obraAlterada, dados.DadosGerais.OidUsuario, dbContext, transactionContext) : null;
            if (resultadoCrm != null && resultadoCrm.Status == StatusOperacao.ERRO)
            {
                throw new Exception("Não foi possível gravar CRM para a obra: " + resultadoCrm.Erro.Mensagem);
            }

            var obraOutputFinal = ConversorObraOutput.ConverterObjetoObraEmObraOutput(obraAlterada, dbContext);
            // May return null, in which case no log rows are written.
            var logsOperacao = _GerarListaLogsOperacao(obraOutputInicial, obraOutputFinal, dbContext, dados);

            // Each log row gets its own SaveChanges call; each row's Oid is generated by GerarOid
            // before it is added.
            logsOperacao?.ForEach(x =>
            {
                dbContext.Add(x);
                dbContext.SaveChanges();
            });

            return new ResultadoOperacao<ObraOutput>()
            {
                Resultado = obraOutputFinal,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Builds LogOperacao rows only when an obra that was already COMPLETO is updated; inserts
        /// and edits of incomplete obras return null. All rows share one timestamp read from the
        /// database.
        /// </summary>
        public List<Models.LogOperacao> _GerarListaLogsOperacao(ObraOutput obraOutputInicial, ObraOutput obraOutputFinal, EnterpriseDBContext dBContext, CadastrarAtualizarObraInput dados)
        {
            var dataHoraBanco = new ObterDataHoraBD().Executar(dBContext);

            var listaAlteracoes = _ObterTipoOpercao(dados) == Operacao.ATUALIZACAO && obraOutputInicial != null && obraOutputInicial.StatusCadastro == StatusCadastro.COMPLETO.ToString()
                ? _ObterAlteracaoesDadosObra(obraOutputInicial, obraOutputFinal) : null;

            // Packs change strings into as few entries of at most 254 characters as possible,
            // appending each piece to the last entry while it fits. For example, pieces of 100,
            // 120 and 80 give "100+120" (220 chars) and then "80", because 220+80 exceeds 254. A
            // single piece over 254 is cut to its first 254 characters.
            var modificacoesAgrupadas = listaAlteracoes?.Aggregate(new List<string>(), (acc, cur) => {
                string lastElem = acc.Count > 0 ? acc.Last() : null;
                if (lastElem != null && lastElem.Length + cur.Length <= 254)
                {
                    lastElem += cur;
                    acc.RemoveAt(acc.Count - 1);
                    acc.Add(lastElem);
                }
                else
                {
                    acc.Add(cur.Length <= 254 ? cur : cur.Substring(0, 254));
                }
                return acc;
            });

            // Turns each packed entry into one log row. An empty change list aggregates to an
            // empty list, which produces no rows.
            return modificacoesAgrupadas?.Select(x => _GerarLogOperacao(dados, obraOutputInicial, x, dataHoraBanco, dBContext)).ToList(); ;
        }

        /// <summary>
        /// The log describes the obra through the "before" snapshot (Id, seller code and name).
        /// That snapshot is non-null on this path, because logs are generated only for updates of a
        /// stored obra.
        /// </summary>
        private Models.LogOperacao _GerarLogOperacao(CadastrarAtualizarObraInput dados, ObraOutput obra, string historicoOperacao, DateTime dataHora, EnterpriseDBContext dBContext)
        {
            var tipoOperacao = _ObterTipoOpercao(dados);

            return new Models.LogOperacao()
            {
                Oid = new GerarOid().Executar<Models.LogOperacao>(dBContext),
                Data = dataHora,
                UsuarioOid = dados.DadosGerais.OidUsuario ?? 7,
                CodigoOperacao = tipoOperacao == Operacao.INCLUSAO ? "I" : "A",
                Opcao = "Central de Cadastros - Obra",
                Sistema = Enterprise.Utils.Constantes.LogOperacao.Sistema.WEB,
                NumeroDocumento = $"{obra.Id}",
                Referencia = $"{(tipoOperacao == Operacao.INCLUSAO ? "Inclusão" : "Alteração")} obra nº {obra.Id}" +
                $" pelo vendedor [{obra.CodigoVendedor.Trim()} - {obra.NomeVendedor.Trim()}]",
                HistoricoAlteracao = historicoOperacao
            };
        }

        /// <summary>
        /// Loads the obra by IdObra or builds a new INCOMPLETO one with placeholder client, address
        /// and property type. It then copies the scalar fields, saves, syncs each relation table,
        /// and finally recomputes StatusCadastro.
        /// </summary>
        public Models.Obra _CriarAtualizarObra(CadastrarAtualizarObraInput dados, EnterpriseDBContext dbContext)
        {
            // For an insert IdObra is null or 0, so no row matches and the new-obra branch below
            // is used.
            var obra = dbContext.Obras.Where(o => o.Id == dados.DadosGerais.IdObra).FirstOrDefault();

            obra = obra ?? new Models.Obra()
            {
                Id = null,
                DataCriacao = new ObterDataHoraBD().Executar(dbContext),
                ClienteOid = 7,
                EnderecoEntregaClienteOid = 7,
                TipoImovelId = 0,
                CodigoVendedor = dados.DadosGerais.CodigoVendedor,
                StatusCadastro = StatusCadastro.INCOMPLETO.ToString()
            };

            obra.Apelido = dados.DadosGerais.Apelido;
            // Client and address Oids of 7 or below, null, or missing client data are all stored
            // as 7, the same value the completeness check rejects.
            obra.ClienteOid = dados.DadosClienteObra is null || dados.DadosClienteObra.OidClienteProprietario is null
                || dados.DadosClienteObra?.OidClienteProprietario <= 7 ? 7 : dados.DadosClienteObra?.OidClienteProprietario;
            obra.EnderecoEntregaClienteOid = dados.DadosClienteObra is null || dados.DadosClienteObra.OidEnderecoClienteProprietario is null
                || dados.DadosClienteObra?.OidEnderecoClienteProprietario <= 7 ? 7 : dados.DadosClienteObra?.OidEnderecoClienteProprietario;
            obra.AreaConstruida = (dados.DadosClienteObra?.AreaConstruida).GetValueOrDefault();
            obra.AreaReformada = (dados.DadosClienteObra?.AreaReformada).GetValueOrDefault();
            obra.AreaTerreno = (dados.DadosClienteObra?.AreaTerreno).GetValueOrDefault();
            obra.TipoImovelId = dados.IdTipoImovel;
            obra.PrevisaoCusto = dados.PrevisaoCusto.GetValueOrDefault();
            obra.Observacao = dados.Observacao;
            // A blank or missing route is stored as an empty string rather than null.
            obra.CodigoRoteiro = !string.IsNullOrWhiteSpace(dados.DadosClienteObra?.Rota) ? dados.DadosClienteObra?.Rota : string.Empty;
            // The obra row is saved before the relations, and each relation helper receives
            // obra.Id as read after this save.
            dbContext.SaveOrUpdateEntity(obra);

            // Each helper writes its own rows and returns the relation list re-read from the
            // database. _VerificarAtualizarStatusCadastroObraCompleto relies on these assigned
            // lists to count relations.
            obra.RelacionamentoObrasIndicadores = _InserirAtualizarIndicadoresObra(dados.DadosGerais, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasDestinoImoveis = _InserirAtualizarIdsDestinosImovel(dados.DadosGerais, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasLojasCompra = _InserirAtualizarLojasCompras(dados, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasStatus = _InserirAtualizarIdsListaStatusObra(dados, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasFases = _InserirAtualizarListaFasesObra(dados, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasTecnicos = _InserirAtualizarTecnicosObra(dados, Convert.ToInt32(obra.Id), dbContext);
            obra.RelacionamentoObrasMotivosPerdaVenda = _InserirAtualizarCodigosMotivosPerdaVenda(dados, Convert.ToInt32(obra.Id), dbContext);
            // A null CodigoVendedorVinculado keeps the stored value, so it cannot be cleared
            // through this path. The assignment is persisted by the save at the end of
            // _VerificarAtualizarStatusCadastroObraCompleto.
            obra.CodigoVendedorVinculado = dados.DadosGerais.CodigoVendedorVinculado != null ? dados.DadosGerais.CodigoVendedorVinculado : obra.CodigoVendedorVinculado;

            return _VerificarAtualizarStatusCadastroObraCompleto(obra, dbContext);
        }

        /// <summary>
        /// Syncs indicators by set difference: input Oids not yet stored are added, stored Oids
        /// missing from the input are removed, and duplicates collapse under Except. A null input
        /// list adds nothing and removes every existing indicator.
        /// </summary>
        private IList<RelacionaObraIndicador> _InserirAtualizarIndicadoresObra(DadosGeraisObraInput dadosGeraisObra, int idObra, EnterpriseDBContext dBContext)
        {
            var profissionaisIndicadoresJaRelacionados = dBContext.RelacionamentosObrasIndicadores
                .Where(i => i.ObraId == idObra)
                .Select(i => i.ProfissionalIndicadorOid)
                .Select(v => (int)v)
                .ToList();

            // For example, with stored [10, 20] and input [20, 30], 30 is added and 10 is removed.
            var profissionaisIndicadoresASerAdicionados = dadosGeraisObra.ProfissionaisIndicadores?
                .Except(profissionaisIndicadoresJaRelacionados).ToList();
            var profissionaisIndicadoresASerRemovidos = profissionaisIndicadoresJaRelacionados?.Except(dadosGeraisObra.ProfissionaisIndicadores ?? new List<int>()).ToList();

            profissionaisIndicadoresASerAdicionados?.ForEach(id => _IncluirEntidade(new RelacionaObraIndicador()
            {
                ObraId = idObra,
                ProfissionalIndicadorOid = id
            }, dBContext));
            profissionaisIndicadoresASerRemovidos?.ForEach(id => _ExcluirEntidade(dBContext.RelacionamentosObrasIndicadores
                .Where(r => r.ObraId == idObra && r.ProfissionalIndicadorOid == id).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasIndicadores.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Same set-difference sync as for indicators, applied to destination ids. A null input
        /// list removes every stored destination.
        /// </summary>
        private IList<RelacionaObraDestinoImovel> _InserirAtualizarIdsDestinosImovel(DadosGeraisObraInput dadosGeraisObra, int idObra, EnterpriseDBContext dBContext)
        {
            var destinosImovelJaRelacionados = dBContext.RelacionamentosObrasDestinoImoveis
                .Where(i => i.ObraId == idObra)
                .Select(i => i.DestinoImovelId)
                .Select(v => (int)v)
                .ToList();

            var destinosImovelASerAdicionados = dadosGeraisObra.DestinosImovel?
                .Except(destinosImovelJaRelacionados).ToList();
            var destinosImovelASerRemovidos = destinosImovelJaRelacionados?.Except(dadosGeraisObra.DestinosImovel ?? new List<int>()).ToList();

            destinosImovelASerAdicionados?.ForEach(id => _IncluirEntidade(new RelacionaObraDestinoImovel()
            {
                ObraId = idObra,
                DestinoImovelId = id
            }, dBContext));
            destinosImovelASerRemovidos?.ForEach(id => _ExcluirEntidade(dBContext.RelacionamentosObrasDestinoImoveis
                .Where(r => r.ObraId == idObra && r.DestinoImovelId == id).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasDestinoImoveis.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Purchase stores are compared as (store, phase) pairs. Each input store is expanded with
        /// its idsFaseObra, e.g. store 50 with phases [1, 2] becomes (50,1) and (50,2).
        /// </summary>
        private IList<RelacionaObraLojaCompra> _InserirAtualizarLojasCompras(CadastrarAtualizarObraInput dadosObraInput, int idObra, EnterpriseDBContext dBContext)
        {
            var inputTratado = dadosObraInput.LojasComprasObra?.SelectMany(r => r.idsFaseObra, (parent, child) => new { LojaCompraOid = parent.idLojaCompra, FaseObraId = child }).ToList();
            var JaRelacionados = dBContext.RelacionamentosObrasLojasCompras
                .Where(i => i.ObraId == idObra)
                .Select(i => new { i.LojaCompraOid, i.FaseObraId })
                .ToList();
            // A pair is added when no stored pair has the same store and phase.
            var LojaCompraFaseObraASerAdicionados = inputTratado?.Where(i => JaRelacionados?.Where(j => j.FaseObraId == i.FaseObraId && j.LojaCompraOid == i.LojaCompraOid).ToList().Count == 0)
                .ToList();
            // When LojasComprasObra is null, inputTratado is null and the count comparison becomes
            // null == 0, which is false. No stored pair is removed then, unlike the id-list
            // helpers.
            var LojaCompraFaseObraASerRemovidos = JaRelacionados?.Where(i => inputTratado?.Where(j => i.LojaCompraOid == j.LojaCompraOid && i.FaseObraId == j.FaseObraId).ToList().Count == 0)
                .ToList();

            LojaCompraFaseObraASerAdicionados?.ForEach(lojaCompra => _IncluirEntidade(new RelacionaObraLojaCompra()
            {
                ObraId = idObra,
                LojaCompraOid = lojaCompra.LojaCompraOid,
                FaseObraId = lojaCompra.FaseObraId
            }, dBContext));
            LojaCompraFaseObraASerRemovidos?.ForEach(l => _ExcluirEntidade(dBContext.RelacionamentosObrasLojasCompras
                .Where(r => r.ObraId == idObra && r.LojaCompraOid == l.LojaCompraOid && r.FaseObraId == l.FaseObraId).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasLojasCompras.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Works the same way as the purchase-store sync, with (motive code, phase) pairs. A null
        /// MotivosPerdaVenda list likewise leaves the stored pairs in place.
        /// </summary>
        private IList<RelacionaObraPerdaVenda> _InserirAtualizarCodigosMotivosPerdaVenda(CadastrarAtualizarObraInput dadosObraInput, int idObra, EnterpriseDBContext dBContext)
        {
            var inputTratado = dadosObraInput.MotivosPerdaVenda?.SelectMany(r => r.idsFaseObra, (parent, child) => new { CodigoMotivoPerdaVenda = parent.codigoMotivoPerdaVenda, IdFase = child }).ToList();
            var JaRelacionados = dBContext.RelacionamentosObrasMotivosPerdaVenda
                .Where(i => i.ObraId == idObra)
                .Select(i => new { i.CodigoMotivoPerdaVenda, i.IdFase })
                .ToList();
            var motivoPerdaVendaASerAdicionados = inputTratado?.Where(i => JaRelacionados?.Where(j => j.IdFase == i.IdFase && j.CodigoMotivoPerdaVenda == i.CodigoMotivoPerdaVenda).ToList().Count == 0)
                .ToList();
            var motivoPerdaVendaASerRemovidos = JaRelacionados?.Where(i => inputTratado?.Where(j => i.CodigoMotivoPerdaVenda == j.CodigoMotivoPerdaVenda && i.IdFase == j.IdFase).ToList().Count == 0)
                .ToList();

            motivoPerdaVendaASerAdicionados?.ForEach(motivoPerdaVenda => _IncluirEntidade(new RelacionaObraPerdaVenda()
            {
                ObraId = idObra,
                CodigoMotivoPerdaVenda = motivoPerdaVenda.CodigoMotivoPerdaVenda,
                IdFase = motivoPerdaVenda.IdFase
            }, dBContext));
            motivoPerdaVendaASerRemovidos?.ForEach(l => _ExcluirEntidade(dBContext.RelacionamentosObrasMotivosPerdaVenda
                .Where(r => r.ObraId == idObra && r.CodigoMotivoPerdaVenda == l.CodigoMotivoPerdaVenda && r.IdFase == l.IdFase).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasMotivosPerdaVenda.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Phases are split three ways: new ids are inserted, ids already stored are updated so
        /// their DataReferencia follows the input, and stored ids missing from the input are
        /// deleted. A null list deletes them all.
        /// </summary>
        private IList<RelacionaObraFase> _InserirAtualizarListaFasesObra(CadastrarAtualizarObraInput dadosObraInput, int idObra, EnterpriseDBContext dbContext)
        {
            var idsJaRelacionados = dbContext.RelacionamentosObrasFases
                .Where(i => i.ObraId == idObra)
                .Select(i => i.FaseObraId)
                .Select(v => (int)v)
                .ToList();

            var fasesASerAdicionadas = dadosObraInput.FasesObra?
                .Where(f => idsJaRelacionados?.Where(j => j == f.idFase).ToList().Count == 0)
                .ToList();

            var fasesASerAtualizadas = dadosObraInput.FasesObra?.Where(f => idsJaRelacionados?.Where(j => j == f.idFase).ToList().Count > 0)
                .ToList();

            var fasesASerRemovidos = idsJaRelacionados?.Except(dadosObraInput.FasesObra?.Select(f => f.idFase)?.ToList() ?? new List<int>()).ToList();

            // dataReferencia is parsed with the invariant culture; a null or empty string stores a
            // null date.
            fasesASerAdicionadas?.ForEach(fase => _IncluirEntidade(new RelacionaObraFase()
            {
                ObraId = idObra,
                FaseObraId = fase.idFase,
                DataReferencia = !string.IsNullOrEmpty(fase.dataReferencia) ? Convert.ToDateTime(fase.dataReferencia, System.Globalization.CultureInfo.InvariantCulture) : null,
            }, dbContext));

            // Update is given a fresh RelacionaObraFase built from the obra id and phase id rather
            // than the tracked row.
            fasesASerAtualizadas?.ForEach(fase => _AtualizarEntidade(new RelacionaObraFase()
            {
                ObraId = idObra,
                FaseObraId = fase.idFase,
                DataReferencia = !string.IsNullOrEmpty(fase.dataReferencia) ? Convert.ToDateTime(fase.dataReferencia, System.Globalization.CultureInfo.InvariantCulture) : null,
            }, dbContext));

            fasesASerRemovidos?.ForEach(id => _ExcluirEntidade(dbContext.RelacionamentosObrasFases
                .Where(r => r.ObraId == idObra && r.FaseObraId == id).FirstOrDefault(), dbContext));

            return dbContext.RelacionamentosObrasFases.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Same set-difference sync as for indicators, applied to status ids. A null input list
        /// removes every stored status.
        /// </summary>
        private IList<RelacionaObraStatus> _InserirAtualizarIdsListaStatusObra(CadastrarAtualizarObraInput dadosObraInput, int idObra, EnterpriseDBContext dBContext)
        {
            var statusObraJaRelacionados = dBContext.RelacionamentosObrasStatus
                .Where(i => i.ObraId == idObra)
                .Select(i => i.StatusId)
                .Select(v => (int)v)
                .ToList();

            var statusObraASerAdicionados = dadosObraInput.ListaStatusObra?
                .Except(statusObraJaRelacionados).ToList();
            var statusObraASerRemovidos = statusObraJaRelacionados?.Except(dadosObraInput.ListaStatusObra ?? new List<int>()).ToList();

            statusObraASerAdicionados?.ForEach(id => _IncluirEntidade(new RelacionaObraStatus()
            {
                ObraId = idObra,
                StatusId = id
            }, dBContext));
            statusObraASerRemovidos?.ForEach(id => _ExcluirEntidade(dBContext.RelacionamentosObrasStatus
                .Where(r => r.ObraId == idObra && r.StatusId == id).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasStatus.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Same set-difference sync as for indicators, applied to technician Oids. A null input
        /// list removes every stored technician.
        /// </summary>
        private IList<RelacionaObraTecnico> _InserirAtualizarTecnicosObra(CadastrarAtualizarObraInput dadosObraInput, int idObra, EnterpriseDBContext dBContext)
        {
            var profissionaisTecnicosJaRelacionados = dBContext.RelacionamentosObrasTecnicos
                .Where(i => i.ObraId == idObra)
                .Select(i => i.TecnicoOid)
                .Select(v => (int)v)
                .ToList();

            var profissionaisTecnicosASerAdicionados = dadosObraInput.ProfissionaisTecnicos?
                .Except(profissionaisTecnicosJaRelacionados).ToList();
            var profissionaisTecnicosASerRemovidos = profissionaisTecnicosJaRelacionados?.Except(dadosObraInput.ProfissionaisTecnicos ?? new List<int>()).ToList();

            profissionaisTecnicosASerAdicionados?.ForEach(id => _IncluirEntidade(new RelacionaObraTecnico()
            {
                ObraId = idObra,
                TecnicoOid = id
            }, dBContext));
            profissionaisTecnicosASerRemovidos?.ForEach(id => _ExcluirEntidade(dBContext.RelacionamentosObrasTecnicos
                .Where(r => r.ObraId == idObra && r.TecnicoOid == id).FirstOrDefault(), dBContext));

            return dBContext.RelacionamentosObrasTecnicos.Where(i => i.ObraId == idObra).ToList();
        }

        /// <summary>
        /// Each insert is saved at once, so the relation lists re-read at the end of each helper
        /// already include it.
        /// </summary>
        public void _IncluirEntidade<TEntity>(TEntity entidade, EnterpriseDBContext dBContext)
        {
            dBContext.Add(entidade);
            dBContext.SaveChanges();
        }

        public void _AtualizarEntidade<TEntity>(TEntity entidade, EnterpriseDBContext dBContext)
        {
            dBContext.Update(entidade);
            dBContext.SaveChanges();
        }

        /// <summary>
        /// Removal gets the row found by FirstOrDefault in the caller; it is saved at once.
        /// </summary>
        public void _ExcluirEntidade<TEntity>(TEntity entidade, EnterpriseDBContext dBContext)
        {
            dBContext.Remove(entidade);
            dBContext.SaveChanges();
        }

        /// <summary>
        /// Marks the obra COMPLETO only when all of these hold: at least one destination, status,
        /// phase, technician and purchase-store relation; client and address Oids above 7; terrain
        /// area above zero; a built or renovated area above zero; and a property type above zero.
        /// Indicators are not part of this check.
        /// </summary>
        private Models.Obra _VerificarAtualizarStatusCadastroObraCompleto(Models.Obra obra, EnterpriseDBContext dBContext)
        {
            var obraCompleta = true;
            obraCompleta = obraCompleta && obra.RelacionamentoObrasDestinoImoveis != null && obra.RelacionamentoObrasDestinoImoveis.Count() > 0;
            obraCompleta = obraCompleta && obra.ClienteOid != null && obra.ClienteOid > 7;
            obraCompleta = obraCompleta && obra.EnderecoEntregaClienteOid != null && obra.EnderecoEntregaClienteOid > 7;
            obraCompleta = obraCompleta && obra.AreaTerreno > decimal.Zero;
            obraCompleta = obraCompleta && (obra.AreaConstruida > decimal.Zero || obra.AreaReformada > decimal.Zero);
            obraCompleta = obraCompleta && obra.TipoImovelId != null && obra.TipoImovelId > 0;
            obraCompleta = obraCompleta && obra.RelacionamentoObrasStatus != null && obra.RelacionamentoObrasStatus.Count() > 0;
            obraCompleta = obraCompleta && (obra.RelacionamentoObrasFases != null && obra.RelacionamentoObrasFases.Count > 0);
            obraCompleta = obraCompleta && (obra.RelacionamentoObrasTecnicos != null && obra.RelacionamentoObrasTecnicos.Count() > 0);
            obraCompleta = obraCompleta && (obra.RelacionamentoObrasLojasCompra != null && obra.RelacionamentoObrasLojasCompra.Count() > 0);

            obra.StatusCadastro = obraCompleta ? StatusCadastro.COMPLETO.ToString() : StatusCadastro.INCOMPLETO.ToString();

            // Saves the obra with its new status and returns the entity that SaveOrUpdateEntity
            // gives back; _ContinuarAposValidacoes reads StatusCadastro from that value.
            return dBContext.SaveOrUpdateEntity(obra);
        }

        /// <summary>
        /// Builds one text entry per changed field, using null as a placeholder for unchanged ones,
        /// then appends entries for each changed list. All nulls are filtered out before returning.
        /// </summary>
        private List<string> _ObterAlteracaoesDadosObra(ObraOutput obraInicial, ObraOutput obraFinal)
        {
            var modificacoes = new List<string>
            {
                obraInicial.Apelido != obraFinal.Apelido ? $"Campo 'Apelido' alterado de {obraInicial.Apelido} para {obraFinal.Apelido};" : null,
                (obraInicial.OidEnderecoEntregaProprietario != obraFinal.OidEnderecoEntregaProprietario)
                    ? $"Endereço alterado de Oid {obraInicial.OidEnderecoEntregaProprietario} para {obraFinal.OidEnderecoEntregaProprietario};" : null,
                (obraInicial.IdTipoImovel != obraFinal.IdTipoImovel)
                    ? $"Campo 'TipoImovel' alterado de [Id: {obraInicial.IdTipoImovel}] para [Id: {obraFinal.IdTipoImovel}];" : null,
                (obraInicial.AreaTerreno != obraFinal.AreaTerreno)
                    ? $"Campo 'AreaTerreno' alterado de {obraInicial.AreaTerreno} para {obraFinal.AreaTerreno};" : null,
                (obraInicial.AreaConstruida != obraFinal.AreaConstruida)
                    ? $"Campo 'AreaConstruida' alterado de {obraInicial.AreaConstruida} para {obraFinal.AreaConstruida};" : null,
                (obraInicial.AreaReformada != obraFinal.AreaReformada)
                    ? $"Campo 'AreaReformada' alterado de {obraInicial.AreaReformada} para {obraFinal.AreaReformada};" : null,
                (obraInicial.Rota?.Trim() != obraFinal?.Rota.Trim())
                    ? $"Campo 'Rota' alterado de {obraInicial.Rota} para {obraFinal.Rota};" : null,
                (obraInicial.Observacao != obraFinal.Observacao)
                    ? $"Campo 'Observacao' alterado de {obraInicial.Observacao} para {obraFinal.Observacao};" : null
            };

            // Lists are sorted before being turned into text so the logged "from" and "to" values
            // appear in a stable order; the change test itself compares them as sets. The
            // purchase-store lists are not sorted.
            var listaIdsDestinosObraInicial = obraInicial.IdsDestinosImovel != null ? obraInicial.IdsDestinosImovel.Select(x => x).OrderBy(x => x).ToList() : new List<int?>();
            var listaIdsDestinosObraFinal = obraFinal.IdsDestinosImovel != null ? obraFinal.IdsDestinosImovel.Select(x => x).OrderBy(x => x).ToList() : new List<int?>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaIdsDestinosObraInicial, listaIdsDestinosObraFinal, "Destinos do Imóvel");

            var listaFasesObraInicial = obraInicial.FasesObra != null ? obraInicial.FasesObra.Select(x => x).OrderBy(x => x.idFase).ToList() : new List<FaseObraObra>();
            var listaFasesObraFinal = obraFinal.FasesObra != null ? obraFinal.FasesObra.Select(x => x).OrderBy(x => x.idFase).ToList() : new List<FaseObraObra>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaFasesObraInicial, listaFasesObraFinal, "Fases da Obra");

            var listaProfissionaisIndicadoresInicial = obraInicial.OidsProfissionaisIndicadores != null
                ? obraInicial.OidsProfissionaisIndicadores.Select(x => x).OrderBy(x => x).ToList() : new List<int>();
            var listaProfissionaisIndicadoresFinal = obraFinal.OidsProfissionaisIndicadores != null
                ? obraFinal.OidsProfissionaisIndicadores.Select(x => x).OrderBy(x => x).ToList() : new List<int>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaProfissionaisIndicadoresInicial, listaProfissionaisIndicadoresFinal, "Profissionais indicadores");

            var listaLojasComprasInicial = obraInicial.LojasComprasFasesObra != null ? obraInicial.LojasComprasFasesObra.Select(x => x).ToList() : new List<LojaCompraFasesObra>();
            var listaLojasComprasFinal = obraFinal.LojasComprasFasesObra != null ? obraFinal.LojasComprasFasesObra.Select(x => x).ToList() : new List<LojaCompraFasesObra>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaLojasComprasInicial, listaLojasComprasFinal, "Lojas compras obra");

            var listaMotivosPerdaVendaInicial = obraInicial.MotivosPerdaVenda != null ? obraInicial.MotivosPerdaVenda.Select(x => x).OrderBy(x => x.codigoMotivoPerdaVenda).ToList() : new List<MotivoPerdaVendaObra>();
            var listaMotivosPerdaVendaFinal = obraFinal.MotivosPerdaVenda != null ? obraFinal.MotivosPerdaVenda.Select(x => x).OrderBy(x => x.codigoMotivoPerdaVenda).ToList() : new List<MotivoPerdaVendaObra>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaMotivosPerdaVendaInicial, listaMotivosPerdaVendaFinal, "Motivos perda venda");

            var listaProfissionaisTecnicosInicial = obraInicial.OidsProfissionaisTecnicos != null ? obraInicial.OidsProfissionaisTecnicos.Select(x => x).OrderBy(x => x).ToList() : new List<int>();
            var listaProfissionaisTecnicosFinal = obraFinal.OidsProfissionaisTecnicos != null ? obraFinal.OidsProfissionaisTecnicos.Select(x => x).OrderBy(x => x).ToList() : new List<int>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaProfissionaisTecnicosInicial, listaProfissionaisTecnicosFinal, "Profissionais Técnicos");

            var listaStatusObraInicial = obraInicial.IdsListaStatusObra != null ? obraInicial.IdsListaStatusObra.Select(x => x).OrderBy(x => x).ToList() : new List<int?>();
            var listaStatusObraFinal = obraFinal.IdsListaStatusObra != null ? obraFinal.IdsListaStatusObra.Select(x => x).OrderBy(x => x).ToList() : new List<int?>();
            _AdicionarListaDeObjetosNasModificaoes(modificacoes, listaStatusObraInicial, listaStatusObraFinal, "Status obra");

            return modificacoes.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Records a change when the two lists differ as sets; order and repeated items do not
        /// count. An empty initial list is logged as "de []" when the final list has items, and
        /// nothing is logged when both are empty.
        /// </summary>
        private void _AdicionarListaDeObjetosNasModificaoes<T>(List<string> listaModificacoes, List<T> listaInicialObjetos,
            List<T> listaFinalObjetos, string descricaoObjeto)
        {
            var modificacao = listaInicialObjetos.Count > 0 ? (listaInicialObjetos.Except(listaFinalObjetos).ToList().Count > 0
                || listaFinalObjetos.Except(listaInicialObjetos).ToList().Count > 0)
                ? $"{descricaoObjeto} alterados(as) de [{_ObterObjetosListaEmString(listaInicialObjetos)}]" +
                    $" para [{_ObterObjetosListaEmString(listaFinalObjetos)}];" : null
                : listaFinalObjetos.Count > 0 ? $"{descricaoObjeto} alterados(as) de []" + $" para [{_ObterObjetosListaEmString(listaFinalObjetos)}];" : null;

            // Strings up to 507 characters stay whole. From 508 on, the text is cut into
            // Length/254 slices of 254 characters; for 600 characters that gives two slices,
            // starting at 0 and at 254.
            int possiveisNovasModificacoes = modificacao?.Length > 254 ? (modificacao.Length / 254) : 1;
            List<string> novasModificacoes = modificacao == null ? null
                : possiveisNovasModificacoes <= 1 ? new List<string> { modificacao }
                : Enumerable.Range(0, modificacao.Length / 254).Select(i => modificacao.Substring(i * 254, 254)).ToList();
            novasModificacoes?.ForEach(x => listaModificacoes.Add(x));
        }

        /// <summary>
        /// Joins the items with commas using each item's string form, e.g. [3, 5, 9] becomes
        /// "3,5,9"; an empty list gives an empty string.
        /// </summary>
        private string _ObterObjetosListaEmString<T>(List<T> lista)
        {
            var builderListaString = new StringBuilder();
            lista.ForEach(x => builderListaString.Append($"{x},"));
            var listaModificada = builderListaString.ToString();

            return listaModificada.Length > 0 ? listaModificada.Remove(listaModificada.Length - 1, 1) : listaModificada;
        }

        /// <summary>
        /// IdObra above zero means update; null or zero means insert. For example, IdObra 15 gives
        /// ATUALIZACAO, while null gives INCLUSAO because the lifted comparison is false.
        /// </summary>
        Func<CadastrarAtualizarObraInput, Operacao> _ObterTipoOpercao = new MemoizeOneArgument<CadastrarAtualizarObraInput, Operacao>(new Func<CadastrarAtualizarObraInput, Operacao>((dados) => {
            return dados.DadosGerais.IdObra > 0 ? Operacao.ATUALIZACAO : Operacao.INCLUSAO;
        })).Memoize();

        /// <summary>
        /// True only for a non-null obra whose StatusCadastro equals the COMPLETO name.
        /// </summary>
        Func<Models.Obra, bool> _ObraEstaCompleta = new MemoizeOneArgument<Models.Obra, bool>(new Func<Models.Obra, bool>((Models.Obra obra) => {
            return obra != null && obra.StatusCadastro == StatusCadastro.COMPLETO.ToString();
        })).Memoize();

        /// <summary>
        /// Builds the route check from the input's Rota and OidUsuario and the loaded delivery
        /// address, using the context in Item3. The validation pipeline uses both the returned
        /// Resultado and its Erro message.
        /// </summary>
        Func<ValueTuple<CadastrarAtualizarObraInput, Endereco, EnterpriseDBContext>, ResultadoOperacao<bool>> _ValidarRoteiroObra =
        new MemoizeOneArgument<ValueTuple<CadastrarAtualizarObraInput, Endereco, EnterpriseDBContext>, ResultadoOperacao<bool>>(
        new Func<ValueTuple<CadastrarAtualizarObraInput, Endereco, EnterpriseDBContext>, ResultadoOperacao<bool>>((input) =>
        {
            var validarRoteiroInput = new ValidarRoteiroInput()
            {
                CodigoRoteiro = input.Item1.DadosClienteObra.Rota,
                UsuarioOid = input.Item1.DadosGerais.OidUsuario,
                Endereco = input.Item2
            };
            return new ValidarRoteiro().Validar(validarRoteiroInput, input.Item3);
        })).Memoize();
    }
}
