/*
 * Holds a series of values, first under sequential int positions and, after SetIndex, under
 * composite object[] keys. The indexSet flag chooses which store the indexers, Values, Index and
 * SetValue read. Values are added with Add at positions 0, 1, 2 and so on. SetIndex then labels
 * the i-th value with the i-th key and returns a new series, leaving the original untouched. Map
 * pairs two series key by key into a third.
 */
using System.Runtime.CompilerServices;

namespace Enterprise.Datasets.Lib;

public class Series<V>
{
    Dictionary<object[], V> data;
    private Dictionary<int, V> dataSequencialIndex;
    private bool indexSet;
    
    public Series()
    {
        data = new Dictionary<object[], V>(new ArrayEqualityComparer<object>());
        dataSequencialIndex = new Dictionary<int, V>();
    }
    
    public void Add(int index, V value)
    {
        dataSequencialIndex.Add(index, value);
    }
    
    public V this[object[] index]
    {
        get
        {
            if (!indexSet)
            {
                // Before SetIndex, only the first element is read, and it must be a boxed int.
                return dataSequencialIndex[(int)index[0]];
            }
            return data[index];
        }
    }
    
    public V this[object index]
    {
        get
        {
            if (!indexSet)
            {
                return dataSequencialIndex[(int)index];
            }
            // A single key is wrapped in a one-element array so that it matches keys that were set
            // as one-element arrays.
            return data[new object[] { index }];
        }
    }
    
    public V GetBySeqIndex(int seqIndex)
    {
        return dataSequencialIndex[seqIndex];
    }
    
    public List<V> Values => new List<V>(indexSet ? data.Values : (IEnumerable<V>)dataSequencialIndex.Values);
    
    /// <summary>
    /// Before SetIndex, each int position is wrapped in a one-element array so that it can be
    /// passed back to this[object[]].
    /// </summary>
    public List<object[]> Index => new List<object[]>(indexSet ? data.Keys : dataSequencialIndex.Keys.Select(k => new object[] {k}));

    public Series<V> SetIndex(List<object[]> index)
    {
        var newData = Clone();
        newData.data = new Dictionary<object[], V>(new ArrayEqualityComparer<object>());
        var seqIndex = 0;
        foreach (var i in index)
        {
            // Positions are counted from 0, so the values must sit at 0..n-1. With values at 0, 1
            // and 2 and keys ("A",1), ("B",1), ("A",1), the third key clashes with the first and
            // throws IndiceDuplicadoException.
            if (!newData.data.TryAdd(i, dataSequencialIndex[seqIndex]))
            {
                throw new IndiceDuplicadoException(i);
            }
            seqIndex++;
        }
        newData.indexSet = true;

        return newData;
    }

    public string Print()
    {
        var valsStr = "";
        // Lists only keyed entries, so before SetIndex the result is empty.
        foreach (var indexVal in data.Keys)
        {
            valsStr += $"{indexVal}: {data[indexVal]}\n";
        }
        return valsStr;
    }

    public Series<V> Clone()
    {
        // The dictionaries are new, but reference-type values are shared with the source.
        var clone = new Series<V>
        {
            data = new Dictionary<object[], V>(this.data, new ArrayEqualityComparer<object>()),
            dataSequencialIndex = new Dictionary<int, V>(this.dataSequencialIndex),
            indexSet = this.indexSet
        };

        return clone;
    }

    private void SetValue(object[] index, V value)
    {
        if (indexSet)
        {
            data[index] = value;
            return;
        }
        dataSequencialIndex[(int)index[0]] = value;
    }

    public Series<R> Map<R, P>(Series<P> series, Func<V, P, R> func)
    {
        var newSeries = new Series<R>();
        newSeries.indexSet = indexSet;
        // Each key of this series must also exist in the other series. The result keeps indexSet
        // but fills only the store that indexSet selects.
        foreach (var i in Index)
        {
            newSeries.SetValue(i, func(this[i], series[i]));
        }
        return newSeries;
    }
    
}

public class IndiceDuplicadoException : Exception
{
    public IndiceDuplicadoException(object[] indice) : base("Indice duplicado: " + string.Join(",", indice)){}
}
