using System.ComponentModel.DataAnnotations;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.Parametro
{
}
