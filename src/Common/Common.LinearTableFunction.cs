/*
 * Stores a piecewise-linear function as a list of (param, value) points and evaluates it by
 * sorting a copy of the points by param and interpolating between the two points around the input.
 * The points can be serialized through Unity, ProtoBuf and JsonFx. In code, setList replaces the
 * points: it copies each pair and discards the cached inverse. cachedInverse rebuilds that inverse
 * by swapping param and value, but only once isBijection confirms strictly monotonic values over
 * distinct params. The file also holds a percentage chance roll and a small front-consumed string
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Logic;
using Common;

namespace Common
{
    using JsonFx.Json;
    using ProtoBuf;

    // кусочно-линейная функция
    [System.Serializable]
    [ProtoContract]
    public class LinearTableFunction
    {
        public enum SortBy { Param, Value }

        /// <summary>
        /// Built lazily by cachedInverse. Null means it has not been built yet or setList has
        /// cleared it.
        /// </summary>
        private LinearTableFunction _cachedInverse = null;

        /// <summary>
        /// Points are kept in insertion order, not sorted; evaluate and the checks sort a copy each
        /// time. Serializers write this field directly, without going through setList's copying.
        /// </summary>
        [UnityEngine.SerializeField, ProtoMember(1)] private List< LinearTableFunction.ParameterValuePair > _list = new List< LinearTableFunction.ParameterValuePair >();

        public LinearTableFunction(string paramName, string valueName)
        {
            this.paramName = paramName;
            this.valueName = valueName;
        }

        public LinearTableFunction() : this("x", "y") { }

#region Json properties

        [ProtoMember(2), UnityEngine.SerializeField] private String _paramName = String.Empty;
        [UnityEngine.SerializeField, ProtoMember(3)] private String _valueName = String.Empty;

        [JsonName("paramName")]
        [Spark.Member(0)]
        public String paramName
        {
            get { return _paramName; }
            set { _paramName = value; }
        }

        [Spark.Member(1)]
        [JsonName("valueName")]
        public String valueName
        {
            get { return _valueName; }
            set { _valueName = value; }
        }

#endregion

        public int count
        {
            get { return list.Count; }
        }

#region Properties

        /// <summary>
        /// The getter is a read-only view of the live list, but the pair objects in it are the
        /// stored ones and are still mutable, and editing one that way does not clear the cached
        /// inverse. The setter copies the incoming collection and passes it to setList.
        /// </summary>
        public ReadOnlyCollection<ParameterValuePair> list
        {
            set
            {
                setList(new List<LinearTableFunction.ParameterValuePair>(value));
            }

            get { return _list.AsReadOnly(); }
        }

        /// <summary>
        /// Each read sorts a fresh copy by param, so every evaluate call pays for a sort. List.Sort
        /// is unstable, so pairs that share a param may come back in either order.
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<ParameterValuePair> sortedList
        {
            get
            {
                List< LinearTableFunction.ParameterValuePair > ltfList = new List< LinearTableFunction.ParameterValuePair >(_list);
                ltfList.Sort((item1, item2) => item1.param.CompareTo(item2.param));

                return ltfList.AsReadOnly();
            }
        }

        /// <summary>
        /// Swaps param and value in each pair, so (2, 10) becomes (10, 2), and swaps the axis names
        /// too. The result is kept until setList runs again.
        /// </summary>
        public LinearTableFunction cachedInverse
        {
            get
            {
                if (_cachedInverse != null)
                    return _cachedInverse;

                // On failure it logs and returns null without caching anything, so every later
                // access repeats the check.
                if (!isBijection())
                {
                    Debug.LogError("Can't inverse, the function is not a bijection");
                    return null;
                }

                Common.LinearTableFunction inverse = new LinearTableFunction(valueName, paramName);

                List<LinearTableFunction.ParameterValuePair> tmpList = new List<LinearTableFunction.ParameterValuePair>();
                foreach (LinearTableFunction.ParameterValuePair pair in list)
                {
                    tmpList.Add(new LinearTableFunction.ParameterValuePair(pair.value, pair.param));
                }
                inverse.setList(tmpList);

                if (!inverse.isBijection())
                {
                    Debug.LogError("The inversed function is not a bijection");
                    return null;
                }

                _cachedInverse = inverse;
                return _cachedInverse;
            }
        }

#endregion

        /// <summary>
        /// Stores copies of l's pairs so that later edits to the caller's objects don't reach this
        /// table, then drops the cached inverse because it describes the old points. A null l
        /// throws on l.Count.
        /// </summary>
        public void setList(List<LinearTableFunction.ParameterValuePair> l)
        {
            _list = new List<LinearTableFunction.ParameterValuePair>(l.Count);
            foreach (LinearTableFunction.ParameterValuePair item in l)
            {
                _list.Add(item.getCopy());
            }

            _cachedInverse = null;
        }

        /// <summary>
        /// Adds 0.5 and lets the int cast drop the fraction, so 2.5 gives 3 and 2.4 gives 2.
        /// </summary>
        public int evaluateAndRoundToInt(float param)
        {
            return (int)(evaluate(param) + 0.5f);
        }

        /// <summary>
        /// Drops the fractional part toward zero, so 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int evaluateAndTruncate(float param)
        {
            return (int)Math.Truncate(evaluate(param));
        }

        // Returns NaN if between two predefined points the difference in param is zero, else basic linear evaluation between predefined points is done
        public float evaluate(float param)
        {
            // A single point defines a constant function, returned for any param without sorting.
            if (_list.Count == 1)
                return _list[0].value;

            ReadOnlyCollection<LinearTableFunction.ParameterValuePair> sortedList = this.sortedList;
            // Only an empty table reaches this, because a single point has already returned above;
            // it logs and yields 0.
            if (sortedList.Count < 2)
            {
                Debug.LogError("A table function must have at least 2 predefined points");
                return 0;
            }

            // upbound is the first index from 1 whose param is at or above the input, or the last
            // index if none is, so inputs outside the table extrapolate along the end segments.
            // With points (0, 0) and (10, 100), an input of 5 gives 50, 20 gives 200 and -5 gives
            // -50.
            int upbound = sortedList.Count - 1;
            for (int i = 1; i < sortedList.Count; i++)
            {
                if (sortedList[i].param >= param)
                {
                    upbound = i;
                    break;
                }
            }

            LinearTableFunction.ParameterValuePair left     = sortedList[upbound - 1];
            LinearTableFunction.ParameterValuePair right    = sortedList[upbound];

            // Two neighbouring points with the same param would mean dividing by zero, so NaN is
            // returned instead; isValid rejects such tables.
            if (right.param == left.param)
                return float.NaN;

            float normalizedParam = (param - left.param) / (right.param - left.param);
            return left.value + (right.value - left.value) * normalizedParam;
        }

        /// <summary>
        /// A table is valid when it has at least one point and no two points share a param.
        /// Comparing neighbours in the sorted copy is enough to catch every duplicate.
        /// </summary>
        public bool isValid()
        {
            if (_list.Count == 0)
                return false;

            ReadOnlyCollection<LinearTableFunction.ParameterValuePair> sortedList = this.sortedList;
            for (int i = 1; i < sortedList.Count; i++)
            {
                if (sortedList[i].param == sortedList[i - 1].param)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when the values strictly rise or strictly fall along the sorted params, which is
        /// what lets cachedInverse swap the columns. Values 1, 3, 2 fail when the sign changes from
        /// +1 to -1, and 1, 1 fails on the zero step.
        /// </summary>
        public bool isBijection()
        {
            if (!isValid())
                return false;

            if (_list.Count == 1)
                return true;

            ReadOnlyCollection<LinearTableFunction.ParameterValuePair> sortedList = this.sortedList;
            // Both stay null until the first and second points have been seen, so the first
            // difference sets the direction and is not compared against anything.
            float? prevValue = null;
            int? prevSign = null;
            foreach (LinearTableFunction.ParameterValuePair item in sortedList)
            {
                if (prevValue.HasValue)
                {
                    int currentSign = Math.Sign(item.value - prevValue.Value);
                    if (prevSign.HasValue)
                    {
                        if ((currentSign != prevSign.Value) || !prevSign.HasValue)
                        {
                            return false;
                        }
                    }
                    prevSign = currentSign;
                    if ((prevSign == 0) && prevSign.HasValue)
                    {
                        return false;
                    }
                }
                prevValue = item.value;
            }
            return true;
        }

        /// <summary>
        /// A mutable table point; setList uses getCopy so that the table never shares these objects
        /// with callers.
        /// </summary>
        [System.Serializable]
        [ProtoContract]
        public class ParameterValuePair
        {
            [UnityEngine.SerializeField, ProtoMember(1)] [TableSerializer.TableParameterAttribute("Param", 1, 0, TableSerializer.Option.None)] private float _param;
            [ProtoMember(2), UnityEngine.SerializeField, TableSerializer.TableParameterAttribute("Value", 2, 0, TableSerializer.Option.None)] private float _value;

            public ParameterValuePair(float param, float value)
            {
                this.param = param;
                this.value = value;
            }

            public ParameterValuePair() : this(0, 0) { }

#region Json properties

            [Spark.Member(0)]
            [JsonName("param")]
            public float param
            {
                get { return _param; }
                set { _param = value; }
            }

            [JsonName("value")]
            [Spark.Member(1)]
            public float value
            {
                get { return _value; }
                set { _value = value; }
            }

#endregion

            public ParameterValuePair getCopy()
            {
                return new ParameterValuePair(param, value);
            }
        }
    }


    public static class MathMisc
    {
        public static bool checkChance(int chance)
        {
            // Treats chance as a percent: if Next(100) yields 0 to 99, the sum runs 1 to 100, so
            // chance 30 passes for 30 of the 100 outcomes, 0 never passes and 100 always does.
            return SharedTypes.RandomStatic.Next(100) + 1 <= chance;
        }
    }

    public class MessageInformerContainer
    {
        private List<string> _msgContent = new List<string>();

        public MessageInformerContainer()
        {
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's edits change the container
        /// itself.
        /// </summary>
        public System.Collections.Generic.List<string> getContent()
        {
            return _msgContent;
        }

        public void addMessage(string text)
        {
        }

        /// <summary>
        /// Removes the oldest entry and does nothing when the list is empty.
        /// </summary>
        public void removeFirst()
        {
            if (_msgContent.Count > 0)
            {
                _msgContent.RemoveAt(0);
            }
        }
    }
}
