/*
 * Creates or updates one e-commerce characteristic and adds any listed values not yet stored for
 * it, all inside a transaction on the given context. Executar opens the transaction and runs
 * _ExecutarValidacoes; only when the data is valid does it call _ContinuarAposValidacoes. That
 * method chooses insert or update through _ObterTipoOperacao, queues the value rows and calls
 * SaveChanges. A positive id means update, while zero or null means insert, and new ids come from
 * the numbering seed. Failed validation becomes an E000A error result, and any exception rolls
 * back and is turned into an error result.
 */
namespace Enterprise.UseCases.CaracteristicaECommerce {

  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Enterprise.DB;
  using Enterprise.DB.TransactionContext;
  using Enterprise.Models;
  using Enterprise.Oids;
  using Enterprise.UseCases.Erros;
  using Enterprise.UseCases.Semente;
  using Enterprise.Utils;
  using static Enterprise.Utils.Constantes;
  using Enterprise.Validacoes;
  
  public class CadastrarAtualizarCaracteristicaECommerce {
    /// <summary>
    /// Método responsável por Cadastrar/Atualizar dados na tabela "CaracteristicaECommerce".
    /// </summary>
    /// <remarks>
    /// **INSTRUÇÕES PARA USO**
    /// 
    /// Quando o campo **idCaracteristica** for passado com valor, será feita updade.
    /// Quando o campo **idCaracteristica** for passado sem valor (null/undefined), será feita insert.
    /// 
    /// obs: Caso não queira atualizar determinado campo contido no objeto, basta informar o mesmo com o valor "undefined" no objeto.
    /// 
    /// Responsável pelo registro das seguintes tabelas:
    ///  * CaracteristicaECommerce
    /// </remarks>
    /// <param name="idCaracteristicaECommerce">
    /// ID para a atualização dos dados.
    /// </param>
    /// <param name="dados">
    /// Objeto CadastrarAtualizarCaracteristicaECommerceInput contendo os dados que serão cadastrados.
    ///</param>
    /// <returns>
    /// Um ResultadoOperacao contendo um Resultado do tipo CadastrarAtualizarCaracteristicaECommerceOutput ou Erro.
    /// </returns>

    public ResultadoOperacao<CadastrarAtualizarCaracteristicaECommerceOutput> Executar(int idCaracteristicaECommerce, CadastrarAtualizarCaracteristicaECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

      try {

        // The transaction starts before validation, so the lookups, the seed numbering and the
        // inserts all run between this call and Commit or Rollback.
        transactionContext.BeginTransaction(dbContext);

        // A null input is not checked field by field; the ready-made invalid-input result from
        // DadosInvalidosValidacao is used instead.
        var resultadoValidacoes = dados != null ? 
          _ExecutarValidacoes(idCaracteristicaECommerce, dados, dbContext) : 
          new DadosInvalidosValidacao<CadastrarAtualizarCaracteristicaECommerceInput>().ObterResutadoInvalidoInputDados();

        // When validation fails nothing is added, and the pipeline message replaces %mensagem in
        // the E000A text.
        var resultado = resultadoValidacoes.DadosValidos 
          ? _ContinuarAposValidacoes(idCaracteristicaECommerce, dados, dbContext, transactionContext) 
          : new ResultadoOperacao<CadastrarAtualizarCaracteristicaECommerceOutput>() { 
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema(){ 
              CodigoErro = "E000A", 
              Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string,string>() { { "%mensagem", resultadoValidacoes.Mensagem } } ) 
            } 
          };

        // Commit also runs on the validation-error path, where nothing was queued.
        transactionContext.Commit();

        return resultado;

      } catch (Exception ex){

        // Any exception from validation, seed numbering or SaveChanges lands here, for example
        // SingleOrDefault finding two matching rows or the seed failure thrown by _ObterNovoId.
        // The transaction is undone before the exception is mapped to a result.
        transactionContext.Rollback();

        return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarCaracteristicaECommerceOutput>.Obter(ex);
      }
    }

    /// <summary>
    /// On update this may fill dados.OidPlataforma from the stored row, so it changes the input
    /// object that _ContinuarAposValidacoes later reads.
    /// </summary>
    public ResultadoValidacao<CadastrarAtualizarCaracteristicaECommerceInput> _ExecutarValidacoes(int idCaracteristica,
        CadastrarAtualizarCaracteristicaECommerceInput dados, EnterpriseDBContext dbContext) {
      
      // These lookups are deferred lambdas that query only when a rule calls them. Excluding x.Id
      // == idCaracteristica lets an update keep its own name and code without counting as a
      // duplicate, and uniqueness is checked per platform.
      Func<CaracteristicaECommerce> BuscarCaracteristicaMesmoNome = () => dbContext.CaracteristicasECommerce.Where(x => x.Nome == dados.Nome && x.PlataformaECommerceOid == dados.OidPlataforma && x.Id != idCaracteristica).SingleOrDefault();

      Func<CaracteristicaECommerce> BuscarCaracteristicaMesmoCodigo = () => dbContext.CaracteristicasECommerce.Where(x => x.Codigo == dados.Codigo && x.PlataformaECommerceOid == dados.OidPlataforma && x.Id != idCaracteristica).SingleOrDefault();

      Func<CaracteristicaECommerce> BuscarCaracteristicaPorId = () => dbContext.CaracteristicasECommerce.Where(x => x.Id == idCaracteristica).SingleOrDefault();
      
      // caso seja uma alteração e o OidPlataforma nao venha na tela, buscar no banco
      if(_ObterTipoOperacao(idCaracteristica) == Operacao.ATUALIZACAO && dados.OidPlataforma == null)
        dados.OidPlataforma = BuscarCaracteristicaPorId()?.PlataformaECommerceOid;

      // Each Adicionar pairs a predicate with the message reported when it is false. On insert the
      // platform oid must be greater than 7, and on update it must equal the stored one. A null
      // Codigo counts as 0: -1 fails, 0 skips the uniqueness query, and 5 must be unused on the
      // platform.
      return new PipelineValidacoes<CadastrarAtualizarCaracteristicaECommerceInput>(dados)
        
        // é obrigatório informar o OidPlataforma na inclusão da característica
        .Adicionar((_) => _ObterTipoOperacao(idCaracteristica) != Operacao.INCLUSAO ? true : dados.OidPlataforma > 7, 
              (_) => $"É obrigatório informar o OidPlataforma na inclusão da característica.")

        // a plataforma de origem não pode ser VTEX
        .Adicionar((_) => _ObterOrigemPlataforma((dados.OidPlataforma.Value, dbContext)) != Oid.PlataformaECommerce.VTEX, 
              (_) => $"Esta plataforma não trabalha com características.")

        // não pode ser alterada a plataforma no update        
        .Adicionar((_) => _ObterTipoOperacao(idCaracteristica) != Operacao.ATUALIZACAO ? true : BuscarCaracteristicaPorId().PlataformaECommerceOid == dados.OidPlataforma, 
              (_) => $"Não é permitido trocar a plataforma da característica.")

        // verifica se existe plataforma informada
        .Adicionar((_) => _ObterPlataformaECommerce((dados.OidPlataforma.Value, dbContext)) != null, 
              $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.")

        // verifica se a plataforma está liberada para trabalhar/editar
        .Adicionar((_) => !_ObterPlataformaECommerce((dados.OidPlataforma.Value, dbContext)).Desativado.Value, 
              $"A Plataforma ECommerce de Oid ({dados.OidPlataforma}) está desativada.")

        // se for caracteristica nova, tem que ter uma descricao
        .Adicionar((_) => _ObterTipoOperacao(idCaracteristica) == Operacao.INCLUSAO ? !String.IsNullOrEmpty(dados.Nome) : true, 
              (_) => $"Campo 'Nome' é obrigatório para a inclusão de CaracteristicaECommerce.")

        // caso seja atualizacao, a caracteristica a ser alterada tem que existir
        .Adicionar((_) => _ObterTipoOperacao(idCaracteristica) == Operacao.ATUALIZACAO ? BuscarCaracteristicaPorId() != null : true, 
              (_) => $"Não existe característica com o ID [{idCaracteristica}].")

        // Nome sendo passado para atualizar, e ele nao pode existir em outra caracteristica
        .Adicionar((_) => !String.IsNullOrEmpty(dados.Nome) ? BuscarCaracteristicaMesmoNome() == null : true, 
              (_) => $"Já existe característica com o Nome [{dados.Nome}].")

        // Codigo, quando passado, não pode ser negativo
        .Adicionar((_) => (dados.Codigo ?? 0) >= 0, 
              (_) => $"O Codigo informado ({dados.Codigo}) é inválido.")

        // Codigo sendo passado para atualizar, e ele não pode existir em outra caracteristica
        .Adicionar((_) => (dados.Codigo ?? 0) <= 0 ? true : BuscarCaracteristicaMesmoCodigo() == null, 
              (_) => $"Já existe característica com o Código [{dados.Codigo}].")

        .Executar();
    }

    /// <summary>
    /// Incoming values are compared with rows already stored under idCaracteristica before the
    /// characteristic itself is added or changed.
    /// </summary>
    public ResultadoOperacao<CadastrarAtualizarCaracteristicaECommerceOutput> _ContinuarAposValidacoes(int? idCaracteristica,
        CadastrarAtualizarCaracteristicaECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

      // A null or empty list leaves novosValores empty, so only the characteristic is saved.
      List<string> novosValores = new List<string>();
      if(dados.ValoresCaracteristica != null && dados.ValoresCaracteristica.Count > 0){
        foreach(string valor in dados.ValoresCaracteristica){
          // Only values with no exact stored match are queued, and SingleOrDefault throws if a
          // value is already stored twice, which Executar turns into a rollback.
          if(dbContext.ValoresCaracteristicaECommerce
              .Where(x => x.CaracteristicaECommerceId == idCaracteristica && x.Valor == valor)
              .SingleOrDefault() == null){
            novosValores.Add(valor);
          }
        }
      }

      // The insert path takes its id from the seed before SaveChanges, so
      // caracteristicaECommerce.Id is already usable as the foreign key in the loop below.
      var caracteristicaECommerce = _ObterTipoOperacao(idCaracteristica) == Operacao.INCLUSAO
        ? _IncluirCaracteristicaECommerce(dados, dbContext, transactionContext)
        : _AtualizarCaracteristicaECommerce(idCaracteristica.Value, dados, dbContext, transactionContext);

      foreach(string valor in novosValores)
        _IncluirValorCaracteristicaECommerce(caracteristicaECommerce.Id, valor, dbContext, transactionContext);

      // A single SaveChanges writes the characteristic and every queued value together; Executar
      // then commits.
      dbContext.SaveChanges();

      // The output is built from the tracked entity, so after an update it shows the stored fields
      // merged with the supplied ones.
      return new ResultadoOperacao<CadastrarAtualizarCaracteristicaECommerceOutput>() { 
          Resultado = new CadastrarAtualizarCaracteristicaECommerceOutput() {
            CaracteristicaECommerce = new CaracteristicaECommerceProdutoOutput() {
              Id = caracteristicaECommerce.Id,
              OidPlataforma = caracteristicaECommerce.PlataformaECommerceOid,
              Nome = caracteristicaECommerce.Nome,
              Codigo = caracteristicaECommerce.Codigo
            }
          },
          Erro = null,
          Status = StatusOperacao.SUCESSO
      };
    }

    private CaracteristicaECommerce _IncluirCaracteristicaECommerce(CadastrarAtualizarCaracteristicaECommerceInput dados,
        EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

      // OidPlataforma.Value and Nome.Trim rely on the insert rules that required a platform oid
      // above 7 and a non-empty name, and a missing Codigo is stored as 0.
      var caracteristicaECommerce = new CaracteristicaECommerce() {
        Id = _ObterNovoId(dbContext, Constantes.Semente.CARACTERISTICA_ECOMMERCE),
        PlataformaECommerceOid = dados.OidPlataforma.Value,
        Codigo = dados.Codigo.GetValueOrDefault(),
        Nome = dados.Nome.Trim()
      };

      return dbContext.Add(caracteristicaECommerce).Entity;
    }

    /// <summary>
    /// A null Codigo keeps the stored code: a stored 12 with null input stays 12, while an input of
    /// 30 becomes 30.
    /// </summary>
    private CaracteristicaECommerce _AtualizarCaracteristicaECommerce(int idCaracteristica, CadastrarAtualizarCaracteristicaECommerceInput dados,
        EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

      // obter do banco
      var caracteristicaECommerce = _ObterCaracteristica((idCaracteristica, dbContext));

      // atualiza do banco com o que veio na requisicao caso seja passado.
      caracteristicaECommerce.Codigo = dados.Codigo ?? caracteristicaECommerce.Codigo;
      // Only null keeps the stored name; any other string, even an empty one, replaces it as
      // given.
      caracteristicaECommerce.Nome = dados.Nome == null ? caracteristicaECommerce.Nome : dados.Nome;

      // This only marks the entity as modified; nothing is written until SaveChanges in
      // _ContinuarAposValidacoes.
      return dbContext.Update(caracteristicaECommerce).Entity;
    }

    private int _ObterNovoId(EnterpriseDBContext dbContext, string tipoSemente){
      // Asks the seed use case for the next number of the given type in group 7, using the same
      // context as the rest of the operation.
      var resultadoSemente = new ObterSementeNumeracao().Executar(new SementeInput() { Tipo = tipoSemente, OidGrupo = 7 }, dbContext);

      if (resultadoSemente.Status == StatusOperacao.SUCESSO)
        return resultadoSemente.Resultado;

      // Throwing here, instead of returning an error, lets the catch in Executar roll back
      // everything queued so far.
      throw new Exception("Erro ao obter ID a partir da SEMENTE: " + resultadoSemente.Erro.Mensagem);
    }

    private void _IncluirValorCaracteristicaECommerce(int idCaracteristica, string valor,
        EnterpriseDBContext dbContext, ITransactionContext transactionContext) {

      // The value is trimmed before it is stored, and the row is only added to the context here.
      var valorCaracteristicaECommerce = new ValorCaracteristicaECommerce() {
        CaracteristicaECommerceId = idCaracteristica,
        Valor = valor.Trim()
      };

      dbContext.Add(valorCaracteristicaECommerce);
    }

    /// <summary>
    /// Looks the row up by the (id, context) tuple through MemoizeOneArgument and returns null when
    /// no row has that id.
    /// </summary>
    private Func<(int idCaracteristica, EnterpriseDBContext dbContext), CaracteristicaECommerce> _ObterCaracteristica
      = new MemoizeOneArgument<(int idCaracteristica, EnterpriseDBContext dbContext), CaracteristicaECommerce>(
        input => input.dbContext.CaracteristicasECommerce.Where(x => x.Id == input.idCaracteristica).SingleOrDefault()
      ).Memoize();

    /// <summary>
    /// Oids above 100000 resolve to the platform's CategoriaPaiOid, falling back to the oid itself
    /// when the row or parent is missing; smaller oids are returned unchanged. For example, 100005
    /// with parent 3 gives 3, and 42 gives 42. Validation compares the result with the VTEX oid.
    /// </summary>
    private Func<(int idPlataforma, EnterpriseDBContext dbContext), int> _ObterOrigemPlataforma
      = new MemoizeOneArgument<(int idPlataforma, EnterpriseDBContext dbContext), int>(
          input => input.idPlataforma > 100000 
            ? input.dbContext.PlataformasECommerce.Where(x => x.Oid == input.idPlataforma).SingleOrDefault()?.CategoriaPaiOid ?? input.idPlataforma
            : input.idPlataforma
      ).Memoize();

    /// <summary>
    /// A value greater than zero means update, while null, zero or negative means insert: 15 gives
    /// update and 0 gives insert.
    /// </summary>
    private Func<int?, Operacao> _ObterTipoOperacao = idCaracteristica => 
        idCaracteristica.GetValueOrDefault() > 0 ? Operacao.ATUALIZACAO : Operacao.INCLUSAO;

    /// <summary>
    /// Two rules use this: one requires a row for the oid, and the next reads its Desativado flag.
    /// </summary>
    private Func<(int idPlataforma, EnterpriseDBContext dbContext), PlataformaECommerce> _ObterPlataformaECommerce
      = new MemoizeOneArgument<(int idPlataforma, EnterpriseDBContext dbContext), PlataformaECommerce>(
        input => input.dbContext.PlataformasECommerce.Where(x => x.Oid == input.idPlataforma).SingleOrDefault()
      ).Memoize();
  }
}
