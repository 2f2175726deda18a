using System.Collections.Generic;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator set creatures' levels: level by collection id.
    /// </summary>
    public class AdministratorSetLevel
    {
        public AdministratorSetLevel()
        {
            levelsTable = new Dictionary<int, int>();
        }

        [Member(0)]
        public Dictionary<int, int> levelsTable { get; set; }
    }
}
