/*
 * Profession category with a single kind, Cargo, whose identifier is 2435.
 */
namespace Enterprise;

public enum CategoriaProfissao
{
    Cargo = 2435
}
