/*
 * Moves data between .NET collections and 1-based Fox arrays. Going out,
 * ConverterListaParaCursorFox drops null items. ConfigurarColunasEObterValores then flattens the
 * named properties of each item, row by row, into blocks of at most 65000 cells, and builds each
 * block on its own task. Callers loop on PegarProximoBloco, which waits for the next block and
 * exposes it through Valores and NumeroRegistros. Going in, ConverterArrayFoxParaLista yields
 * scalars, or objects whose properties are filled in the given column order. Columns must be
 * configured before PegarProximoBloco is called, because blocos is only allocated at that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Enterprise.Fox
{
    public class OutputPropriedade
    {
        public string Nome { get; set; }
        public string Tipo { get; set; }
        public object Valor { get; set; }
    }

    public class CursorFox
    {
        /// <summary>
        /// The null-filtered source sequence; it is enumerated once for the count and again for
        /// each block slice.
        /// </summary>
        private IEnumerable<object> listaInterna;
        /// <summary>
        /// The element type whose properties are looked up by name when blocks are built.
        /// </summary>
        private Type tipoListaInterna;
        /// <summary>
        /// One flattened, row-major block per entry, written by the task stored under the same
        /// index in tasks.
        /// </summary>
        private object[][] blocos;
        /// <summary>
        /// Index of the next block that PegarProximoBloco will hand out.
        /// </summary>
        private int indiceBlocoEnviado;
        /// <summary>
        /// Cell limit per block; rows per block is this limit divided by the column count, so 3
        /// columns give 65000 / 3 = 21666 rows.
        /// </summary>
        private const int numeroMaximoPosicoesArrayFox = 65000;

        /// <summary>
        /// Cells of the current block in row-major order: row r, column c is at r * NumeroColunas +
        /// c.
        /// </summary>
        public object[] Valores { get; protected set; }
        public int NumeroRegistrosTotal { get; protected set; }
        public int NumeroRegistros { get; protected set; }
        public int NumeroColunas { get; protected set; }

        /// <summary>
        /// Task for each block index; PegarProximoBloco waits on its entry before reading that
        /// block.
        /// </summary>
        private readonly Dictionary<int, Task> tasks = new Dictionary<int, Task>();

        protected CursorFox() { }

        public static CursorFox ConverterListaParaCursorFox<T>(IEnumerable<T> lista, params string[] ordem)
        {
            // A null list becomes empty and null items are dropped, so NumeroRegistrosTotal counts
            // only non-null items.
            var listaExistente = (lista != null ? lista.Where(p => p != null) : Enumerable.Empty<T>());

            // The cast through object to IEnumerable<object> relies on covariance, so T must be a
            // reference type. The element type comes from the runtime type of the filtered
            // sequence: its array element type, otherwise its last generic type argument.
            var result = new CursorFox()
            {
                NumeroRegistrosTotal = listaExistente.Count(),
                listaInterna = (IEnumerable<object>)(object)listaExistente,
                tipoListaInterna = (listaExistente.GetType().IsArray
                               ? listaExistente.GetType().GetElementType()
                               : listaExistente.GetType().GetGenericArguments().Last())
            };

            // Without column names no blocks exist yet, and ConfigurarColunasComAFields or
            // ConfigurarColunasEObterValores must be called before PegarProximoBloco.
            if (ordem.Any())
            {
                result.ConfigurarColunasEObterValores(ordem);
            }

            return result;
        }

        /// <summary>
        /// A lazy iterator, so nothing is read until enumeration. Primitive, string and DateTime
        /// targets read the first column of each row. Other types are created with a parameterless
        /// constructor and filled from columns matched by position to ordem. A single-element array
        /// holding false yields nothing.
        /// </summary>
        public static IEnumerable<T> ConverterArrayFoxParaLista<T>(object vetorFox, params string[] ordem)
        {
            Array vetorCSharp;

            if (CursorFox.ConverterArrayFoxParaCSharp(vetorFox, out vetorCSharp))
            {
                if (
                        (typeof(T).IsPrimitive || typeof(T) == typeof(string) || typeof(T) == typeof(DateTime))
                        && vetorCSharp is object[] vetorObjeto1)
                {
                    for (int positionLinha = 0; positionLinha < vetorObjeto1.GetLength(0); positionLinha++)
                    {
                        // Convert.ChangeType converts across numeric types, so a double 3.0 read
                        // from the array becomes int 3 when T is int.
                        yield return (T)Convert.ChangeType(vetorObjeto1[positionLinha], typeof(T));
                    }
                }
                else if (
                        (typeof(T).IsPrimitive || typeof(T) == typeof(string) || typeof(T) == typeof(DateTime))
                        && vetorCSharp is object[,] vetorObjeto2)
                {
                    for (int positionLinha = 0; positionLinha < vetorObjeto2.GetLength(0); positionLinha++)
                    {
                        // A two-dimensional array with a scalar target reads only column 0 of each
                        // row.
                        yield return (T)Convert.ChangeType(vetorObjeto2[positionLinha, 0], typeof(T));
                    }
                }
                else if (vetorCSharp is object[,] vetorObjetoSeveral)
                {
                    var propriedades = new List<PropertyInfo>();

                    foreach (var propriedade in ordem)
                    {
                        // Names must match public instance properties exactly, since this lookup
                        // is case-sensitive, unlike the one in ObterValores.
                        var info = typeof(T).GetProperty(propriedade);

                        propriedades.Add(info);
                    }

                    for (int positionLinha = 0; positionLinha < vetorObjetoSeveral.GetLength(0); positionLinha++)
                    {
                        // T must have a parameterless constructor.
                        var result = Activator.CreateInstance<T>();

                        var positionColuna = 0;
                        foreach (var infoPropriedadeClasse in propriedades)
                        {
                            // DBNull cells are skipped, leaving the property at the value the
                            // constructor gave it.
                            if (!(vetorObjetoSeveral[positionLinha, positionColuna] is DBNull))
                            {
                                var type = infoPropriedadeClasse.PropertyType;

                                // Verifica se o tipo pode receber valor nulo
                                var underlyingType = Nullable.GetUnderlyingType(type);

                                // Caso o tipo aceite nulo, usa o tipo subjacente
                                if (underlyingType != null)
                                {
                                    type = underlyingType;
                                }

                                object valor = null;

                                // Caso o tipo da propriedade seja um enum, o valor é convertido para Enum
                                if (type.IsEnum)
                                {
                                    // The value is converted to the enum's underlying type first,
                                    // so 2.0 becomes int 2, and is then wrapped as the enum value.
                                    valor = Enum.ToObject(type, Convert.ChangeType(vetorObjetoSeveral[positionLinha, positionColuna], Enum.GetUnderlyingType(type)));
                                }
                                else
                                {
                                    valor = Convert.ChangeType(vetorObjetoSeveral[positionLinha, positionColuna], type);
                                }

                                // Caso o tipo da propriedade seja do tipo string e o valor obtido seja diferente de nulo, é aplicado o trim
                                if (type == typeof(string) && valor != null)
                                {
                                    valor = ((string)valor).Trim();
                                }

                                infoPropriedadeClasse.SetValue(result, valor);
                            }

                            // The column index advances even for skipped DBNull cells, which keeps
                            // the properties aligned with ordem.
                            positionColuna++;
                        }

                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        /// Example: 50000 items with 3 columns give 21666, 21666 and 6668 rows on the first three
        /// calls, and the fourth call returns false. NumeroRegistros is the cell count divided by
        /// NumeroColunas.
        /// </summary>
        public bool PegarProximoBloco()
        {
            if (blocos.Length == indiceBlocoEnviado)
            {
                return false;
            }

            // If the block's task faulted, Wait rethrows the failure wrapped in an
            // AggregateException.
            tasks[indiceBlocoEnviado].Wait();

            Valores = blocos[indiceBlocoEnviado];
            NumeroRegistros = Valores.Length / NumeroColunas;
            indiceBlocoEnviado++;

            return true;
        }

        /// <summary>
        /// Expects a two-dimensional field-description array, uses column 0 of each row as a column
        /// name and configures the columns in row order.
        /// </summary>
        public void ConfigurarColunasComAFields(ref object afields)
        {
            var afieldsLista = ConverterArrayFoxParaLista<AFieldFox>(afields, "FieldName");
            ConfigurarColunasEObterValores(afieldsLista.Select(p => p.FieldName).ToArray());
        }

        private record AFieldFox
        {
            public string FieldName { get; set; }
        }

        /// <summary>
        /// Per-block state handed to each task; the slice of items is turned into an array before
        /// the task starts, so tasks never enumerate listaInterna themselves.
        /// </summary>
        private record TaskState
        {
            public int IndiceBloco { get; init; }
            public object[] ListaInterna { get; init; }
            public int RegistrosProcessar { get; init; }
        }

        /// <summary>
        /// Flattens items into a row-major array. Items A{X=1,Y=2} and B{X=3,Y=4} with ordem X,Y
        /// give [1,2,3,4]. Property names are matched ignoring case, and an unknown name produces a
        /// null column instead of an error.
        /// </summary>
        private object[] ObterValores(object[] itens, int numeroRegistros, int numeroColunas, params string[] ordem)
        {
            var propriedades = new List<PropertyInfo>();
            foreach (var propriedade in ordem)
            {
                var info = tipoListaInterna
                    .GetProperty(propriedade, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                propriedades.Add(info);
            }

            // The caller passes NumeroColunas, which equals ordem.Length, so each item's
            // properties fill exactly one row of slots.
            var valores = new object[numeroRegistros * numeroColunas];

            // linhaItens counts source items while positionLinha steps through the cells a whole
            // row at a time.
            var linhaItens = 0;
            for (var positionLinha = 0; positionLinha < valores.Length; positionLinha += numeroColunas)
            {
                var colunaItens = 0;
                foreach (var infoPropriedadeClasse in propriedades)
                {
                    if (infoPropriedadeClasse == null)
                    {
                        valores[positionLinha + colunaItens] = null;
                    }
                    else
                    {
                        valores[positionLinha + colunaItens] = infoPropriedadeClasse.GetValue(itens[linhaItens]);
                    }

                    colunaItens++;
                }

                linhaItens++;
            }

            return valores;
        }

        /// <summary>
        /// Turns a 1-based Fox array into a 0-based object array of the same shape. It returns
        /// false, with a null result, for a single-element array whose only value is false.
        /// </summary>
        private static bool ConverterArrayFoxParaCSharp(object vetor, out Array csharp)
        {
            var csharpConvertido = (Array)vetor;

            if (csharpConvertido.Length == 1 && csharpConvertido.Rank == 1)
            {
                // Index 1 addresses the only element, which assumes the array's lower bound is 1.
                var idTableUpdate = csharpConvertido.GetValue(1);

                if (idTableUpdate is bool && (bool)idTableUpdate == false)
                {
                    csharp = null;
                    return false;
                }
            }

            // With two dimensions, rows = Length / columns, so a 10-cell array with 2 columns
            // becomes object[5, 2].
            if (csharpConvertido.Rank > 1)
            {
                csharp = Array.CreateInstance(typeof(object),
                                                  csharpConvertido.Length / csharpConvertido.GetLength(1),
                                                  csharpConvertido.GetLength(1));
            }
            else
            {
                csharp = Array.CreateInstance(typeof(object),
                                                  csharpConvertido.Length);
            }

            // Starting at index 1, the source's lower bound, every cell is copied in row-major
            // order into the 0-based target.
            Array.Copy(csharpConvertido, 1, csharp, 0, csharpConvertido.Length);
            return true;
        }

        /// <summary>
        /// Sets the column count, splits the items into blocks that fit the cell limit and starts
        /// one task per block. It returns without waiting, and PegarProximoBloco waits for each
        /// block in turn.
        /// </summary>
        public void ConfigurarColunasEObterValores(string[] ordem)
        {
            NumeroColunas = ordem.Length;
            // An empty ordem makes NumeroColunas 0, and this division then throws
            // DivideByZeroException.
            int numeroRegistroPorArray = (numeroMaximoPosicoesArrayFox / NumeroColunas);
            // Zero items give zero blocks, so PegarProximoBloco returns false on its first call.
            int numeroBlocos = NumeroRegistrosTotal > 0 ? 1 : 0;

            if (NumeroRegistrosTotal > numeroRegistroPorArray)
            {
                numeroBlocos = (NumeroRegistrosTotal / numeroRegistroPorArray);

                // Rounds up so a partial last block is kept; 50000 items at 21666 rows per block
                // give 2 blocks plus 1.
                if (NumeroRegistrosTotal % numeroRegistroPorArray != 0)
                {
                    numeroBlocos++;
                }
            }

            blocos = new object[numeroBlocos][];
            int indiceBloco = 0;
            int registrosProcessar = NumeroRegistrosTotal;
            while (registrosProcessar > 0)
            {
                // Each slice is taken with Skip and Take from the start of the lazy source, and
                // the last slice may hold fewer rows than the limit.
                var taskState = new TaskState()
                {
                    IndiceBloco = indiceBloco,
                    ListaInterna = listaInterna
                                        .Skip(indiceBloco * numeroRegistroPorArray)
                                        .Take(numeroRegistroPorArray)
                                        .ToArray(),
                    RegistrosProcessar = Math.Min(registrosProcessar, numeroRegistroPorArray)
                };

                // The block index and slice travel in the state object, so the task does not read
                // indiceBloco or registrosProcessar after the loop has changed them.
                var task = Task.Factory.StartNew(
                                                (args) =>
                                                {
                                                    var state = (TaskState)args;
                                                    blocos[state.IndiceBloco] = ObterValores(state.ListaInterna,
                                                                                             state.RegistrosProcessar,
                                                                                             NumeroColunas,
                                                                                             ordem);
                                                },
                                                taskState);

                tasks[indiceBloco] = task;
                indiceBloco++;
                // The loop ends once registrosProcessar reaches zero or below, which happens right
                // after the last, possibly partial, block.
                registrosProcessar -= numeroRegistroPorArray;
            }
        }
    }
}
