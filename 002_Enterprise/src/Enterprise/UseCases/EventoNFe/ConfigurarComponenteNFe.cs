/*
 * Configures an NF-e component for one branch (filial) and reports only whether it was configured.
 * Executar first runs a validation pipeline and then, if every check passed, sets the component's
 * environment, directories, server files, UF, CNPJ, certificate name and extra branch properties.
 * Both phases call the same wrapper-built helper fields with the same arguments: branch data comes
 * from the database, environment and install location from the INI file, and the certificate list
 * from the component itself. Validation failures return E000A, COM failures E000C, and other
 * exceptions go through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;

namespace Enterprise.UseCases.EventoNFe;

public class ConfigurarComponenteNFe : IConfigurarComponenteNFe
{
    /// <summary>
    /// Loads the branch's NF-e data. The branch code and context travel as one tuple so they fit
    /// the single-argument wrapper. The result is null when no branch has that code.
    /// </summary>
    private readonly Func<(string, EnterpriseDBContext), DadosFilial> _ObterDadosFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), DadosFilial>(p =>
    {
        var (
        codigoFilial,
        dbContext) = p;
        var enderecosComerciais = dbContext.Enderecos.Join(dbContext.Classificacoes, a => a.Oid, b => b.ItemOid, (a, b) => new
        {
            Endereco = a,
            Classificacao = b
        }).Where(p => p.Classificacao.CategoriaOid == 1068).Select(p => p.Endereco);

        // Three left joins hang off each branch: the certificate-name additive, a commercial
        // address, and the IBGE-code additive of that address's province. Rows are then filtered
        // by branch code. FirstOrDefault takes the first row with no ordering, so a branch with
        // several commercial addresses yields one of them. A missing IBGE numeric value becomes 0,
        // which a later validation rejects.
        var dadosFilial = dbContext.Filiais.GroupJoin(dbContext.Aditivos, a => new
        {
            ItemOid = a.Oid,
            DadoAdicionalOid = Oids.Oid.DadoAdicional.Filial.NOME_CERTIFICADO_DIGITAL
        }, b => new
        {
            b.ItemOid,
            b.DadoAdicionalOid
        }, (a, b) => new
        {
            Filial = a,
            NomeCertificadoDigital = b
        }).SelectMany(p => p.NomeCertificadoDigital.DefaultIfEmpty(), (a, b) => new
        {
            Filial = a.Filial,
            NomeCertificadoDigital = b
        }).GroupJoin(enderecosComerciais, a => a.Filial.Oid, b => b.PessoaOid, (a, b) => new
        {
            Filial = a.Filial,
            NomeCertificadoDigital = a.NomeCertificadoDigital,
            Endereco = b
        }).SelectMany(p => p.Endereco.DefaultIfEmpty(), (a, b) => new
        {
            Filial = a.Filial,
            NomeCertificadoDigital = a.NomeCertificadoDigital,
            Endereco = b
        }).GroupJoin(dbContext.Aditivos, a => new
        {
            ItemOid = a.Endereco.Cidade.Provincia.Oid,
            DadoAdicionalOid = Oids.Oid.DadoAdicional.Provincia.CODIGO_IBGE
        }, b => new
        {
            b.ItemOid,
            b.DadoAdicionalOid
        }, (a, b) => new
        {
            Filial = a.Filial,
            NomeCertificadoDigital = a.NomeCertificadoDigital,
            Endereco = a.Endereco,
            CodigoIBGE = b
        }).SelectMany(p => p.CodigoIBGE.DefaultIfEmpty(), (a, b) => new
        {
            Filial = a.Filial,
            NomeCertificadoDigital = a.NomeCertificadoDigital,
            Endereco = a.Endereco,
            CodigoIBGE = b
        }).Where(p => p.Filial.CodigoFilial == codigoFilial).Select(p => new DadosFilial
        {
            CodigoFilial = p.Filial.CodigoFilial,
            Nome = p.Filial.Nome.TrimEnd(),
            Cnpj = p.Filial.Cnpj,
            NomeCertificadoDigital = p.NomeCertificadoDigital.ValorTexto.TrimEnd(),
            SiglaUF = p.Endereco.Cidade.Provincia.Sigla.TrimEnd().ToUpper(),
            CodigoIBGE = p.CodigoIBGE.ValorNumerico.HasValue ? (int)p.CodigoIBGE.ValorNumerico.Value : 0
        }).FirstOrDefault();

        // The CNPJ is stripped of its mask after the query, so it is not done inside the database
        // expression.
        if (dadosFilial != null
            && dadosFilial.Cnpj != null)
            dadosFilial.Cnpj = dadosFilial.Cnpj.RemoverMascara();

        return dadosFilial;
    }).Memoize();
    /// <summary>
    /// Asks the component for installed certificates joined by '|', and splits on the same
    /// character. Any exception returns null, which one validation reports. A blank result returns
    /// an empty list, which a separate validation reports.
    /// </summary>
    private readonly Func<IComponenteNFe, List<string>?> _ObterListaCertificadosDigitaisInstalados = new MemoizeOneArgument<IComponenteNFe, List<string>?>(componenteNFe =>
    {
        string? listaCertificados = null;

        try
        {
            listaCertificados = componenteNFe.ListarCertificados("|");
        }
        catch
        {
            return null;
        }
        List<string> listaCertificadosRetorno = new();

        if (!string.IsNullOrWhiteSpace(listaCertificados))
        {
            listaCertificadosRetorno = listaCertificados.Split('|').ToList();
        }

        return listaCertificadosRetorno;
    }).Memoize();
    /// <summary>
    /// Only the certificate name and the list affect the result; the component is just part of the
    /// argument tuple.
    /// </summary>
    private readonly Func<(IComponenteNFe, string, List<string>), List<string>> _LocalizarCertificado = new MemoizeOneArgument<(
        IComponenteNFe componenteNFe,
        string nomeCertificado,
        List<string> listaCertificados), List<string>>(p =>
        {
            var (
            componenteNFe,
            nomeCertificado,
            listaCertificados) = p;
            List<string> listaRetorno = new();

            foreach(var item in listaCertificados)
            {
                // Matching is a case-insensitive substring test. For example, the name "EMPRESA"
                // matches both "EMPRESA LTDA" and "OUTRA EMPRESA", giving two entries, which the
                // duplicate validation rejects.
                if(item.Contains(nomeCertificado, StringComparison.InvariantCultureIgnoreCase))
                {
                    listaRetorno.Add(item);
                }
            }
            return listaRetorno;
        }).Memoize();
    
    /// <summary>
    /// Builds the input for the branch time-zone use case and returns its full operation result.
    /// Both the validation message and the configuration step read it.
    /// </summary>
    private readonly Func<(string, EnterpriseDBContext, Filial.IObterFusoHorarioUTC), ResultadoOperacao<Filial.ObterFusoHorarioUTC.Output>> _ObterFusoHorarioUTC = new MemoizeOneArgument<(
        string codigoFilial,
        EnterpriseDBContext dbContext,
        Filial.IObterFusoHorarioUTC obterFusoHorarioUTC), ResultadoOperacao<Filial.ObterFusoHorarioUTC.Output>>(p =>
    {
        var (
        codigoFilial,
        dbContext,
        obterFusoHorarioUTC) = p;
        Filial.ObterFusoHorarioUTC.Input input = new()
        {
            CodigoFilial = codigoFilial
        };
        return obterFusoHorarioUTC.Executar(input, dbContext);
    }).Memoize();

    /// <summary>
    /// A missing or blank setting means Producao. A non-numeric or undefined value yields the enum
    /// value 0, which the Enum.IsDefined validation rejects unless 0 is a defined member.
    /// </summary>
    private readonly Func<IComponenteNFe.Ambientes> _ObterAmbiente = new MemoizeNoArguments<IComponenteNFe.Ambientes>(() =>
    {
        var ambienteString = RenretraIni.Ler("NFE", "Ambiente");
        if (string.IsNullOrWhiteSpace(ambienteString))
        {
            return IComponenteNFe.Ambientes.Producao;
        }

        if(int.TryParse(ambienteString, out var ambienteInt)
            && Enum.IsDefined(typeof(IComponenteNFe.Ambientes), ambienteInt))
        {
            return (IComponenteNFe.Ambientes)ambienteInt;
        }

        return (IComponenteNFe.Ambientes)0;
    }).Memoize();

    /// <summary>
    /// The default install path is returned without checking that it exists, while a configured
    /// path must exist or the result is null. A null result fails the install-location validation.
    /// </summary>
    private readonly Func<string?> _ObterLocalInstalacaoTecnoSpeed = new MemoizeNoArguments<string?>(() =>
    {
        var localInstalacao = RenretraIni.Ler("NFE", "LocalTecnoSpeed");
        if (string.IsNullOrWhiteSpace(localInstalacao))
        {
            return "C:\\Program Files\\TecnoSpeed\\NFe\\";
        }

        if (Directory.Exists(localInstalacao))
        {
            return localInstalacao;
        }

        return null;
    }).Memoize();

    /// <summary>
    /// Data directories are placed at the root of the install path's drive, not under it. For
    /// example, an install path on C: with "Log" gives C:\Renretra\TecnoSpeed_NFe\Log. The
    /// directory is created when absent, so calling this has a side effect.
    /// </summary>
    private readonly Func<(string, string), string> _ObterDiretorioTecnoSpeed = new MemoizeOneArgument<(
        string localTecnoSpeed,
        string diretorio), string>(p =>
    {
        var (
        localTecnoSpeed,
        diretorio) = p;
        var pathRoot = Path.GetPathRoot(localTecnoSpeed);

        var diretorioDados = Path.Combine(pathRoot!, "Renretra", "TecnoSpeed_NFe", diretorio);
        if (!Directory.Exists(diretorioDados))
        {
            Directory.CreateDirectory(diretorioDados);
        }

        return diretorioDados;
    }).Memoize();

    /// <summary>
    /// Validation must succeed before configuration, because _ContinuarAposValidacoes dereferences
    /// branch data, the certificate match and the time-zone result without checks.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, Filial.IObterFusoHorarioUTC obterFusoHorarioUTC)
    {
        try
        {

            if (!_ExecutarValidacoes(input, dbContext, obterFusoHorarioUTC, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterFusoHorarioUTC));
        }
        catch (System.Runtime.InteropServices.COMException com)
        {
            // COM errors raised by the component are turned into E000C, with the exception message
            // filling the "%mensagem" placeholder.
            return ResultadoOperacao<Output>.Falha(new ErroSistema
            {
                CodigoErro = "E000C",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000C", new Dictionary<string, string>
                {
                    ["%mensagem"] = com.Message
                })
            });
        }
        catch (Exception ex)
        {
            return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Returns false with an E000A error whose "%mensagem" is the pipeline's message. It returns
    /// true with a null error when all steps pass.
    /// </summary>
    bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, Filial.IObterFusoHorarioUTC obterFusoHorarioUTC, out ErroSistema? erroSistema)
    {
        // The steps are ordered so that each one reads only what an earlier step has checked. The
        // install location is checked before directories are built from it. Branch data is checked
        // non-null before SiglaUF, CodigoIBGE or the certificate name is read. The certificate
        // list is checked non-null before its Count is used.
        var resultado = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p != null,
                "Dados de entrada inválidos.")
            .Adicionar(
                p => p.ComponenteNFe != null,
                "Componente \"NF-e\" da TecnoSpeed não foi instanciado.")
            .Adicionar(
                p => Enum.IsDefined(_ObterAmbiente()),
                _ => "Ambiente para NF-e configurado no RENRETRA.INI é inválido.")
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(_ObterLocalInstalacaoTecnoSpeed()),
                _ => "Local de instalação do TecnoSpeed configurado no RENRETRA.INI é inválido.")
            .Adicionar(
                p =>
                {
                    // This step creates the Log, Erros and Temp directories as a side effect. Any
                    // exception from creating them makes the step fail instead of escaping.
                    try
                    {
                        return (Directory.Exists(_ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Log"))))
                                && (Directory.Exists(_ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Erros"))))
                                && (Directory.Exists(_ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Temp"))));
                    }
                    catch
                    {
                    }

                    return false;
                },
                "Não foi possível criar os diretórios para gravar dados do componente TecnoSpeed.")
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(p.CodigoFilial),
                "Código da filial não foi informado.")
            .Adicionar(
                p => _ObterDadosFilial((p.CodigoFilial, dbContext)) != null,
                p => $"Dados da filial [{p.CodigoFilial}] não encontrados para configuração do componente TecnoSpeed.")
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(_ObterDadosFilial((p.CodigoFilial, dbContext)).SiglaUF),
                p => $"Filial [{p.CodigoFilial}] não possui endereço comercial")
            .Adicionar(
                p => _ObterDadosFilial((p.CodigoFilial, dbContext)).CodigoIBGE > 0,
                p => $"O dado adicional \"Código do IBGE\" da UF \"{_ObterDadosFilial((p.CodigoFilial, dbContext)).SiglaUF}\" não foi informado.")
            .Adicionar(
                p => _ObterFusoHorarioUTC((input.CodigoFilial, dbContext, obterFusoHorarioUTC)).Status == StatusOperacao.SUCESSO,
                p =>
                {
                    var mensagem = _ObterFusoHorarioUTC((input.CodigoFilial, dbContext, obterFusoHorarioUTC));
                    // An E000A from the time-zone use case has its prefix text removed, because
                    // this method wraps the message again under its own E000A.
                    if (string.Compare(mensagem.Erro.CodigoErro, "E000A", true) == 0)
                    {
                        return mensagem.Erro.Mensagem.Replace("Erro na validação dos dados: ", string.Empty);
                    }
                    return mensagem.Erro.Mensagem;
                })
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(_ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital),
                p => $"O dado adicional \"Nome do Certificado Digital\" da filial \"{_ObterDadosFilial((p.CodigoFilial, dbContext)).Nome}\" não foi informado.")
            .Adicionar(
                p => _ObterListaCertificadosDigitaisInstalados(p.ComponenteNFe) != null,
                "Não foi possível obter lista de certificados digitais instalados na máquina.")
            .Adicionar(
                p => _ObterListaCertificadosDigitaisInstalados(p.ComponenteNFe)!.Count > 0,
                "Não foi encontrado nenhum certificado digital instalado na máquina.")
            .Adicionar(
                p => _LocalizarCertificado(
                    (p.ComponenteNFe, 
                    _ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital!, 
                    _ObterListaCertificadosDigitaisInstalados(p.ComponenteNFe)!)).Count > 0,
                p => $"Nome do Certificado Digital configurado no cadastro da Filial (em Dados Adicionais) não foi encontrado nesta máquina. Filial: {_ObterDadosFilial((p.CodigoFilial, dbContext)).Nome} Certificado: {_ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital}")
            .Adicionar(
                p => _LocalizarCertificado(
                    (p.ComponenteNFe,
                    _ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital!,
                    _ObterListaCertificadosDigitaisInstalados(p.ComponenteNFe)!)).Count < 2,
                p => $"Nome do Certificado Digital configurado no cadastro da Filial (em Dados Adicionais) foi encontrado {_LocalizarCertificado((p.ComponenteNFe, _ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital!, _ObterListaCertificadosDigitaisInstalados(p.ComponenteNFe)!)).Count} vezes nesta máquina. Favor remover esta duplicidade, deixando somente o mais recente. Filial:{_ObterDadosFilial((p.CodigoFilial, dbContext)).Nome} Certificado: {_ObterDadosFilial((p.CodigoFilial, dbContext)).NomeCertificadoDigital}")
            .Executar();
        
        if (!resultado.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    ["%mensagem"] = resultado.Mensagem!
                })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Configures the caller's component in place by setting its properties; the returned Output
    /// only flags success.
    /// </summary>
    Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, Filial.IObterFusoHorarioUTC obterFusoHorarioUTC)
	{
        var dadosFilial = _ObterDadosFilial((input.CodigoFilial, dbContext)); ;
        // The environment comes from the INI setting, or Producao when that setting is blank.
        input.ComponenteNFe.Ambiente = _ObterAmbiente(); ;
        input.ComponenteNFe.DiretorioLog = _ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Log"));
        input.ComponenteNFe.DiretorioLogErro = _ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Erros"));
        input.ComponenteNFe.DiretorioTemporario = _ObterDiretorioTecnoSpeed((_ObterLocalInstalacaoTecnoSpeed()!, "Temp"));
        // Server, schema and template files are taken from the install location itself, while logs
        // and temp files use the drive-root directories.
        input.ComponenteNFe.ArquivoServidoresHom = Path.Combine(_ObterLocalInstalacaoTecnoSpeed()!, "arquivos", "nfeServidoresHom.ini");
        input.ComponenteNFe.ArquivoServidoresProd = Path.Combine(_ObterLocalInstalacaoTecnoSpeed()!, "arquivos", "nfeServidoresProd.ini");
        input.ComponenteNFe.DiretorioEsquemas = Path.Combine(_ObterLocalInstalacaoTecnoSpeed()!, "arquivos", "Esquemas");
        input.ComponenteNFe.DiretorioTemplates = Path.Combine(_ObterLocalInstalacaoTecnoSpeed()!, "arquivos", "Templates");
        input.ComponenteNFe.UF = dadosFilial.SiglaUF!;
        input.ComponenteNFe.CNPJ = dadosFilial.Cnpj!;
        input.ComponenteNFe.VersaoManual = "6.0";
        input.ComponenteNFe.HttpLibs = "sbb";
        input.ComponenteNFe.ModoOperacao = IComponenteNFe.ModosOperacao.Normal;
        input.ComponenteNFe.TipoCertificado = IComponenteNFe.TiposCertificado.File;
        // Indexing [0] relies on the validation having required exactly one substring match for
        // the configured name.
        input.ComponenteNFe.NomeCertificado = _LocalizarCertificado((input.ComponenteNFe, dadosFilial.NomeCertificadoDigital!, _ObterListaCertificadosDigitaisInstalados(input.ComponenteNFe)!)) [0];
        input.ComponenteNFe.TimeOut = 60000;
        input.ComponenteNFe.PropriedadesAdicionais.CodigoFilial = dadosFilial.CodigoFilial;
        // Resultado is read without a check because validation required the time-zone call to
        // return SUCESSO.
        input.ComponenteNFe.PropriedadesAdicionais.FusoHorarioUTC = _ObterFusoHorarioUTC((input.CodigoFilial, dbContext, obterFusoHorarioUTC)).Resultado!.FusoHorarioUTC;
        input.ComponenteNFe.PropriedadesAdicionais.CodigoIBGE = dadosFilial.CodigoIBGE;

        return new()
        {
            Configurou = true
        };
	}

    /// <summary>
    /// Caller-supplied component to configure and the branch code whose data drives it; the
    /// component is modified by Executar.
    /// </summary>
    public record Input
    {
        public IComponenteNFe ComponenteNFe { get; set; }

        public string CodigoFilial { get; set; }
    }

    /// <summary>
    /// Configurou is set to true only on the success path; failures return a failed
    /// ResultadoOperacao instead.
    /// </summary>
    public record Output
    {
        public bool Configurou { get; set; }
    }

    /// <summary>
    /// Query projection of branch data. Cnpj is unmasked after loading, SiglaUF is trimmed and
    /// upper-cased, and CodigoIBGE is 0 when the additive has no numeric value.
    /// </summary>
    private record DadosFilial
    {
        public string? CodigoFilial { get; set; }

        public string? Nome { get; set; }

        public string? Cnpj { get; set; }

        public string? NomeCertificadoDigital { get; set; }
        public string? SiglaUF { get; set; }
        public int CodigoIBGE { get; set; }
    }
}
