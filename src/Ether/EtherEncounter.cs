/*
 * Holds the encounter types: the PvE one carries only an id, 0 unless given to the constructor and
 * settable only inside the class or subclasses, while the other two have no members.
 */
using ProtoBuf;
using SharedTypes;

namespace Ether
{
    public class EncounterPvE
    {
        #region Properties

        public int Id { get; protected set; }

        #endregion Properties

        #region Constructors

        public EncounterPvE()
        {
            Id = 0;
        }

        public EncounterPvE(int id)
        {
            Id = id;
        }

        #endregion Constructors
    }

    public class EncounterPvP
    {
    }

    public class EncounterAPvP
    {
    }

}
