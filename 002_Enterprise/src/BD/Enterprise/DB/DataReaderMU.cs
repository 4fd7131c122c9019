/*
 * Wraps a DbDataReader so callers read columns by name or index, turning database nulls into
 * default values, null strings or empty nullables. The constructor builds a name-to-index map
 * once. The name-based getters look up the index there and delegate to the index-based ones. The
 * map exists only when a reader was passed and it had rows at construction, so name lookups depend
 * on that. Disposing, sync or async, passes through to the inner reader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Enterprise.DB
{
	public class DataReaderMU : IDisposable, IAsyncDisposable
	{
		public bool HasRows => DataReader?.HasRows ?? false;
		public bool IsClosed => DataReader?.IsClosed ?? true;
		public int FieldCount => DataReader?.FieldCount ?? 0;
		private readonly DbDataReader DataReader;
		private readonly Dictionary<string, int> Colunas;
		private bool _disposed;

		public DataReaderMU(DbDataReader dbDataReader)
		{
			DataReader = dbDataReader;

			if (DataReader == null || !DataReader.HasRows)
				return;

			var qtdColunas = DataReader.FieldCount;
			Colunas = new Dictionary<string, int>(qtdColunas);
			for (int i = 0; i < qtdColunas; i++)
			{
				// Duplicate column names overwrite each other: with columns "id" at 0 and 1, the
				// map keeps "id" → 1.
				Colunas[DataReader.GetName(i)] = i;
			}
		}

		public bool Read() => DataReader.Read();

		public Task<bool> ReadAsync(CancellationToken cancellationToken = default) => DataReader.ReadAsync(cancellationToken);

		public T GetValue<T>(string nomeColuna) where T : struct => GetValue<T>(Colunas[nomeColuna]);

		public T? GetNullableValue<T>(string nomeColuna) where T : struct => GetNullableValue<T>(Colunas[nomeColuna]);

		public string GetString(string nomeColuna) => GetString(Colunas[nomeColuna]);

		/// <summary>
		/// A null column yields default(T), e.g. 0 for int, which looks the same as a real 0;
		/// GetNullableValue returns null instead.
		/// </summary>
		public T GetValue<T>(int columnIndex) where T : struct => DataReader.IsDBNull(columnIndex) ? default : DataReader.GetFieldValue<T>(columnIndex);

		public T? GetNullableValue<T>(int columnIndex) where T : struct => DataReader.IsDBNull(columnIndex) ? default(T?) : DataReader.GetFieldValue<T>(columnIndex);

		public string GetString(int columnIndex) => DataReader.IsDBNull(columnIndex) ? null : DataReader.GetString(columnIndex);

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					DataReader?.Dispose();
				}
				_disposed = true;
			}
		}

		public async ValueTask DisposeAsync()
		{
			if (!_disposed)
			{
				if (DataReader != null)
				{
					await DataReader.DisposeAsync().ConfigureAwait(false);
				}
				_disposed = true;
			}
			GC.SuppressFinalize(this);
		}
	}
}
