/*
 * Provides shared setup for intercompany use cases. It reads the intercompany configuration from
 * the caller's database, validates it, and opens two more databases from it: atacado from the
 * receivable connection fields and varejo from the payable ones. Subclasses call _ExecutarBase
 * before using the protected fields, which it fills in a fixed order: configuration, validation,
 * atacado context, varejo context, then varejo user. The varejo user is found by matching the
 * caller's name in the varejo database, and each new context gets a fixed user accessor for its
 * side's user. Every step is virtual, so a subclass can replace it.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Web;
using Enterprise.Services;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Filial;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.UseCases.Empresa;

namespace Enterprise.UseCases.InterCompany
{
    public abstract class BaseCasoUsoIntercompany<T>
    {
        /// <summary>
        /// Context passed by the caller; the configuration is read and validated through it.
        /// </summary>
        protected EnterpriseDBContext _dbContextIntercompany;
        protected ConfiguracaoInterCompany? _configuracaoInterCompany;
        /// <summary>
        /// Atacado context and user; the user is the caller's own user object.
        /// </summary>
        protected EnterpriseDBContext _dbContextAtacado;
        protected UsuarioLogado _usuarioLogadoAtacado;
        /// <summary>
        /// Varejo context and the user found there under the caller's name.
        /// </summary>
        protected EnterpriseDBContext _dbContextVarejo;
        protected UsuarioLogado _usuarioLogadoVarejo;

        /// <summary>
        /// Esse método é usado para executar o código base das classes
        /// </summary>
        protected virtual ResultadoOperacao<T> _ExecutarBase(UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // Stored first because _ObterConfiguracaoIntercompany and
            // _ValidarConfiguracaoIntercompany read these fields.
            _dbContextIntercompany = dbContext;
            _usuarioLogadoAtacado = usuario;

            ResultadoOperacao < T > resultadoOperacao = new ResultadoOperacao<T>
            {
                Erro = null,
                Status = StatusOperacao.ERRO
            };

            // Throws with the lookup's message when the configuration cannot be read, so that
            // failure leaves this method as an exception rather than as an error result.
            _configuracaoInterCompany = this._ObterConfiguracaoIntercompany();
            if (_configuracaoInterCompany == null)
            {
                resultadoOperacao.Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = "Nenhum registro de Configuração intercompany foi encontrado." };
                return resultadoOperacao;
            }

            // Passes false, so the configuration is validated with ValidacaoParaGravar off.
            var resultadoValidarConfiguracao = this._ValidarConfiguracaoIntercompany(false);
            if (resultadoValidarConfiguracao.Resultado == false)
            {
                resultadoOperacao.Erro = resultadoValidarConfiguracao.Erro;
                return resultadoOperacao;
            }

            // The atacado context gets a UsuarioLogadoAccessorFixo wrapping the caller's user.
            _dbContextAtacado = this._GerarDbContextInterCompany(SegmentoAtuacao.Atacado).SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(_usuarioLogadoAtacado));
            // The varejo context must exist before _ObterUsuarioVarejo, which queries it. Its
            // accessor is set only once that user is known.
            _dbContextVarejo = this._GerarDbContextInterCompany(SegmentoAtuacao.Varejo);
            _usuarioLogadoVarejo = this._ObterUsuarioVarejo(_usuarioLogadoAtacado.Nome)!;
            _dbContextVarejo!.SetarUsuarioLogadoAccessor(new UsuarioLogadoAccessorFixo(this._usuarioLogadoVarejo!));

            resultadoOperacao.Status = StatusOperacao.SUCESSO;
            return resultadoOperacao;
        }

        protected virtual ConfiguracaoInterCompany _ObterConfiguracaoIntercompany()
        {
            var resultadoBuscarConfiguracao = new BuscarConfiguracaoInterCompany().Executar(_dbContextIntercompany);

            if (resultadoBuscarConfiguracao.Status != StatusOperacao.SUCESSO)
            {
                throw new Exception(resultadoBuscarConfiguracao.Erro.Mensagem);
            }

            return resultadoBuscarConfiguracao.Resultado.Configuracao;
        }

        protected virtual EnterpriseDBContext _GerarDbContextInterCompany(SegmentoAtuacao tipo)
        {
            // Atacado selects the ContaRec connection fields; any other segment selects the
            // ContaPag ones.
            var host = (tipo == SegmentoAtuacao.Atacado) ? _configuracaoInterCompany!.HostBDContaRec : _configuracaoInterCompany!.HostBDContaPag;
            var usuario = (tipo == SegmentoAtuacao.Atacado) ? _configuracaoInterCompany!.UsuarioBDContaRec : _configuracaoInterCompany!.UsuarioBDContaPag;
            var senha = (tipo == SegmentoAtuacao.Atacado) ? _configuracaoInterCompany!.SenhaBDContaRec : _configuracaoInterCompany!.SenhaBDContaPag;
            var banco = (tipo == SegmentoAtuacao.Atacado) ? _configuracaoInterCompany!.NomeBDContaRec : _configuracaoInterCompany!.NomeBDContaPag;

            // Opens a new context on each call, so every _ExecutarBase run gets fresh atacado and
            // varejo contexts.
            EnterpriseDBContext dbContext = new ObterDBContext().ObterBancoEspecifico(banco, host, usuario, senha, "1433", null);
            return dbContext;
        }

        protected virtual ResultadoOperacao<bool> _ValidarConfiguracaoIntercompany(bool validacaoParaCadastro = false)
        {
            // Copies the stored configuration field by field into the validation input and passes
            // the flag through as ValidacaoParaGravar.
            ConfiguracaoInterCompanyInput configuracaoInterCompanyInput = new ConfiguracaoInterCompanyInput
            {
                HostBDContaRec = _configuracaoInterCompany!.HostBDContaRec,
                NomeBDContaRec = _configuracaoInterCompany!.NomeBDContaRec,
                UsuarioBDContaRec = _configuracaoInterCompany!.UsuarioBDContaRec,
                SenhaBDContaRec = _configuracaoInterCompany!.SenhaBDContaRec,
                ListaOidEmitenteContaPag = _configuracaoInterCompany!.ListaOidEmitenteContaPag,
                EmissaoInicialContaPag = _configuracaoInterCompany!.EmissaoInicialContaPag,
                VencimentoInicialContaPag = _configuracaoInterCompany!.VencimentoInicialContaPag,
                LocalPortadorContaRecOid = _configuracaoInterCompany!.LocalPortadorContaRecOid,
                DocumentoContaPagOid = _configuracaoInterCompany!.DocumentoContaPagOid,
                HostBDContaPag = _configuracaoInterCompany!.HostBDContaPag,
                NomeBDContaPag = _configuracaoInterCompany!.NomeBDContaPag,
                UsuarioBDContaPag = _configuracaoInterCompany!.UsuarioBDContaPag,
                SenhaBDContaPag = _configuracaoInterCompany!.SenhaBDContaPag,
                ListaOidEmitenteContaRec = _configuracaoInterCompany!.ListaOidEmitenteContaRec,
                EmissaoInicialContaRec = _configuracaoInterCompany!.EmissaoInicialContaRec,
                VencimentoInicialContaRec = _configuracaoInterCompany!.VencimentoInicialContaRec,
                LocalPortadorContaPagOid = _configuracaoInterCompany!.LocalPortadorContaPagOid,
                DocumentoContaRecOid = _configuracaoInterCompany!.DocumentoContaRecOid,
                ValidacaoParaGravar = validacaoParaCadastro
            };

            // Validation runs with the atacado user on the caller's context.
            var resultadoValidar = new ValidarConfiguracaoInterCompany().Executar(configuracaoInterCompanyInput, _usuarioLogadoAtacado, _dbContextIntercompany);

            return resultadoValidar;
        }

        protected virtual UsuarioLogado? _ObterUsuarioVarejo(string nomeUsuario)
        {
            // A blank or whitespace name returns null without querying.
            if (string.IsNullOrWhiteSpace(nomeUsuario))
            {
                return null;
            }
            // Matches the exact name, excludes Oid 0 or lower and Oid 7, reads without tracking
            // and takes the first match.
            var usuario = _dbContextVarejo.Usuarios.Where(u => u.Oid > 0 &&
                                                               u.Oid != 7 &&
                                                               u.Nome == nomeUsuario)
                                                   .AsNoTracking().FirstOrDefault();

            // Company data for the found user, read from the varejo database.
            var empresaPossuiFiliais = new ObterEmpresaUsuarioLogado().Executar(usuario!.Oid, _dbContextVarejo).Resultado;

            UsuarioLogado usuarioLogado1 = new UsuarioLogado
            {
                OidUsuario = usuario!.Oid,
                Nome = usuario.Nome,
                OidFilial = empresaPossuiFiliais.OidFilialPadraoUsuario,
                OidEmpresa = empresaPossuiFiliais?.OidEmpresa ?? 7,
                FiliaisAutorizadas = new ListarFiliaisAutorizadasPorUsuario().Executar(usuario.Oid, _dbContextVarejo).Resultado.Filiais
            };
            return usuarioLogado1;
        }
    }
}
