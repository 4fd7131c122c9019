/*
 * Declares the common interface for the login implementations.
 */
using System.Collections.Immutable;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;

namespace Enterprise.Comportamento;

public interface IFazerLoginUsuario
{
}
