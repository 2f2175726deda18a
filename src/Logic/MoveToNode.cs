/*
 * Minishop action carrying a target node uid; its run does nothing.
 */
using SharedTypes;

namespace Logic {
  public class MoveToNode : IMinishopAction {
    public uint nodeUid;

    public MoveToNode(uint nodeUid) {
      this.nodeUid = nodeUid;
    }

    public void run() {

    }
  }
}
