/*
 * Carries PostgreSQL connection settings, an import option, final products and a
 * SistemaTintometrico number; ObterFormulasQualyvinil checks these before fetching formulas.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;
public class DadosConexaoPostgreInput
{
    public string Servidor {get; set;}
    public string NomeBancoDados {get; set;}
    public string Porta {get; set;}
    public string NomeUsuario {get; set;}
    public string SenhaUsuario {get; set;}
    public string OpcaoImportacao {get; set;}
    public string ListaProdutosFinais {get; set;}    
    public int SistemaTintometrico {get; set;}

}
