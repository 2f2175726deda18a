/*
 * Event args for a unit that another unit wounded or killed. ToString builds a log line from both
 * units' names; when there is a source event, that event's text goes on the line before it.
 */
namespace Veltelix.BattleLogic
{
	public class WoundedEventArgs : UnitEventArgs
	{
		public WoundedEventArgs(IUnit caster, IUnit target, BattleEventArgs source)
			: base(caster, target, source)
		{
		}

		public override string ToString()
		{
			var str = string.Format("{0} Wounded By {1}", Target.UnitData.Name, Caster.UnitData.Name);
			if (Source != null)
				str = Source + "\n" + str;

			return str;
		}
	}

	public class KillEventArgs : UnitEventArgs
	{
		public KillEventArgs(IUnit caster, IUnit target, BattleEventArgs source)
			: base(caster, target, source)
		{
		}

		public override string ToString()
		{
			var str = string.Format("{0} Kill {1}", Caster.UnitData.Name, Target.UnitData.Name);
			if (Source != null)
				str = Source + "\n" + str;

			return str;
		}
	}
}
