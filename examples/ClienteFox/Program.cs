// Exemplo do hospedeiro FoxPro: o programa FoxPro carrega o Enterprise como DLL (COM) e chama, no mesmo processo,
// a entrada em texto EnterpriseCOM.Consumir._(json) e as classes Enterprise.Fox.UseCases.*, lendo o
// ResultadoOperacaoFox (Status, Erro, Resultado) e, quando o resultado é um CursorFox, os valores em blocos.
// Este programa faz só essa parte do hospedeiro, com as mesmas chamadas; nada mais.
//
// Banco: no Windows, fora de container, o Enterprise abre o banco do jeito da DLL, lendo [Enterprise] SqlDatabase
// do Renretra.ini no diretório base do programa (2º argumento); no Linux (ambiente de container) usa as variáveis
// DB_* (por exemplo DB_PROVIDER=sqlite e DB_NAME=<arquivo>, o substituto SQLite).
//
// Uso: dotnet run --project examples/ClienteFox -- [oidUsuario] [diretorioBase]

using Enterprise;
using Enterprise.Fox;
using Enterprise.Fox.COM.EnterpriseCOM;

int oidUsuario = args.Length > 0 ? int.Parse(args[0]) : 1;
string diretorioBase = args.Length > 1 ? args[1] : Environment.CurrentDirectory;

// O FoxPro informa quem está chamando (programa, usuário, diretório do Renretra.ini e da pasta LOG).
ControleDadosFox.NomePrograma = "CLIENTEFOX";
ControleDadosFox.OidUsuario = oidUsuario;
ControleDadosFox.DiretorioBase = diretorioBase;

// 1) Entrada COM em texto: JSON com o método e os parâmetros; a resposta é o ResultadoOperacao em JSON.
var json = "{ \"metodo\": \"ListarTiposDocumentos\", \"parametros\": { \"oidUsuario\": " + oidUsuario + " } }";
Console.WriteLine("EnterpriseCOM.Consumir._(" + json + ")");
Console.WriteLine(new Consumir()._(json));
Console.WriteLine();

// 2) Caso de uso Fox: devolve um CursorFox, lido em blocos como o FoxPro faz (colunas na ordem do cursor).
Console.WriteLine("Enterprise.Fox.UseCases.CustoMedio.ObterListaMotivoRejeicao.Executar(testeUnitario: false)");
ResultadoOperacaoFox resultado = new Enterprise.Fox.UseCases.CustoMedio.ObterListaMotivoRejeicao().Executar(false);

if (resultado.Status != StatusOperacao.SUCESSO)
{
    Console.WriteLine($"Erro {resultado.Erro?.CodigoErro}: {resultado.Erro?.Mensagem}");
    return 1;
}

var cursor = (CursorFox)resultado.Resultado;
var colunas = new[] { "Id", "Motivo" };
cursor.ConfigurarColunasEObterValores(colunas);

Console.WriteLine($"{cursor.NumeroRegistrosTotal} registro(s)");
if (cursor.NumeroRegistrosTotal > 0)
{
    while (cursor.PegarProximoBloco())
    {
        for (int linha = 0; linha < cursor.NumeroRegistros; linha++)
        {
            var valores = Enumerable.Range(0, cursor.NumeroColunas)
                .Select(coluna => cursor.Valores[linha * cursor.NumeroColunas + coluna]);
            Console.WriteLine(string.Join(" | ", valores));
        }
    }
}

return 0;
