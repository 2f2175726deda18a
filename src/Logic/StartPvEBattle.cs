/*
 * Minishop action holding an army session id; its run method does nothing.
 */
using SharedTypes;

namespace Logic {
  public class StartPvEBattle : IMinishopAction {
    public uint armySessId;

    public StartPvEBattle(uint armySessId) {
      this.armySessId = armySessId;
    }

    public void run() {
    }
  }
}
