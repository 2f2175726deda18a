using System.Linq;
using System.Text;
using UnityEngine;

namespace DebugUtils
{
    /// <summary>
    /// Writes to the log what the scene holds at a moment: the count of live objects of each type,
    /// most first, and with details each object's name.
    /// </summary>
    public static class RuntimeResourceStats
    {
        public static void DumpRuntimeStatsViaProfiler(bool details)
        {
            var objects = Object.FindObjectsOfType(typeof(Object));
            var sb = new StringBuilder("Runtime resources: ").Append(objects.Length).AppendLine(" objects");
            foreach (var group in objects.GroupBy(o => o.GetType().Name).OrderByDescending(g => g.Count()))
            {
                sb.Append(group.Key).Append(": ").Append(group.Count());
                if (details)
                    sb.Append(" (").Append(string.Join(", ", group.Select(o => o.name))).Append(')');
                sb.AppendLine();
            }
            Debug.Log(sb.ToString());
        }
    }
}
