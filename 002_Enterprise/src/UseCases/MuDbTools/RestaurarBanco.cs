/*
 * Restores a database through MuDbTools commands, optionally restoring from or creating a local
 * snapshot instead. Flags from Input are first widened by configenv switches. If snapshot use is
 * on and both the database and its snapshot exist locally, only restaurarSnapshot runs. Otherwise
 * restaurar runs, and after a successful restore criarSnapshot may follow. A nonzero exit code
 * from any command becomes an E0006 failure whose message includes the command output.
 */
using System;
using System.Collections.Generic;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.MuDbTools;

public class RestaurarBanco
{
    Log log = new Log("MuDbTools.RestaurarBanco");

    public class Input
    {
        public string CodigoBanco { get; set; }
        public string NomeBanco { get; set; }
        public string NomeBancoLocal { get; set; }
        /// <summary>
        /// Defaults to true, so -naoExtrairSeArquivoBakExistir is sent unless the caller turns it
        /// off.
        /// </summary>
        public bool naoExtrairSeArquivoBakExistir { get; set; } = true;
        public bool UsarSnapshotSeExistir { get; set; }
        public bool CriarSnapshotSeNaoExistir { get; set; }
        public bool SobrescreverBancoAtualSeExistir { get; set; }
    }

    public record Output
    {
    }

    public ResultadoOperacao<Output> _(Input input)
    {
        try
        {
            var resultado = _RestaurarBanco(input);
            // A null result from _RestaurarBanco counts as success with a null Output.
            return resultado != null ? resultado : ResultadoOperacao<Output>.Sucesso(null);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    public ResultadoOperacao<Output> _RestaurarBanco(Input input)
    {
        var executarComando = new ExecutarComando();
        // Streams each output line of the restore command into the debug log.
        executarComando.OnSaidaRecebida += (saida) => log.Debug("_RestaurarBanco - " + saida);
        
        // Mutates the caller's Input. A configenv value of "S" can switch a flag on, but never
        // off.
        input.UsarSnapshotSeExistir = input.UsarSnapshotSeExistir || ConfigEnv.LerVariavelDoConfigEnv("PRIORIZAR_SNAPSHOT") == "S";
        input.CriarSnapshotSeNaoExistir = input.CriarSnapshotSeNaoExistir || ConfigEnv.LerVariavelDoConfigEnv("CRIAR_SNAP_SE_NAO_EXISTIR") == "S";
        // Because of the short-circuit, the two existence commands run only when snapshot use is
        // enabled. Both must report 1.
        var podeRestaurarSnapshot = input.UsarSnapshotSeExistir && _VerificarBancoESnapshotExistemLocalmente(input.NomeBancoLocal);

        if(input.UsarSnapshotSeExistir && podeRestaurarSnapshot){
            return _RestaurarSnapshot(input.NomeBancoLocal);
        }        

        // Disabled flags are passed as "" and dropped by ExecutarComando. For example, with only
        // the default flag set, the arguments are -nome, NomeBanco, -nomeLocal, NomeBancoLocal,
        // -naoExtrairSeArquivoBakExistir.
        var resultadoRestauracao = executarComando._ ("restaurar", new (){ "-nome", input.NomeBanco, "-nomeLocal", input.NomeBancoLocal, input.naoExtrairSeArquivoBakExistir ? "-naoExtrairSeArquivoBakExistir" : "", input.CriarSnapshotSeNaoExistir ? "-criarSnapshotSeNaoExistir" : "", input.SobrescreverBancoAtualSeExistir ? "-sobrescreverBancoAtualSeExistir" : "", input.UsarSnapshotSeExistir ? "-usarSnapshotSeExistir" : "" })
                            .RBang()

                            // algum processamento do retorno
                            .Pipe(r => r.CodigoRetorno == 0 ? ResultadoOperacao<Output>.Sucesso(null) : ResultadoOperacao<Output>.Falha(new ErroSistema { CodigoErro = "E0006", Mensagem = new ObterMensagemErro().Executar("E0006", new Dictionary<string, string> { { "%mensagem", "Erro ao restaurar banco " + input.NomeBanco + ". " + r.Saida } }) }));

        // Example: UsarSnapshotSeExistir=false and CriarSnapshotSeNaoExistir=true leave
        // podeRestaurarSnapshot false. After a successful restore, criarSnapshot then runs, and
        // its result replaces the restore result.
        if(resultadoRestauracao.Status == StatusOperacao.SUCESSO && input.CriarSnapshotSeNaoExistir && !podeRestaurarSnapshot){
            return _CriarSnapshot(input.NomeBancoLocal);
        }

        return resultadoRestauracao;
    }

    public ResultadoOperacao<Output> _RestaurarSnapshot(string nomeBanco)
    {
        return new ExecutarComando()
            ._ ("restaurarSnapshot", new (){ "-nomeBanco", nomeBanco })
            .RBang()
            .Pipe(r => r.CodigoRetorno == 0 ? ResultadoOperacao<Output>.Sucesso(null) : ResultadoOperacao<Output>.Falha(new ErroSistema { CodigoErro = "E0006", Mensagem = new ObterMensagemErro().Executar("E0006", new Dictionary<string, string> { { "%mensagem", "Erro ao restaurar snapshot do banco " + nomeBanco + ". " + r.Saida } }) }));
    }

    public ResultadoOperacao<Output> _CriarSnapshot(string nomeBanco)
    {
        return new ExecutarComando()
            ._ ("criarSnapshot", new (){ "-nomeBanco", nomeBanco })
            .RBang()
            .Pipe(r => r.CodigoRetorno == 0 ? ResultadoOperacao<Output>.Sucesso(null) : ResultadoOperacao<Output>.Falha(new ErroSistema { CodigoErro = "E0006", Mensagem = new ObterMensagemErro().Executar("E0006", new Dictionary<string, string> { { "%mensagem", "Erro ao criar snapshot do banco " + nomeBanco + ". " + r.Saida } }) }));
    }

    /// <summary>
    /// CodigoBanco takes precedence over NomeBanco. If both are empty, (null, null) is returned
    /// without running any command.
    /// </summary>
    public (string Codigo, string Nome) _ObterCodigoENomeDoBanco(Input input)
    {
        List<string> argumentos = new();
        if (!string.IsNullOrEmpty(input.CodigoBanco))
        {
            argumentos.Add("-codigo");
            argumentos.Add(input.CodigoBanco);
        }
        else if (!string.IsNullOrEmpty(input.NomeBanco))
        {
            argumentos.Add("-nome");
            argumentos.Add(input.NomeBanco);
        }
        else
        {
            return (null, null);
        }

        return new ExecutarComando()
            ._ ("obterDadosBanco", argumentos)
            .RBang()
            .Saida
            .Pipe(s =>
            {
                // The output is parsed as a JSON object. Missing Codigo or Nome properties come
                // back as null.
                dynamic obj = JsonConvert.DeserializeObject(s);
                string codigo = obj.Codigo;
                string nome = obj.Nome;
                return (codigo, nome);
            });
    }
    
    /// <summary>
    /// Runs two separate commands, even when the first reports the database missing.
    /// </summary>
    private bool _VerificarBancoESnapshotExistemLocalmente(string nomeBanco)
    {
        var bancoExisteLocalmente = new ExecutarComando()
            ._ ("bancoExisteLocalmente", new (){ "-nomeBanco", nomeBanco })
            .RBang()
            .Saida
            .Pipe(s => TryOrGet._(() => int.Parse(s) == 1, false));

        var snapshotExisteLocalmente = new ExecutarComando()
            ._ ("snapshotExisteLocalmente", new (){ "-nomeBanco", nomeBanco })
            .RBang()
            .Saida
            .Pipe(s => TryOrGet._(() => int.Parse(s) == 1, false));

        return bancoExisteLocalmente && snapshotExisteLocalmente;
    }
}
