namespace Enterprise.UseCases;

/// <summary>
/// Códigos de erro do Enterprise usados como enum (o texto de cada código vem de ObterMensagemErro).
/// E000A: erro de validação genérico, com a mensagem em "%mensagem".
/// </summary>
public enum ErrosEnterprise
{
    E000A
}
